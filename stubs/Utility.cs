// Stand-in for the utility classes of the common library Lornevia.CommonAndInterfaces (Utility,
// Utility.Logging), which is not in this repository: only the members that the dialogs call.
using System;
using System.Diagnostics;
using System.Globalization;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;

namespace Lornevia.CommonAndInterfaces.Utility
{
    /// <summary>
    /// Finds the host's services through the System.IServiceProvider it was given.
    /// </summary>
    public class ServiceLocator
    {
        private IServiceProvider serviceProvider;

        public ServiceLocator(object serviceProvider)
        {
            this.serviceProvider = serviceProvider as IServiceProvider;
        }

        /// <summary>
        /// Returns null where there is no service provider or it has no such service.
        /// </summary>
        public object LocateService(Type serviceType)
        {
            return serviceProvider == null ? null : serviceProvider.GetService(serviceType);
        }
    }

    /// <summary>
    /// Reads and writes integer values of a state storage.
    /// </summary>
    public class ParamStg
    {
        private IStructuredParameterStorage2 storage;

        public ParamStg(object stateContext)
        {
            storage = (IStructuredParameterStorage2)stateContext;
        }

        public int GetLongValue(string name, int defaultValue)
        {
            object value = storage.GetValue(name);
            return value == null ? defaultValue : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public void SetLongValue(string name, int value)
        {
            storage.SetValue(name, value);
        }
    }

    /// <summary>
    /// The parameter server as the host hands it to a positionable dialog.
    /// </summary>
    public interface IPositionableParameterServerClient : IParameterServer
    {
    }
}

namespace Lornevia.CommonAndInterfaces.Utility.Logging
{
    /// <summary>
    /// Debug log: to the status message sink where one is given, to Trace otherwise.
    /// </summary>
    public static class MsgLog
    {
        private static IStatusMessageSink3 sink;

        public static void Initialize(object statusMessageSink)
        {
            sink = statusMessageSink as IStatusMessageSink3;
        }

        public static void LogDebugMessage(string message)
        {
            if (sink != null)
            {
                sink.PostMessage(message);
            }
            else
            {
                Trace.WriteLine(message);
            }
        }
    }
}
