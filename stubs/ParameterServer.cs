// Stand-in for the sounder's parameter server, which the host program provides and which is not in
// this repository. It holds parameters by full path, each with a value, a time and attributes,
// loaded from a parameter file (see README), and notifies subscribers later, in order, on the
// thread that subscribed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility;

namespace Lornevia.Stubs
{
    public class ParameterServer : IPositionableParameterServerClient
    {
        private class Parameter : IParameter
        {
            public object value;
            public ulong time;
            public Dictionary<string, object> attributes = new Dictionary<string, object>();

            public void GetAttribute(string bstrAttribName, ref object pvAttribValue)
            {
                object attribute;
                attributes.TryGetValue(bstrAttribName, out attribute);
                pvAttribValue = attribute;
            }
        }

        private class Subscription
        {
            public string path;
            public int cookie;
            public IParameterSubscriber2 subscriber;
            public SynchronizationContext context;
        }

        private Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();
        private List<Subscription> subscriptions = new List<Subscription>();
        private int lastCookie;

        public static ParameterServer Load(string fileName)
        {
            using (StreamReader reader = new StreamReader(fileName))
            {
                return Load(reader);
            }
        }

        /// <summary>
        /// Reads lines of the form "TYPE PATH = VALUE" or "TYPE PATH@ATTRIBUTE = VALUE".
        /// </summary>
        public static ParameterServer Load(TextReader reader)
        {
            ParameterServer server = new ParameterServer();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                int space = line.IndexOf(' ');
                int equals = line.IndexOf('=');
                if (space < 0 || equals < space)
                {
                    throw new FormatException("Not a parameter line: " + line);
                }
                object value = Parse(line.Substring(0, space), line.Substring(equals + 1).Trim());
                string[] name = line.Substring(space + 1, equals - space - 1).Trim().Split('@');
                Parameter parameter;
                if (!server.parameters.TryGetValue(name[0], out parameter))
                {
                    parameter = new Parameter();
                    server.parameters.Add(name[0], parameter);
                }
                if (name.Length > 1)
                {
                    parameter.attributes[name[1]] = value;
                }
                else
                {
                    parameter.value = value;
                }
            }
            return server;
        }

        private static object Parse(string type, string text)
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            switch (type)
            {
                case "int": return int.Parse(text, invariant);
                case "double": return double.Parse(text, invariant);
                case "bool": return bool.Parse(text);
                case "string": return text;
                case "string[]": return text.Split('|').Select(item => item.Trim()).ToArray();
                case "double[]": return text.Split('|').Select(item => double.Parse(item, invariant)).ToArray();
            }
            throw new FormatException("Unknown type " + type);
        }

        /// <summary>
        /// The current value of a parameter, for the host and tests.
        /// </summary>
        public object GetValue(string path)
        {
            return Find(path).value;
        }

        public void GetParameter_r(string bstrName, IParameterSubscriber2 pSubscriber, ref int plCookie, ref int plReserved)
        {
            Parameter parameter = Find(bstrName);
            Subscription subscription = new Subscription();
            subscription.path = bstrName;
            subscription.cookie = ++lastCookie;
            subscription.subscriber = pSubscriber;
            subscription.context = SynchronizationContext.Current ?? new SynchronizationContext();
            subscriptions.Add(subscription);
            plCookie = subscription.cookie;
            Notify(subscription, parameter);
        }

        public void SetParameterByTime_r(string bstrName, object vValue, ulong dwlTime, object pIUnkSubscriber, ref int plCookie, ref int plReserved)
        {
            Parameter parameter = Find(bstrName);
            parameter.value = vValue;
            parameter.time = dwlTime;
            Console.WriteLine("set " + bstrName + " = " + Convert.ToString(vValue, CultureInfo.InvariantCulture));
            UnknownWrapper wrapper = pIUnkSubscriber as UnknownWrapper;
            object setter = wrapper != null ? wrapper.WrappedObject : pIUnkSubscriber;
            foreach (Subscription subscription in subscriptions)
            {
                if (subscription.path == bstrName && subscription.subscriber != setter)
                {
                    Notify(subscription, parameter);
                }
            }
        }

        private Parameter Find(string path)
        {
            Parameter parameter;
            if (!parameters.TryGetValue(path, out parameter))
            {
                throw new ArgumentException("Unknown parameter " + path, "bstrName");
            }
            return parameter;
        }

        /// <summary>
        /// Queues the value as it is now; it is delivered later, never inside the call.
        /// </summary>
        private static void Notify(Subscription subscription, Parameter parameter)
        {
            object value = parameter.value;
            ulong time = parameter.time;
            subscription.context.Post(delegate
            {
                subscription.subscriber.NotifyValueChanged(subscription.cookie, value, time, parameter);
            }, null);
        }
    }
}
