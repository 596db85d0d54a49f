using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Joins a dialog as the host does: the stand-in server with the test's own parameters, the
/// services in a ServiceContainer, NotifyActiveSourceChanged, Initialize; then pumps the values in.
/// </summary>
class Harness<T> where T : Form, IFormControl, new()
{
    public ParameterServer Server;
    public StateStorage Storage = new StateStorage();
    public List<string> HelpTopics = new List<string>();
    public T Form;

    class RecordingHelp : IHelpMgr
    {
        public List<string> topics;
        public void ShowHelp(object pOwner, string bstrTopic) { topics.Add(bstrTopic); }
    }

    public Harness(string parameters, string source = "Local", bool show = true, StateStorage storage = null, IDataSourceManager dataSources = null)
    {
        if (storage != null)
            Storage = storage;
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        Server = ParameterServer.Load(new StringReader(parameters));
        ServiceContainer services = HostServices.Create(Server, new RecordingHelp { topics = HelpTopics }, source);
        if (dataSources != null)
        {
            services.RemoveService(typeof(IDataSourceManager));
            services.AddService(typeof(IDataSourceManager), dataSources);
        }
        Form = new T();
        IDataSourceObserver observer = Form as IDataSourceObserver;
        if (observer != null)
            observer.NotifyActiveSourceChanged(source);
        Form.Initialize(new object[] { services, Storage });
        if (show)
            Form.Show();
        Pump();
    }

    public static void Pump()
    {
        for (int i = 0; i < 10; i++)
        {
            Application.DoEvents();
            Thread.Sleep(5);
        }
    }

    public C Get<C>(string name) where C : Control
    {
        return (C)Form.Controls.Find(name, true)[0];
    }

    public object Value(string path)
    {
        return Server.GetValue(path);
    }

    /// <summary>
    /// Another client's write: it reaches the dialog as a value from the server.
    /// </summary>
    public void Write(string path, object value)
    {
        int cookie = 0, reserved = 0;
        Server.SetParameterByTime_r(path, value, 0, this, ref cookie, ref reserved);
        Pump();
    }

    /// <summary>
    /// A click as the user's: on a button or radio button through PerformClick, else OnClick.
    /// </summary>
    public void Click(string name)
    {
        Control control = Get<Control>(name);
        IButtonControl button = control as IButtonControl;
        if (button != null)
            button.PerformClick();
        else
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        Pump();
    }

    /// <summary>
    /// The user picks an item of a combo box from its list.
    /// </summary>
    public void Pick(string name, int index)
    {
        ComboBox comboBox = Get<ComboBox>(name);
        comboBox.SelectedIndex = index;
        typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(comboBox, new object[] { EventArgs.Empty });
        Pump();
    }

    /// <summary>
    /// Activate on a new dialog whose Initialize failed: it must not show (a shown one is closed
    /// at once); gives Activate's result.
    /// </summary>
    public static uint ActivateAfterFailedInitialize()
    {
        T form = new T();
        bool shown = false;
        form.Shown += delegate
        {
            shown = true;
            form.BeginInvoke((Action)form.Close);
        };
        form.Initialize("no services");
        uint result = form.Activate(0);
        Assert.False(shown);
        return result;
    }

    /// <summary>
    /// Shows the dialog through Activate and does the user's part once it is shown.
    /// </summary>
    public uint Activate(Action whileShown)
    {
        Exception failure = null;
        Form.Shown += delegate
        {
            Form.BeginInvoke((Action)delegate
            {
                try
                {
                    whileShown();
                }
                catch (Exception e)
                {
                    failure = e;
                    Form.Close();
                }
            });
        };
        uint result = Form.Activate(0);
        Pump();
        if (failure != null)
            throw failure;
        return result;
    }
}

/// <summary>
/// Another client's subscription: every value the server sends it, the first one included.
/// </summary>
class Recorder : IParameterSubscriber2
{
    public List<object> values = new List<object>();

    public Recorder(ParameterServer server, string path)
    {
        int cookie = 0, reserved = 0;
        server.GetParameter_r(path, this, ref cookie, ref reserved);
    }

    public void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam) { }
    public void NotifyValueChanged(int lCookie, object vPar, ulong dwlTime, object pIUnkParam) { values.Add(vPar); }
}
