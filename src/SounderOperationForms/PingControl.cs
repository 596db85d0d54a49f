/*
 * Runs a modal dialog that edits the synchroniser's ping mode, ping interval, run state and
 * external triggering, all through remote parameters. Initialize locates the services and
 * subscribes a ParameterProxySet, and Activate then restores the saved position, shows the dialog
 * and terminates the parameters once it returns. Parameter change events redraw the controls,
 * mostly through UpdateTriggerControls, while control clicks write new values back to the
 * parameters. Most decisions read two shared bit fields: synchroniserMode (EK_SYNCR_MODE_BITS
 * flags) and operationMode (bits 1, 16 and 32 are tested here).
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;
using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.CommonAndInterfaces.Interop.PersistState;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.CommonAndInterfaces.Utility;

using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Interop;

namespace Lornevia.OperationControl.SounderOperationForms {
	/// <summary>
	/// Summary description for PingControl.
	/// </summary>
	[ProgId("Lornevia.SounderOperationForms.PingControl")]
    [ComVisible(true)]
    [Guid("271CE7D6-B9DC-40a1-8D07-61F18B224F04")]
	public class PingControl : System.Windows.Forms.Form, IDataSourceObserver, IFormControl, IPersistState
	{
		#region Constant variables

		/// <summary>
		/// Leaf parameter names; InitializeParameters appends each to a component path, so changing
		/// one changes which server parameter is subscribed.
		/// </summary>
		const string OperationModeString = "OperationMode";
        const string SynchroniserModeString = "SyncMode";
		const string SynchroniserIntervalString = "Interval";
		const string SynchroniserExecutePingString = "ExecuteNextPing";
		const string TransceiverManagerModeString = "ExternalTrig";
		const string AvailableSerialPortsString = "AvailableSerialPorts";
		const string SynchroniserPortString = "SyncPort";
		const string SynchroniserThreadPeriodString = "ThreadPeriod";
		#endregion

		#region Local references to services used

		/// <summary>
		/// Filled by Initialize and set to null by ReleaseServices when the form closes, so help is
		/// only available while the dialog is open.
		/// </summary>
		private IComponentIntegrator integrator;
		private IParameterServer parameterServer;
		private IStructuredParameterStorage2 stateStorage;
		private IHelpMgr helpManager;
		/// <summary>
		/// Stays null until InitializeParameters runs; Activate treats null as a failed Initialize.
		/// </summary>
		private ParameterProxySet paramSet;
		#endregion

		#region GUI controls

		private System.Windows.Forms.RadioButton radioButtonMaximum;
		private System.Windows.Forms.RadioButton radioButtonSingleStep;
		private System.Windows.Forms.RadioButton radioButtonInterval;
		private System.Windows.Forms.Button buttonHelp;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.NumericUpDown numericUpDownInterval;
		private System.Windows.Forms.Button buttonToggleRunMode;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Button buttonSingleStep;
		private System.Windows.Forms.CheckBox checkBoxInTriggering;
		private System.Windows.Forms.ComboBox comboBoxInTriggeringPort;
		private System.Windows.Forms.CheckBox checkBoxOutTriggering;
		private System.Windows.Forms.ComboBox comboBoxOutTriggeringPort;
		private System.Windows.Forms.GroupBox groupBoxTriggering;
		private System.ComponentModel.Container components;
		#endregion

		/// <summary>
		/// Only read by Subscribe in InitializeParameters, so a NotifyActiveSourceChanged after
		/// Initialize does not move the existing subscription.
		/// </summary>
		private string serverApplicationPrefix = "Local";
		/// <summary>
		/// Holds a comma-separated port list that AvailableSerialPortsChanged splits into both
		/// combo boxes.
		/// </summary>
		StringParameterProxy availableSerialPorts = new StringParameterProxy();
		
		IntParameterProxy transceiverManagerMode = new IntParameterProxy();
		IntParameterProxy operationMode = new IntParameterProxy();
		IntParameterProxy synchroniserMode = new IntParameterProxy();
		StringParameterProxy synchroniserPort = new StringParameterProxy();
		IntParameterProxy synchroniserNextPing = new IntParameterProxy();
		/// <summary>
		/// The one proxy bound directly to a control (numericUpDownInterval) rather than read in a
		/// handler.
		/// </summary>
		GUIIntParameter synchroniserInterval = new GUIIntParameter();
		IntParameterProxy synchroniserThreadPeriod = new IntParameterProxy();

		/// <summary>
		/// Remembers the incoming port chosen before incoming triggering was unchecked; null until
		/// the first uncheck, and used to restore that port later.
		/// </summary>
		private string previousIngoingTrigPort;

		public PingControl()
		{
            // Force the cultur to be independent of the regional settings
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
            if( disposing )
			{
                if(components != null)
				{
                    components.Dispose();
				}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PingControl));
			this.radioButtonMaximum = new System.Windows.Forms.RadioButton();
			this.radioButtonSingleStep = new System.Windows.Forms.RadioButton();
			this.radioButtonInterval = new System.Windows.Forms.RadioButton();
			this.buttonHelp = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.numericUpDownInterval = new System.Windows.Forms.NumericUpDown();
			this.groupBoxTriggering = new System.Windows.Forms.GroupBox();
			this.checkBoxOutTriggering = new System.Windows.Forms.CheckBox();
			this.comboBoxInTriggeringPort = new System.Windows.Forms.ComboBox();
			this.checkBoxInTriggering = new System.Windows.Forms.CheckBox();
			this.buttonToggleRunMode = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.buttonSingleStep = new System.Windows.Forms.Button();
			this.comboBoxOutTriggeringPort = new System.Windows.Forms.ComboBox();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownInterval)).BeginInit();
			this.groupBoxTriggering.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// radioButtonMaximum
			// 
			resources.ApplyResources(this.radioButtonMaximum, "radioButtonMaximum");
			this.radioButtonMaximum.Name = "radioButtonMaximum";
			this.radioButtonMaximum.Click += new System.EventHandler(this.radioButtonMaximum_Click);
			// 
			// radioButtonSingleStep
			// 
			resources.ApplyResources(this.radioButtonSingleStep, "radioButtonSingleStep");
			this.radioButtonSingleStep.Name = "radioButtonSingleStep";
			this.radioButtonSingleStep.Click += new System.EventHandler(this.radioButtonSingleStep_Click);
			// 
			// radioButtonInterval
			// 
			resources.ApplyResources(this.radioButtonInterval, "radioButtonInterval");
			this.radioButtonInterval.Name = "radioButtonInterval";
			this.radioButtonInterval.Click += new System.EventHandler(this.radioButtonInterval_Click);
			// 
			// buttonHelp
			// 
			resources.ApplyResources(this.buttonHelp, "buttonHelp");
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.numericUpDownInterval);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// numericUpDownInterval
			// 
			this.numericUpDownInterval.DecimalPlaces = 2;
			this.numericUpDownInterval.Increment = new System.Decimal(new int[] {
																					1,
																					0,
																					0,
																					65536});
			resources.ApplyResources(this.numericUpDownInterval, "numericUpDownInterval");
			this.numericUpDownInterval.Name = "numericUpDownInterval";
			// 
			// groupBoxTriggering
			// 
			this.groupBoxTriggering.Controls.Add(this.checkBoxOutTriggering);
			this.groupBoxTriggering.Controls.Add(this.comboBoxInTriggeringPort);
			this.groupBoxTriggering.Controls.Add(this.checkBoxInTriggering);
			resources.ApplyResources(this.groupBoxTriggering, "groupBoxTriggering");
			this.groupBoxTriggering.Name = "groupBoxTriggering";
			this.groupBoxTriggering.TabStop = false;
			// 
			// checkBoxOutTriggering
			// 
			resources.ApplyResources(this.checkBoxOutTriggering, "checkBoxOutTriggering");
			this.checkBoxOutTriggering.Name = "checkBoxOutTriggering";
			this.checkBoxOutTriggering.Click += new System.EventHandler(this.checkBoxOutTriggering_Click);
			// 
			// comboBoxInTriggeringPort
			// 
			resources.ApplyResources(this.comboBoxInTriggeringPort, "comboBoxInTriggeringPort");
			this.comboBoxInTriggeringPort.Name = "comboBoxInTriggeringPort";
			this.comboBoxInTriggeringPort.SelectionChangeCommitted += new System.EventHandler(this.comboBoxInTriggeringPort_SelectionChangeCommitted);
			// 
			// checkBoxInTriggering
			// 
			resources.ApplyResources(this.checkBoxInTriggering, "checkBoxInTriggering");
			this.checkBoxInTriggering.Name = "checkBoxInTriggering";
			this.checkBoxInTriggering.Click += new System.EventHandler(this.checkBoxInTriggering_Click);
			// 
			// buttonToggleRunMode
			// 
			resources.ApplyResources(this.buttonToggleRunMode, "buttonToggleRunMode");
			this.buttonToggleRunMode.Name = "buttonToggleRunMode";
			this.buttonToggleRunMode.Click += new System.EventHandler(this.buttonToggleRunMode_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.buttonSingleStep);
			this.groupBox3.Controls.Add(this.buttonToggleRunMode);
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// buttonSingleStep
			// 
			resources.ApplyResources(this.buttonSingleStep, "buttonSingleStep");
			this.buttonSingleStep.Name = "buttonSingleStep";
			this.buttonSingleStep.Click += new System.EventHandler(this.buttonSingleStep_Click);
			// 
			// comboBoxOutTriggeringPort
			// 
			resources.ApplyResources(this.comboBoxOutTriggeringPort, "comboBoxOutTriggeringPort");
			this.comboBoxOutTriggeringPort.Name = "comboBoxOutTriggeringPort";
			this.comboBoxOutTriggeringPort.SelectionChangeCommitted += new System.EventHandler(this.comboBoxOutTriggeringPort_SelectionChangeCommitted);
			// 
			// PingControl
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.comboBoxOutTriggeringPort);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.buttonHelp);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.radioButtonInterval);
			this.Controls.Add(this.radioButtonSingleStep);
			this.Controls.Add(this.radioButtonMaximum);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBoxTriggering);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PingControl";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PingControl_Closing);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownInterval)).EndInit();
			this.groupBoxTriggering.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


		#region IDataSourceObserver members

		public void NotifyActiveSourceChanged( string bstrServerApplication ) {
			serverApplicationPrefix = bstrServerApplication;
		}

		#endregion

		#region IFormControl members

		public void Initialize(object p) {
			// p is an object array: element 0 is the service provider and element 1, if present,
			// the state storage. A failure is swallowed, so the form may open unconnected.
			try {
				object[] parameters = p as object[];
				// If p is not an object array, parameters is null and this indexing throws; the
				// catch swallows it, leaving paramSet null.
				ServiceLocator serviceLocator = new ServiceLocator(parameters[0]);
				integrator = serviceLocator.LocateService(typeof(IComponentIntegrator)) as IComponentIntegrator;
				parameterServer = serviceLocator.LocateService(typeof(IParameterServer)) as IParameterServer;
				helpManager = serviceLocator.LocateService(typeof(IHelpMgr)) as IHelpMgr;
				if (parameters.Length > 1) {
					stateStorage = parameters[1] as IStructuredParameterStorage2;
				}
				// parameterServer comes from an "as" cast, so it can be null here.
				InitializeParameters(parameterServer);
			} catch (Exception) {}
		}

		public uint Activate(int lModeless) {
			// Without a parameter set (Initialize failed) the dialog is not shown.
			if (paramSet == null) {
				return 1;
			}
			try {
				if( stateStorage != null )  {
					// LoadState also sets stateStorage to the same context, which
					// PingControl_Closing later uses to save.
					LoadState(stateStorage, false, null);
				}

				// This blocks until the dialog closes. Parameters are terminated only afterwards,
				// and an exception is swallowed and returns 1.
				ShowDialog();
				TerminateParameters();
			} catch (Exception) {
				return 1;
			}

			return 0;
		}

		#endregion

		#region IPersistState members

		public void LoadState(Object pUnkStateContext, bool bPartialLoad, Object pIUnkClientsEnum) {
			try	{
				// Keeping the context lets the Closing handler write back to the same storage it
				// was loaded from.
				stateStorage = pUnkStateContext as IStructuredParameterStorage2;
				ParamStg stg = new ParamStg(pUnkStateContext);
				
				// Each stored value falls back to the current bounds, so a missing entry leaves
				// that edge where it is.
				int top = stg.GetLongValue("Top", Bounds.Top);
                int left = stg.GetLongValue("Left", Bounds.Left);
                stg.GetLongValue("Height", Bounds.Height);
                stg.GetLongValue("Width", Bounds.Width);
                // Only the stored Top and Left are applied; width and height are passed from the
                // current Bounds.
                SetBounds(left, top, Bounds.Width, Bounds.Height);
			} catch (Exception) {}
		}

		public void SaveState(Object pUnkStateContext, bool bPartialSave, Object pIUnkClientsEnum) {
			try {
				stateStorage = pUnkStateContext as IStructuredParameterStorage2;
				ParamStg stg = new ParamStg(pUnkStateContext);
				
				// Writes all four edges, though LoadState applies only the position.
				stg.SetLongValue("Top", Bounds.Top);
				stg.SetLongValue("Left", Bounds.Left);
                stg.SetLongValue("Height", Bounds.Height);
                stg.SetLongValue("Width", Bounds.Width);
			} catch (Exception) {}
		}

		#endregion

		#region Private methods

		private void InitializeParameters(object srv) {
            // Proxies are added and all handlers attached before Subscribe, the last step, runs
            // with the current prefix.
            paramSet = new ParameterProxySet(srv);
            paramSet.Add(transceiverManagerMode.Initialize("TransceiverMgr/" + TransceiverManagerModeString));
            paramSet.Add(availableSerialPorts.Initialize("SensorIOControl/HWPortManager/" + AvailableSerialPortsString));
            paramSet.Add(operationMode.Initialize("OperationControl/" + OperationModeString));
            paramSet.Add(synchroniserMode.Initialize("AcousticDeviceSynchroniser/" + SynchroniserModeString));
            paramSet.Add(synchroniserInterval.Initialize("AcousticDeviceSynchroniser/" + SynchroniserIntervalString));
            paramSet.Add(synchroniserNextPing.Initialize("AcousticDeviceSynchroniser/" + SynchroniserExecutePingString));
            paramSet.Add(synchroniserPort.Initialize("AcousticDeviceSynchroniser/" + SynchroniserPortString));
            paramSet.Add(synchroniserThreadPeriod.Initialize("AcousticDeviceSynchroniser/" + SynchroniserThreadPeriodString));

            synchroniserInterval.Attach(numericUpDownInterval);
            // Uses the same 0.001 factor that SynchroniserThreadPeriodChanged applies to the
            // thread period when it sets the control's increment.
            synchroniserInterval.scaleFactor = (decimal)(0.001);
            synchroniserInterval.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(this.IntervalChanged);
            availableSerialPorts.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(this.AvailableSerialPortsChanged);
            synchroniserPort.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(this.SynchroniserPortChanged);
            transceiverManagerMode.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(this.TransceiverManagerModeChanged);
            operationMode.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(this.OperationModeChanged);
            synchroniserMode.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(this.SynchroniserModeChanged);
            synchroniserThreadPeriod.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(this.SynchroniserThreadPeriodChanged);

            // The attached handler has an empty body; TerminateParameters removes it again.
            paramSet.StateChanged += new ParameterProxySet.StateChangeEventHandler(this.ParameterSetStateChanged);

            paramSet.Subscribe(serverApplicationPrefix);
        }

		private void TerminateParameters() {
            // Removal with a new delegate works because C# delegates on the same method and target
            // compare equal.
            paramSet.StateChanged -= new ParameterProxySet.StateChangeEventHandler(this.ParameterSetStateChanged);
            paramSet.Terminate();
        }

		private void ReleaseServices() {
            integrator = null;
			parameterServer = null;
			stateStorage = null;
			helpManager = null;
		}

		private void UpdateTriggerControls()
		{
			// Both flags come from one synchroniserMode read each; the in and out branches below
			// may both apply if both bits are set.
			bool outTriggering = (synchroniserMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_OUTPUT_TRIGGER) != 0;
			bool inTriggering = (synchroniserMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER) != 0;
		
			// Any transceiver mode other than the three cases leaves the trigger controls as they
			// are before the slave check.
			switch(transceiverManagerMode.GetValue()) 
            {
				case (int)enumExternalTrig.icNoTrigging:
					checkBoxInTriggering.Checked = inTriggering;
					checkBoxInTriggering.Enabled = true;
					checkBoxOutTriggering.Enabled = false;
									
					if(inTriggering)
					{
                        checkBoxOutTriggering.Enabled = false;
						checkBoxOutTriggering.Checked = false;
						comboBoxOutTriggeringPort.Enabled = false;
					}

					// Runs after the inTriggering block, so with both bits set the in-check box
					// ends unchecked and outgoing controls enabled.
					if(outTriggering)
					{
						checkBoxInTriggering.Checked = false;
						checkBoxInTriggering.Enabled = true;
						comboBoxInTriggeringPort.Enabled = false;
						// Setting index 0 needs at least one item, which
						// AvailableSerialPortsChanged provides through the auxiliary entry; on an
						// empty list this throws.
						comboBoxInTriggeringPort.SelectedIndex = 0;
						checkBoxOutTriggering.Enabled = true;
						checkBoxOutTriggering.Checked = outTriggering;
						comboBoxOutTriggeringPort.SelectedItem = synchroniserPort.GetValue();
						comboBoxOutTriggeringPort.Enabled = true;
					}
									
					// With neither bit set, both check boxes are enabled but both port lists stay
					// disabled until a box is checked.
					if(!inTriggering && !outTriggering)
					{
						comboBoxOutTriggeringPort.SelectedItem = synchroniserPort.GetValue();
						comboBoxOutTriggeringPort.Enabled = false;
						// Restores the port remembered by checkBoxInTriggering_Click, falling back
						// to the auxiliary entry at index 0.
						if(previousIngoingTrigPort != null)
						{
							comboBoxInTriggeringPort.SelectedItem = previousIngoingTrigPort;
						}
						else
						{
							comboBoxInTriggeringPort.SelectedIndex = 0;
						}						
						
						comboBoxInTriggeringPort.Enabled = false;
										
						checkBoxInTriggering.Enabled = true;
						checkBoxOutTriggering.Enabled = true;
					}

					break;

				// In this mode the incoming box is always shown checked on the auxiliary entry;
				// its list is locked while outgoing triggering is on.
				case (int)enumExternalTrig.icTurbo:
					checkBoxInTriggering.Checked = true;
					comboBoxInTriggeringPort.Enabled = !outTriggering;
					comboBoxInTriggeringPort.SelectedIndex = 0;
					checkBoxOutTriggering.Enabled = true;
					checkBoxOutTriggering.Checked = outTriggering;

					comboBoxOutTriggeringPort.Enabled = outTriggering;
					comboBoxOutTriggeringPort.SelectedItem = synchroniserPort.GetValue();
					break;

				// Here the incoming list shows the shared synchroniser port and outgoing
				// triggering cannot be used.
				case (int)enumExternalTrig.icActive:
					checkBoxInTriggering.Checked = true;
					comboBoxInTriggeringPort.Enabled = true;
					comboBoxInTriggeringPort.SelectedItem = synchroniserPort.GetValue();
					checkBoxOutTriggering.Enabled = false;
					comboBoxOutTriggeringPort.Enabled = false;
					break;
			}

			// Bit 32 of operationMode marks slave mode; it runs last and disables the whole
			// triggering group, overriding every Enabled value set above.
			bool slave = (operationMode.GetValue() & 32) != 0;
			if (slave)
			{
				checkBoxInTriggering.Enabled = false;
				comboBoxInTriggeringPort.Enabled = false;
				checkBoxOutTriggering.Enabled = false;
				comboBoxOutTriggeringPort.Enabled = false;
				// Nothing in this method enables the group again once slave mode has disabled it.
				groupBoxTriggering.Enabled = false;
			}
		}
        public void SynchroniserPortChanged(object sender, ParameterProxy.ValueChangeEventArgs args) {
            // This handler, like the other redraw handlers, skips NotInvalidated changes;
            // IntervalChanged acts only on them.
            if (args.changeType == ParameterProxy.ChangeType.NotInvalidated) return;

            UpdateTriggerControls();
        }
		public void AvailableSerialPortsChanged(object sender, ParameterProxy.ValueChangeEventArgs args) 
        {
			if (args.changeType == ParameterProxy.ChangeType.NotInvalidated) return;

			// The auxiliary entry must stay at index 0. Several handlers treat index 0 as "no
			// serial port". A repeated notification replaces the items.
			comboBoxInTriggeringPort.Items.Clear();
			comboBoxOutTriggeringPort.Items.Clear();
			comboBoxInTriggeringPort.Items.Add("GPT Auxilliary Port");
            // For example "COM1,COM2" gives the incoming list [auxiliary, COM1, COM2] and the
            // outgoing list [COM1, COM2], so the same port sits one index higher in the incoming
            // list. An empty string yields one empty entry.
            string portStr = args.parameterValue.ToString();          
            string[] ports = portStr.Split(new char[] { ','});

	        foreach (string port in ports) 
            {
		        comboBoxInTriggeringPort.Items.Add(port);
		        comboBoxOutTriggeringPort.Items.Add(port);
	        }

			UpdateTriggerControls();
		}

        public void TransceiverManagerModeChanged(object sender, ParameterProxy.ValueChangeEventArgs args) {
            if (args.changeType == ParameterProxy.ChangeType.NotInvalidated) return;

			UpdateTriggerControls();
		}

		public void IntervalChanged(object sender, ParameterProxy.ValueChangeEventArgs args) {
            // Acts only on NotInvalidated changes, the opposite of the other handlers here.
            if (args.changeType != ParameterProxy.ChangeType.NotInvalidated) return;

            // Writes the proxy's current value back through Set.
            synchroniserInterval.Set(synchroniserInterval.GetValue());
		}

		public void OperationModeChanged(object sender, ParameterProxy.ValueChangeEventArgs args)  {
            if (args.changeType == ParameterProxy.ChangeType.NotInvalidated) return;

            // Bit 32 is slave, bit 16 transmitter mode and bit 1 the running state, matching the
            // tests in UpdateTriggerControls and the toggle handlers.
            bool slave = (operationMode.GetValue() & 32) != 0;
			bool inTransmitterMode = (operationMode.GetValue() & 16) != 0;
			bool isActive = (operationMode.GetValue() & 1) != 0;
            bool inSingleStep = (synchroniserMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_SINGLE_STEP) != 0;

			// Start/Stop is offered only in slave or transmitter mode, and never in single step,
			// where buttonSingleStep starts pings instead.
			buttonToggleRunMode.Enabled = (slave || inTransmitterMode) && !inSingleStep;

			// The caption reflects bit 1 even when the button is disabled.
			if(isActive)	{
				buttonToggleRunMode.Text = "Stop";
			} else {
				buttonToggleRunMode.Text = "Start";
			}
		}

        public void SynchroniserModeChanged(object sender, ParameterProxy.ValueChangeEventArgs args) {
            if (args.changeType == ParameterProxy.ChangeType.NotInvalidated) return;

            // Checked in priority order: alternating, then single step, then internal mode. If
            // none of these bits is set, the radio buttons and enabled states are left unchanged.
            if ((synchroniserMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_ALTERNATING) != 0) {
				radioButtonMaximum.Checked = true;
				numericUpDownInterval.Enabled = false;
				buttonSingleStep.Enabled = false;
				// 48 is 32 | 16, the same slave-or-transmitter test OperationModeChanged uses.
				buttonToggleRunMode.Enabled = (operationMode.GetValue() & 48) != 0;
			} else if ((synchroniserMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_SINGLE_STEP) != 0) {
				radioButtonSingleStep.Checked = true;
				numericUpDownInterval.Enabled = false;
				buttonSingleStep.Enabled = true;
				buttonToggleRunMode.Enabled = false;
			} else if ((synchroniserMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_INTERNAL_MODE) != 0) {
				radioButtonInterval.Checked = true;
				numericUpDownInterval.Enabled = true;
				buttonSingleStep.Enabled = false;
				buttonToggleRunMode.Enabled = (operationMode.GetValue() & 48) != 0;
			}

			UpdateTriggerControls();
		}

		public void SynchroniserThreadPeriodChanged(object sender, ParameterProxy.ValueChangeEventArgs args) {
            if (args.changeType == ParameterProxy.ChangeType.NotInvalidated) return;
           
            // For example a thread period of 20 becomes an increment of 0.02, so the spinner steps
            // in units of the thread period.
            double period = Convert.ToDouble(synchroniserThreadPeriod.GetValue()) * 0.001;
            numericUpDownInterval.Increment = (decimal)period;
		}
		#endregion

		#region event handlers

		/// <summary>
		/// Present so InitializeParameters has a StateChanged handler to attach and
		/// TerminateParameters one to remove.
		/// </summary>
		private void ParameterSetStateChanged(System.Object sender, System.EventArgs e) {
		}

		private void radioButtonMaximum_Click(object sender, System.EventArgs e) {
			if ((synchroniserMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_ALTERNATING) == 0) {
				// Only the two trigger bits survive, so the stopped bit and any other mode bits
				// are cleared; for example, triggering bits plus internal mode become the same
				// triggering bits plus alternating.
				int otherBits = synchroniserMode.GetValue() & ((int)EK_SYNCR_MODE_BITS.SYNCR_OUTPUT_TRIGGER | (int)EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER);
                synchroniserMode.Set(otherBits + (int)EK_SYNCR_MODE_BITS.SYNCR_ALTERNATING);
                numericUpDownInterval.Enabled = false;
			}
		}
		private void radioButtonSingleStep_Click(object sender, System.EventArgs e) {
			if ((synchroniserMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_SINGLE_STEP) == 0) {
				// Same masking as radioButtonMaximum_Click: the trigger bits are kept and the
				// single-step bit is added.
				int otherBits = synchroniserMode.GetValue() & ((int)EK_SYNCR_MODE_BITS.SYNCR_OUTPUT_TRIGGER | (int)EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER);
                synchroniserMode.Set(otherBits + (int)EK_SYNCR_MODE_BITS.SYNCR_SINGLE_STEP);
                numericUpDownInterval.Enabled = false;
			}
		}
		private void radioButtonInterval_Click(object sender, System.EventArgs e) {
			if ((synchroniserMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_INTERNAL_MODE) == 0) {
				// Same masking again, with internal mode added; only this mode enables the
				// interval control.
				int otherBits = synchroniserMode.GetValue() & ((int)EK_SYNCR_MODE_BITS.SYNCR_OUTPUT_TRIGGER | (int)EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER);
				synchroniserMode.Set(otherBits + (int)EK_SYNCR_MODE_BITS.SYNCR_INTERNAL_MODE);
				numericUpDownInterval.Enabled = true;
			}
		}
		private void buttonOK_Click(object sender, System.EventArgs e) {
            // Accepts the pending parameter changes before closing; Activate terminates the set
            // only after ShowDialog returns.
            paramSet.AcceptChanges();
			DialogResult = DialogResult.OK;
			Close();
		}

		private void buttonHelp_Click(object sender, System.EventArgs e)
		{
			if ( helpManager != null ) {
				helpManager.ShowHelp(this, "ek6_para_ping_control.html");
			}
		}

		private void buttonToggleRunMode_Click(object sender, System.EventArgs e) {
			// Read as long so the increment and decrement below work on a copy; the field of the
			// same name is reached through "this".
			long operationMode = this.operationMode.GetValue();

			bool isActive = (operationMode & 1) != 0;

			if (isActive) {
				// Bit 1 is known to be set here, so decrementing clears it alone, e.g. 17 becomes
				// 16; the synchroniser gets its stopped bit to match.
				operationMode--;
				if ((synchroniserMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_STOPPED) == 0) {
					this.synchroniserMode.Set((synchroniserMode.GetValue() | (int)EK_SYNCR_MODE_BITS.SYNCR_STOPPED));
				}
			} else {
				// Bit 1 is clear, so incrementing sets it, e.g. 16 becomes 17, and the stopped bit
				// is removed.
				operationMode++;
				if ((synchroniserMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_STOPPED) > 0) {
					this.synchroniserMode.Set((synchroniserMode.GetValue() & ~(int)EK_SYNCR_MODE_BITS.SYNCR_STOPPED));
                }
			}

			// Written after the synchroniser mode, so the stopped bit has already changed when the
			// run bit does.
			this.operationMode.Set((int)operationMode);
		}

		private void buttonSingleStep_Click(object sender, System.EventArgs e)	{
			long operationMode = this.operationMode.GetValue();

			bool isActive = (operationMode & 1) != 0;

			// Sets the running bit first if needed, e.g. 32 becomes 33, so the requested ping is
			// issued in a running state.
			if (!isActive) {
				operationMode++;
				this.operationMode.Set((int)operationMode);
            }

			// Writes 1 to the next-ping parameter for each click.
			this.synchroniserNextPing.Set(1);
		}

		private void PingControl_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Position is saved before ReleaseServices nulls stateStorage; reversing these calls
			// would skip the save.
			if( stateStorage != null )  {
				SaveState(stateStorage, false, null);
			}
			ReleaseServices();
		}

		private void checkBoxInTriggering_Click(object sender, System.EventArgs e) 
        {
            // Click fires after the check state toggles, so Checked is already the new state.
            if (checkBoxInTriggering.Checked)
			{
				// Elmers should not be set as an incoming trigging port.(it blocks the out triggering port)
				// if all incoming ports are base on Elmer ports, then doing user selection or
				// having stuff loaded from setting arn't working...
				// Hence: If Elmer ports are in use, then do not allow incomming trigging. 				
				if(previousIngoingTrigPort != null && (synchroniserMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_OUTPUT_TRIGGER) == 0)
				{
					comboBoxInTriggeringPort.SelectedItem = previousIngoingTrigPort;
				}
						
				// Index 0 is the auxiliary entry: it selects turbo mode without the input-trigger
				// bit, whereas a serial port selects active mode with that bit.
				if(comboBoxInTriggeringPort.SelectedIndex == 0)
				{
					this.transceiverManagerMode.Set((int)enumExternalTrig.icTurbo);
					this.synchroniserMode.Set((synchroniserMode.GetValue() & ~((int)EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER)));
				}
				else
				{
					this.transceiverManagerMode.Set((int)enumExternalTrig.icActive);
					// Adding the bit is guarded so it is only added when it is not already set.
					if((this.synchroniserMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER) == 0)
						this.synchroniserMode.Set((synchroniserMode.GetValue() +(int)EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER));
				}
			}
			else
			{
                // Turn this port into elmer port.. 
				previousIngoingTrigPort = comboBoxInTriggeringPort.SelectedItem.ToString();

				// Turning incoming triggering off clears the input bit and sets no-trigging mode;
				// the port remembered above is restored when the box is checked again.
				this.transceiverManagerMode.Set((int)enumExternalTrig.icNoTrigging);
				this.synchroniserMode.Set((synchroniserMode.GetValue() & ~((int)EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER)));
			}
        }

       

		private void comboBoxInTriggeringPort_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			// Same index-0 rule as checkBoxInTriggering_Click, applied whenever the user commits a
			// new incoming port.
			if(comboBoxInTriggeringPort.SelectedIndex == 0)
			{
				this.transceiverManagerMode.Set((int)enumExternalTrig.icTurbo);
				this.synchroniserMode.Set((synchroniserMode.GetValue() & ~((int)EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER)));
			}
			else
			{
				// Incoming and outgoing triggering share the single synchroniser port parameter.
				// Choosing an incoming port overwrites the outgoing one. It is written before the
				// mode, whose change refills the combo box from the port parameter.
				this.synchroniserPort.Set(comboBoxInTriggeringPort.SelectedItem.ToString());
				// The active mode is tested as a bit mask and written only when that bit is
				// absent.
				if((this.transceiverManagerMode.GetValue() & (int)enumExternalTrig.icActive) == 0)
					this.transceiverManagerMode.Set((int)enumExternalTrig.icActive);
				if((this.synchroniserMode.GetValue() & (int)EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER) == 0)
					this.synchroniserMode.Set((synchroniserMode.GetValue() +(int)EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER));
			}
		}

		private void checkBoxOutTriggering_Click(object sender, System.EventArgs e)
		{
			// Read once, so both branches derive the new value from the mode at the time of the
			// click.
			int mode = synchroniserMode.GetValue();

			if(checkBoxOutTriggering.Checked)
			{
				// Checking outgoing triggering clears the input bit, so this path never leaves
				// both trigger bits set.
				this.synchroniserMode.Set((mode &~((int)EK_SYNCR_MODE_BITS.SYNCR_INPUT_TRIGGER))+(int)EK_SYNCR_MODE_BITS.SYNCR_OUTPUT_TRIGGER);
			}
			else
			{
				this.synchroniserMode.Set(mode& ~((int)EK_SYNCR_MODE_BITS.SYNCR_OUTPUT_TRIGGER));
			}
			// Redraws at once from the new mode rather than waiting for the change notification.
			UpdateTriggerControls();
		}

		private void comboBoxOutTriggeringPort_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			// Writes the same synchroniser port parameter that an incoming port choice overwrites.
			this.synchroniserPort.Set(comboBoxOutTriggeringPort.SelectedItem.ToString());
		}

		#endregion
    }
}
