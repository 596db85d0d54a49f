/// The SynchronisationForm class serves the communication between the user and the synchronization of the transducers.
/// This form utilize the User.IntParameterProxy class and the User.GUIParameter class.
using System;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;

namespace Lornevia.OperationControl.SounderOperationForms
{
  /// <summary>
  /// Dialog that reads and writes the acoustic device synchronisation parameters: mode, delay and
  /// the serial port, which is shown read-only.
  /// </summary>
  public class SynchronisationForm : BaseForm
  {
    private ParameterProxySet paramSet;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.NumericUpDown numericUpDownDelay;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.Label labelComPort;
    private System.Windows.Forms.RadioButton radioButtonNone;
    private System.Windows.Forms.RadioButton radioButtonSlave;
    private System.Windows.Forms.RadioButton radioButtonMaster;
    private System.Windows.Forms.Label label1;
    private System.ComponentModel.Container components;
    private string serverApplicationPrefix = "Local";
    private GUIIntParameter syncDelay = new GUIIntParameter();
    private GUIStringParameter syncPort = new GUIStringParameter();
    private IntParameterProxy syncMode = new IntParameterProxy();

    public SynchronisationForm()
    {
      InitializeComponent();
      HelpId = "mbs_para_synchronize.html";
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing ) {
        if( components != null ) 
          components.Dispose();
      }
      base.Dispose( disposing );
    }


    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SynchronisationForm));
      this.label2 = new System.Windows.Forms.Label();
      this.numericUpDownDelay = new System.Windows.Forms.NumericUpDown();
      this.label3 = new System.Windows.Forms.Label();
      this.labelComPort = new System.Windows.Forms.Label();
      this.radioButtonNone = new System.Windows.Forms.RadioButton();
      this.radioButtonSlave = new System.Windows.Forms.RadioButton();
      this.radioButtonMaster = new System.Windows.Forms.RadioButton();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.label1 = new System.Windows.Forms.Label();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDelay)).BeginInit();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // ButtonHelp
      // 
      resources.ApplyResources(this.ButtonHelp, "ButtonHelp");
      // 
      // ButtonCancel
      // 
      resources.ApplyResources(this.ButtonCancel, "ButtonCancel");
      // 
      // ButtonApply
      // 
      resources.ApplyResources(this.ButtonApply, "ButtonApply");
      // 
      // ButtonOk
      // 
      resources.ApplyResources(this.ButtonOk, "ButtonOk");
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // numericUpDownDelay
      // 
      resources.ApplyResources(this.numericUpDownDelay, "numericUpDownDelay");
      this.numericUpDownDelay.Name = "numericUpDownDelay";
      this.numericUpDownDelay.ValueChanged += new System.EventHandler(this.numericUpDownDelay_ValueChanged);
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // labelComPort
      // 
      this.labelComPort.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      resources.ApplyResources(this.labelComPort, "labelComPort");
      this.labelComPort.Name = "labelComPort";
      // 
      // radioButtonNone
      // 
      resources.ApplyResources(this.radioButtonNone, "radioButtonNone");
      this.radioButtonNone.Name = "radioButtonNone";
      this.radioButtonNone.CheckedChanged += new System.EventHandler(this.radioButtonNone_CheckedChanged);
      // 
      // radioButtonSlave
      // 
      resources.ApplyResources(this.radioButtonSlave, "radioButtonSlave");
      this.radioButtonSlave.Name = "radioButtonSlave";
      this.radioButtonSlave.CheckedChanged += new System.EventHandler(this.radioButtonSlave_CheckedChanged);
      // 
      // radioButtonMaster
      // 
      resources.ApplyResources(this.radioButtonMaster, "radioButtonMaster");
      this.radioButtonMaster.Name = "radioButtonMaster";
      this.radioButtonMaster.CheckedChanged += new System.EventHandler(this.radioButtonMaster_CheckedChanged);
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.radioButtonSlave);
      this.groupBox1.Controls.Add(this.radioButtonMaster);
      this.groupBox1.Controls.Add(this.radioButtonNone);
      resources.ApplyResources(this.groupBox1, "groupBox1");
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.TabStop = false;
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // SynchronisationForm
      // 
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.label1);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.labelComPort);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.numericUpDownDelay);
      this.Controls.Add(this.label2);
      this.Name = "SynchronisationForm";
      this.ShowInTaskbar = false;
      this.Controls.SetChildIndex(this.label2, 0);
      this.Controls.SetChildIndex(this.numericUpDownDelay, 0);
      this.Controls.SetChildIndex(this.label3, 0);
      this.Controls.SetChildIndex(this.labelComPort, 0);
      this.Controls.SetChildIndex(this.ButtonHelp, 0);
      this.Controls.SetChildIndex(this.ButtonCancel, 0);
      this.Controls.SetChildIndex(this.ButtonApply, 0);
      this.Controls.SetChildIndex(this.ButtonOk, 0);
      this.Controls.SetChildIndex(this.groupBox1, 0);
      this.Controls.SetChildIndex(this.label1, 0);
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDelay)).EndInit();
      this.groupBox1.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion


    /// <summary>
    /// The AcquireServices method has to be implemented by all forms. The method is called by the 
    /// MMI framework directly after the form is created. It is used to acquire the services that
    /// later shall be used from the form. The method is declared in the BaseForm. 
    /// </summary>
    protected override void AcquireServices(ServiceLocator locator, object[] parameters)
    {
      InitializeParameters(ParameterServer);
    }

    /// <summary>
    /// The NotifyActivating method is declared in the BaseForm and has to be implemented by 
    /// each derived form. The method is called directly before the form is activated
    /// and made visible. Without a parameter set (Initialize failed) the form is not shown.
    /// </summary>
    protected override bool NotifyActivating(int mode)
    {
      return paramSet != null;
    }

    /// <summary>
    /// The ReleaseServices method has to be implemented by all forms. The method is called
    /// from the MMI framework directly before the framework disposes the form. At this point
    /// the services shall be released and all service events shall be removed. 
    /// </summary>
    protected override void ReleaseServices()
    {
      TerminateParameters();
    }

    private void InitializeParameters(IPositionableParameterServerClient srv)
    {
      //Initialize ParameterProxySet 
      paramSet = new ParameterProxySet(srv);
      // Each proxy must be in the set before Subscribe, or it will not receive server values.
      paramSet.Add (syncDelay.Initialize("AcousticDeviceSynchroniser/SyncDelay"));
      paramSet.Add (syncPort.Initialize("AcousticDeviceSynchroniser/SyncPort"));
      paramSet.Add (syncMode.Initialize("AcousticDeviceSynchroniser/SyncMode"));

      // Hooked before Subscribe so the first value from the server already selects a radio button.
      syncMode.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(syncMode_ValueChangeEvent);

      // Attach GUI Parameters to GUI objects (controls)
      syncDelay.Attach(this.numericUpDownDelay);
      // The port is only displayed; this form never writes it.
      syncPort.Attach(this.labelComPort);

      // Subscribe ParameterProxySet 
      paramSet.Subscribe(serverApplicationPrefix);
    }

    /// <summary>
    /// Called only after AcquireServices has created paramSet.
    /// </summary>
    private void TerminateParameters( )
    {
	    // Terminate ParameterProxySet
      paramSet.Terminate(); 
    }

    private void syncMode_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
    {
      // Do not update GUI on set command
      if(args.changeType == ParameterProxy.ChangeType.SET)
        return;
      
      // The output trigger bit (0x04) of SyncMode means master and the input trigger bit (0x08)
      // means slave. If both are set, master wins; if neither is set, None is shown.
      bool isMaster = (syncMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_OUTPUT_TRIGGER) != 0;
      bool isSlave  = (syncMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER) != 0;

      if(isMaster)
        radioButtonMaster.Checked = true;
      else if(isSlave)
        radioButtonSlave.Checked = true;
      else
        radioButtonNone.Checked = true;
    }

    private void radioButtonNone_CheckedChanged(object sender, System.EventArgs e)
    {
      // Clears only the master and slave bits and keeps the other bits, e.g. 0x0D becomes 0x01.
      // The guard also stops a Set when a server update checks this button and the value already
      // matches, so no echo loop starts.
      if(radioButtonNone.Checked && (syncMode.GetValue() & (int)(EK_SYNCR_MODE_BITS.SYNCR_OUTPUT_TRIGGER | EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER)) != 0)
      {
        syncMode.Set(syncMode.GetValue() & ~(int)(EK_SYNCR_MODE_BITS.SYNCR_OUTPUT_TRIGGER | EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER));
      }
    }

    private void radioButtonSlave_CheckedChanged(object sender, System.EventArgs e)
    {
      if(radioButtonSlave.Checked && (syncMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER) == 0)
      {
        // Adding 0x08 works like OR because the check above proves the bit is clear. It also
        // clears the master bit, e.g. 0x05 becomes 0x09.
        syncMode.Set((syncMode.GetValue() & ~(int)EK_SYNCR_MODE_BITS.SYNCR_OUTPUT_TRIGGER) + (int)EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER);
      }
    }

    private void radioButtonMaster_CheckedChanged(object sender, System.EventArgs e)
    {
      if(radioButtonMaster.Checked && (syncMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_OUTPUT_TRIGGER) == 0)
      {
        // Adding 0x04 works like OR because the check above proves the bit is clear. It also
        // clears the slave bit, e.g. 0x09 becomes 0x05.
        syncMode.Set((syncMode.GetValue() & ~(int)EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER) + (int)EK_SYNCR_MODE_BITS.SYNCR_OUTPUT_TRIGGER);
      }
    }

    /// <summary>
    /// Fires for server-driven changes as well, and writes the same value back.
    /// </summary>
    private void numericUpDownDelay_ValueChanged(object sender, System.EventArgs e)
    {
      // Set IntParameterProxy
      syncDelay.SetValue((int)numericUpDownDelay.Value);
      // Accept the value, don't wait for valueChangeEvent
      syncDelay.AcceptChanges();
    }
  }
}
