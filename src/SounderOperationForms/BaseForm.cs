using System;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
using Lornevia.CommonAndInterfaces.Utility;

namespace Lornevia.OperationControl.SounderOperationForms
{
  /// <summary>
  /// Base of the dialogs that the MMI framework creates: the OK, Cancel, Apply and Help buttons,
  /// the parameter server and the help manager. A derived form acquires its own services, may
  /// refuse to show, and releases its services once the dialog has closed.
  /// </summary>
  public abstract class BaseForm : Form, IFormControl
  {
    protected Button ButtonOk = new Button();
    protected Button ButtonCancel = new Button();
    protected Button ButtonApply = new Button();
    protected Button ButtonHelp = new Button();
    private IHelpMgr helpManager;

    protected BaseForm()
    {
      ButtonOk.Name = "ButtonOk";
      ButtonOk.Text = "OK";
      ButtonOk.DialogResult = DialogResult.OK;
      ButtonCancel.Name = "ButtonCancel";
      ButtonCancel.Text = "Cancel";
      ButtonCancel.DialogResult = DialogResult.Cancel;
      ButtonApply.Name = "ButtonApply";
      ButtonApply.Text = "Apply";
      ButtonHelp.Name = "ButtonHelp";
      ButtonHelp.Text = "Help";
      ButtonHelp.Click += new EventHandler(ButtonHelp_Click);
      Controls.Add(ButtonOk);
      Controls.Add(ButtonCancel);
      Controls.Add(ButtonApply);
      Controls.Add(ButtonHelp);
      AcceptButton = ButtonOk;
      CancelButton = ButtonCancel;
    }

    /// <summary>
    /// The help topic that the Help button shows.
    /// </summary>
    public string HelpId { get; set; }

    protected IPositionableParameterServerClient ParameterServer { get; private set; }

    protected abstract void AcquireServices(ServiceLocator locator, object[] parameters);

    protected abstract bool NotifyActivating(int mode);

    protected abstract void ReleaseServices();

    /// <summary>
    /// p is an object array whose element 0 is the service provider. A failure is swallowed, so
    /// the form may open unconnected.
    /// </summary>
    public void Initialize(object p)
    {
      try
      {
        object[] parameters = p as object[];
        ServiceLocator locator = new ServiceLocator(parameters[0]);
        ParameterServer = locator.LocateService(typeof(IPositionableParameterServerClient)) as IPositionableParameterServerClient;
        helpManager = locator.LocateService(typeof(IHelpMgr)) as IHelpMgr;
        AcquireServices(locator, parameters);
      }
      catch (Exception)
      {
      }
    }

    public uint Activate(int lModeless)
    {
      if (!NotifyActivating(lModeless))
        return (uint)UserAction.USERACTION_CANCEL;
      DialogResult result = ShowDialog();
      ReleaseServices();
      return (uint)(result == DialogResult.OK ? UserAction.USERACTION_OK : UserAction.USERACTION_CANCEL);
    }

    private void ButtonHelp_Click(object sender, EventArgs e)
    {
      if (helpManager != null)
        helpManager.ShowHelp(this, HelpId);
    }
  }
}
