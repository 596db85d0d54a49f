// The start: does the host program's part for one dialog, on the stand-in services of stubs/.
// Usage: Host.exe FORM PARAMETERS [STATE [SOURCE]]
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
using Lornevia.OperationControl.NormalOperation;
using Lornevia.Stubs;

static class Host
{
    /// <summary>
    /// Windows Forms dialogs need a single-threaded apartment, and ShowDialog inside Activate runs
    /// its message loop on this thread.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
        // A usage error and an unknown dialog both exit with 2, and a run that reaches the end
        // exits with 0.
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Host.exe FORM PARAMETERS [STATE [SOURCE]]");
            return 2;
        }
        // The same source name goes to the data source manager and to the form's observer call, so
        // the two agree.
        string source = args.Length > 3 ? args[3] : "Local";
        ParameterServer server = ParameterServer.Load(args[1]);
        StateStorage storage = new StateStorage();
        // A missing state file is not an error: storage starts empty and is still saved at the
        // end, which creates the file.
        if (args.Length > 2 && File.Exists(args[2]))
        {
            storage.Load(args[2]);
        }

        ServiceContainer services = HostServices.Create(server, new HelpViewer(), source);

        // A type matches by full name or by ProgId value, and the first match wins.
        Type formType = typeof(NormalOperationForm).Assembly.GetTypes().FirstOrDefault(type =>
            type.FullName == args[0] || type.GetCustomAttributes(typeof(ProgIdAttribute), false)
                .Any(attribute => ((ProgIdAttribute)attribute).Value == args[0]));
        if (formType == null)
        {
            Console.Error.WriteLine("no dialog " + args[0]);
            return 2;
        }
        // This needs a public parameterless constructor, and the cast throws if the type is not an
        // IFormControl.
        IFormControl form = (IFormControl)Activator.CreateInstance(formType);
        IDataSourceObserver observer = form as IDataSourceObserver;
        if (observer != null)
        {
            observer.NotifyActiveSourceChanged(source);
        }
        // BaseForm reads element 0 as the service provider, so the order of this array matters.
        form.Initialize(new object[] { services, storage });
        Console.WriteLine("result: " + form.Activate(0));
        // State is saved whether the dialog ended with OK or Cancel.
        if (args.Length > 2)
        {
            storage.Save(args[2]);
        }
        return 0;
    }
}
