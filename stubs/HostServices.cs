// Stand-ins for the host program's services, which are not in this repository: state storage, help
// viewer, language manager, data source manager and status message sink. Each does the plainest
// thing that lets the dialogs run: see README.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;

namespace Lornevia.Stubs
{
    public static class HostServices
    {
        /// <summary>
        /// The services as the host hands them to a dialog: the server under all three server
        /// types, the given help viewer, and the other stand-ins.
        /// </summary>
        public static ServiceContainer Create(ParameterServer server, IHelpMgr helpViewer, string source)
        {
            ServiceContainer services = new ServiceContainer();
            services.AddService(typeof(IParameterServerDN), server);
            services.AddService(typeof(IParameterServer), server);
            services.AddService(typeof(IPositionableParameterServerClient), server);
            services.AddService(typeof(IHelpMgr), helpViewer);
            services.AddService(typeof(ILanguageManager), new LanguageManager(server));
            services.AddService(typeof(IDataSourceManager), new DataSourceManager(source));
            services.AddService(typeof(IStatusMessageSink3), new StatusMessageSink());
            return services;
        }
    }

    /// <summary>
    /// State storage: names to values, kept in a file of name=value lines.
    /// </summary>
    public class StateStorage : IStructuredParameterStorage2
    {
        private Dictionary<string, object> values = new Dictionary<string, object>();

        public object GetValue(string bstrName)
        {
            object value;
            values.TryGetValue(bstrName, out value);
            return value;
        }

        public void SetValue(string bstrName, object vValue)
        {
            values[bstrName] = vValue;
        }

        public void Load(string fileName)
        {
            foreach (string line in File.ReadAllLines(fileName))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    values[line.Substring(0, equals)] = line.Substring(equals + 1);
                }
            }
        }

        public void Save(string fileName)
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, object> pair in values)
            {
                lines.Add(pair.Key + "=" + pair.Value);
            }
            File.WriteAllLines(fileName, lines);
        }
    }

    /// <summary>
    /// Help viewer: prints the topic it is asked to show.
    /// </summary>
    public class HelpViewer : IHelpMgr
    {
        public void ShowHelp(object pOwner, string bstrTopic)
        {
            Console.WriteLine("help: " + bstrTopic);
        }
    }

    /// <summary>
    /// Language manager: strings are the parameters Language/SECTION/KEY of the parameter server.
    /// </summary>
    public class LanguageManager : ILanguageManager
    {
        private ParameterServer parameterServer;
        private List<ILanguageUser> users = new List<ILanguageUser>();

        public LanguageManager(ParameterServer parameterServer)
        {
            this.parameterServer = parameterServer;
        }

        public void Advice(ILanguageUser user)
        {
            users.Add(user);
            user.OnLanguageChanged(this, EventArgs.Empty);
        }

        public string GetString(string section, string key)
        {
            try
            {
                return (string)parameterServer.GetValue("Local/Language/" + section + "/" + key);
            }
            catch (ArgumentException)
            {
                return key;
            }
        }
    }

    public class DataSource : IDataSource
    {
        public DataSource(string uniqueName)
        {
            UniqueName = uniqueName;
        }

        public string UniqueName { get; private set; }
    }

    public class LocalDataSource : DataSource, ILocalApplication
    {
        public LocalDataSource() : base("Local")
        {
        }
    }

    /// <summary>
    /// Data source manager: one active data source, the local application's when it is "Local".
    /// </summary>
    public class DataSourceManager : IDataSourceManager
    {
        public DataSourceManager(string activeSource)
        {
            ActiveDataSource = activeSource == "Local" ? new LocalDataSource() : new DataSource(activeSource);
        }

        public object ActiveDataSource { get; private set; }
    }

    /// <summary>
    /// Status message sink: writes each message to standard error.
    /// </summary>
    public class StatusMessageSink : IStatusMessageSink3
    {
        public void PostMessage(string bstrMessage)
        {
            Console.Error.WriteLine(bstrMessage);
        }
    }
}
