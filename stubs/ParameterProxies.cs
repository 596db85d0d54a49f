// Stand-in for the parameter proxies of the common library Lornevia.CommonAndInterfaces
// (Utility.Parameter.User), which is not in this repository: a proxy holds one parameter's value
// on the dialog's side, and a ParameterProxySet subscribes its proxies at the parameter server and
// writes for them. Only the members that the dialogs call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    public abstract class ParameterProxy
    {
        public delegate void ValueChangeEventHandler(object sender, ValueChangeEventArgs args);

        public class ValueChangeEventArgs
        {
            public ChangeType changeType;
            public object parameterValue;
        }

        public enum ChangeType
        {
            INVALIDATE,
            NotInvalidated,
            SET,
            ALIENATE
        }

        public event ValueChangeEventHandler ValueChangeEvent;

        internal string name;
        internal int cookie;
        internal ParameterProxySet set;
        protected internal object value;
        private bool changed;

        /// <summary>
        /// Names the parameter, relative to the application.
        /// </summary>
        public ParameterProxy Initialize(string name)
        {
            this.name = name;
            return this;
        }

        public void SetChanged()
        {
            changed = true;
        }

        /// <summary>
        /// Writes a value marked changed, once the set has subscribed.
        /// </summary>
        public void AcceptChanges()
        {
            if (changed && set != null && set.Write(this))
            {
                changed = false;
            }
        }

        /// <summary>
        /// A local change not yet sent.
        /// </summary>
        protected void SetLocal(object newValue)
        {
            if (!Equals(newValue, value))
            {
                value = newValue;
                changed = true;
                OnValueChange(ChangeType.NotInvalidated);
            }
        }

        /// <summary>
        /// Writes the value to the server at once, every time.
        /// </summary>
        protected void SetAndWrite(object newValue)
        {
            bool differs = !Equals(newValue, value);
            value = newValue;
            changed = false;
            if (set != null)
            {
                set.Write(this);
            }
            if (differs)
            {
                OnValueChange(ChangeType.SET);
            }
        }

        /// <summary>
        /// A value from the server always invalidates, even when it is equal.
        /// </summary>
        internal void FromServer(object serverValue)
        {
            value = Convert(serverValue);
            OnValueChange(ChangeType.INVALIDATE);
        }

        protected abstract object Convert(object serverValue);

        protected virtual void OnValueChange(ChangeType changeType)
        {
            if (ValueChangeEvent != null)
            {
                ValueChangeEventArgs args = new ValueChangeEventArgs();
                args.changeType = changeType;
                args.parameterValue = value;
                ValueChangeEvent(this, args);
            }
        }
    }

    public class IntParameterProxy : ParameterProxy
    {
        public IntParameterProxy()
        {
            value = 0;
        }

        public int GetValue()
        {
            return (int)value;
        }

        public void Set(int newValue)
        {
            SetAndWrite(newValue);
        }

        public void SetValue(int newValue)
        {
            SetLocal(newValue);
        }

        protected override object Convert(object serverValue)
        {
            return System.Convert.ToInt32(serverValue, CultureInfo.InvariantCulture);
        }
    }

    public class StringParameterProxy : ParameterProxy
    {
        public string GetValue()
        {
            return (string)value;
        }

        public void Set(string newValue)
        {
            SetAndWrite(newValue);
        }

        public void SetValue(string newValue)
        {
            SetLocal(newValue);
        }

        protected override object Convert(object serverValue)
        {
            return System.Convert.ToString(serverValue, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// An int parameter shown in a control: every new value is shown, and the user's edits become
    /// local changes.
    /// </summary>
    public class GUIIntParameter : IntParameterProxy
    {
        public decimal scaleFactor = 1;
        private NumericUpDown numericUpDown;
        private CheckBox checkBox;
        private bool showing;

        public void Attach(NumericUpDown control)
        {
            numericUpDown = control;
            control.ValueChanged += delegate
            {
                if (!showing)
                {
                    SetValue((int)Math.Round(control.Value / scaleFactor));
                }
            };
        }

        public void Attach(CheckBox control)
        {
            checkBox = control;
            control.CheckedChanged += delegate
            {
                if (!showing)
                {
                    SetValue(control.Checked ? 1 : 0);
                }
            };
        }

        protected override void OnValueChange(ChangeType changeType)
        {
            showing = true;
            try
            {
                if (numericUpDown != null)
                {
                    numericUpDown.Value = GetValue() * scaleFactor;
                }
                if (checkBox != null)
                {
                    checkBox.Checked = GetValue() != 0;
                }
            }
            finally
            {
                showing = false;
            }
            base.OnValueChange(changeType);
        }
    }

    /// <summary>
    /// A string parameter shown as a label's text.
    /// </summary>
    public class GUIStringParameter : StringParameterProxy
    {
        private Label label;

        public void Attach(Label control)
        {
            label = control;
        }

        protected override void OnValueChange(ChangeType changeType)
        {
            if (label != null)
            {
                label.Text = GetValue();
            }
            base.OnValueChange(changeType);
        }
    }

    /// <summary>
    /// Subscribes its proxies at the parameter server and writes for them; it is the subscriber
    /// that the server notifies.
    /// </summary>
    public class ParameterProxySet : IParameterSubscriber2
    {
        public delegate void StateChangeEventHandler(object sender, EventArgs e);

        public event StateChangeEventHandler StateChanged;

        private IParameterServerDN parameterServer;
        private List<ParameterProxy> proxies = new List<ParameterProxy>();
        private string applicationPrefix;
        private bool subscribed;

        public ParameterProxySet(object parameterServer)
        {
            this.parameterServer = parameterServer as IParameterServerDN;
        }

        public void Add(ParameterProxy proxy)
        {
            proxy.set = this;
            proxies.Add(proxy);
        }

        public void Subscribe(string applicationPrefix)
        {
            this.applicationPrefix = applicationPrefix;
            foreach (ParameterProxy proxy in proxies)
            {
                try
                {
                    int reserved = 0;
                    parameterServer.GetParameter_r(applicationPrefix + "/" + proxy.name, this, ref proxy.cookie, ref reserved);
                }
                catch (Exception e)
                {
                    MsgLog.LogDebugMessage("Subscribe " + proxy.name + ": " + e.Message);
                }
            }
            subscribed = true;
            OnStateChanged();
        }

        public void AcceptChanges()
        {
            foreach (ParameterProxy proxy in proxies)
            {
                proxy.AcceptChanges();
            }
        }

        /// <summary>
        /// After Terminate nothing more reaches the proxies, and nothing is written.
        /// </summary>
        public void Terminate()
        {
            subscribed = false;
            OnStateChanged();
        }

        internal bool Write(ParameterProxy proxy)
        {
            if (!subscribed)
            {
                return false;
            }
            try
            {
                int reserved = 0;
                parameterServer.SetParameterByTime_r(applicationPrefix + "/" + proxy.name, proxy.value,
                    (ulong)DateTime.Now.ToFileTime(), new UnknownWrapper(this), ref proxy.cookie, ref reserved);
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("Set " + proxy.name + ": " + e.Message);
            }
            return true;
        }

        public void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam)
        {
        }

        public void NotifyValueChanged(int lCookie, object vPar, ulong dwlTime, object pIUnkParam)
        {
            if (!subscribed)
            {
                return;
            }
            foreach (ParameterProxy proxy in proxies)
            {
                if (proxy.cookie == lCookie)
                {
                    try
                    {
                        proxy.FromServer(vPar);
                    }
                    catch (Exception e)
                    {
                        MsgLog.LogDebugMessage(proxy.name + ": " + e.ToString());
                    }
                }
            }
        }

        private void OnStateChanged()
        {
            if (StateChanged != null)
            {
                StateChanged(this, EventArgs.Empty);
            }
        }
    }
}
