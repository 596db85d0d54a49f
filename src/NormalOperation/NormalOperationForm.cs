/*
 * Shows and edits per-channel transmit settings held on a parameter server, with one row of
 * controls for each of up to eight channels. Initialize finds the server and subscribes to the
 * transceiver list. Each reply to NotifyValueChanged leads to the next request: from transceivers
 * to their multiplexing values, then to the channel list, then to each channel's mode, pulse
 * length, sample interval, bandwidth, power and transducer depth. Replies are routed by the cookie
 * fields stored in Transceiver and Channel, and each one fills or selects the matching row's
 * controls. Adjacent channels on one multiplexing transceiver become slaves whose mode and power
 * follow an earlier master row, and Apply or OK writes the chosen values back with one shared
 * timestamp.
 */
namespace Lornevia.OperationControl.NormalOperation
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using System.Diagnostics;
    using Lornevia.CommonAndInterfaces.Interop.Parameter2;
    using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
    using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
    using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;
    using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
    using Lornevia.CommonAndInterfaces.Utility;
    using Lornevia.CommonAndInterfaces.Utility.Logging;

    /// <summary> 
    /// Normal operation dialog for channel mode, pulse duration, power and transducer depth.
    /// </summary>
    [ProgId("Lornevia.Presentation.NormalOperationForm")]
    [Guid("1A2FDD91-2279-4871-85F7-4F738DF13140")]
    [ComVisible(true)]
    public class NormalOperationForm : Form, IParameterSubscriber2, IDataSourceObserver, IFormControl
    {
        /// <summary>
        /// Per-transceiver state built from the Transceivers array. The two cookies are filled by
        /// GetTransceiverParameters, and NotifyValueChanged uses them to recognise the Multiplexing
        /// and MultiplexerActiveChannel replies for this transceiver.
        /// </summary>
        public class Transceiver
        {
            public string id;
            public bool multiplexing;
            public int multiplexingCookie;
            public int multiplexingActiveChannelCookie;
            /// <summary>
            /// Starts at 1, which is also the initial value and lowest allowed value of the
            /// active-channel up-down. SetParameters overwrites it from that control before
            /// writing.
            /// </summary>
            public int multiplexingActiveChannel = 1;
            public Transceiver(string id)
            {
                this.id = id;
            }
        }

        /// <summary>
        /// Per-channel state built from the Channels array. A channel's position in channelList is
        /// also its row index in the control lists, so row k shows channelList[k] for k below
        /// eight.
        /// </summary>
        public class Channel
        {
            public string id;
            /// <summary>
            /// Set by UpdateSlaveInfoInChannelList to the id of a transceiver that shares a long id
            /// token with this channel; stays null when none matches.
            /// </summary>
            public string transceiverId;
            /// <summary>
            /// True when the channel directly before it in channelList is on the same multiplexing
            /// transceiver. For a slave, master holds the index of the last non-slave before it. A
            /// non-slave holds its own index.
            /// </summary>
            public bool slave;
            public int master;
            public int mode;
            /// <summary>
            /// Pulse duration and sample interval are shown multiplied by 1,000,000 with a "us"
            /// suffix, so they are held in seconds. Bandwidth is shown as whole Hz.
            /// </summary>
            public double pulseDuration;
            public double sampleInterval;
            public double bandWidth;
            public double power;
            public double transducerDepth;
            /// <summary>
            /// Each cookie is filled when the matching parameter is requested. NotifyValueChanged
            /// compares it with lCookie to route a reply to this channel and field.
            /// </summary>
            public int modeCookie;
            public int pulseDurationCookie;
            public int sampleIntervalCookie;
            public int bandWidthCookie;
            public int powerCookie;
            public int transducerDepthCookie;
            /// <summary>
            /// The first three tables are parallel: item i of the pulse combo is built from entry i
            /// of each, and SetParameters reads all three at the selected index. powerList runs
            /// parallel to the power combo's items.
            /// </summary>
            public List<double> pulseDurationList = new List<double>();
            public List<double> sampleIntervalList = new List<double>();
            public List<double> bandWidthList = new List<double>();
            public List<double> powerList = new List<double>();
            public Channel(string id)
            {
                this.id = id;
            }
        }

        private IComponentIntegrator integrator = null;
        /// <summary>
        /// Used for every subscription and write; null until Initialize finds it, and SetParameters
        /// writes nothing while it stays null.
        /// </summary>
        private IParameterServerDN parameterServer = null;
        private IHelpMgr helpManager = null;
        /// <summary>
        /// Cookies for the two list parameters. NotifyValueChanged checks these before any
        /// per-transceiver or per-channel cookie.
        /// </summary>
        private int channelsCookie;
        private int transceiversCookie;
        /// <summary>
        /// First segment of every parameter name, as in "Local/TransceiverMgr/Transceivers".
        /// NotifyActiveSourceChanged replaces it, which affects only names built afterwards.
        /// </summary>
        private string serverApplicationPrefix = "Local";

        /// <summary>
        /// Both lists follow the order of the server's arrays and are only appended to.
        /// </summary>
        private List<NormalOperationForm.Transceiver> transceiverList = new List<NormalOperationForm.Transceiver>();
        private List<NormalOperationForm.Channel> channelList = new List<NormalOperationForm.Channel>();

        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.Button buttonApply;
        private System.Windows.Forms.Button OK;
        private System.Windows.Forms.Panel panelTransceiver;
        private System.Windows.Forms.ComboBox comboBoxPower1;
        private System.Windows.Forms.ComboBox comboBoxPulseDuration1;
        private System.Windows.Forms.ComboBox comboBoxMode1;
        private System.Windows.Forms.Label labelChannel1;
        private NumericUpDown numericUpDownTransducerDepth1;
        private ComboBox comboBoxPower2;
        private ComboBox comboBoxPulseDuration2;
        private ComboBox comboBoxMode2;
        private Label labelChannel2;
        private NumericUpDown numericUpDownTransducerDepth2;
        private ComboBox comboBoxPower3;
        private ComboBox comboBoxPulseDuration3;
        private ComboBox comboBoxMode3;
        private Label labelChannel3;
        private NumericUpDown numericUpDownTransducerDepth3;
        private ComboBox comboBoxPower4;
        private ComboBox comboBoxPulseDuration4;
        private ComboBox comboBoxMode4;
        private Label labelChannel4;
        private NumericUpDown numericUpDownTransducerDepth4;
        private ComboBox comboBoxPower5;
        private ComboBox comboBoxPulseDuration5;
        private ComboBox comboBoxMode5;
        private Label labelChannel5;
        private NumericUpDown numericUpDownTransducerDepth5;
        private ComboBox comboBoxPower6;
        private ComboBox comboBoxPulseDuration6;
        private ComboBox comboBoxMode6;
        private Label labelChannel6;
        private NumericUpDown numericUpDownTransducerDepth6;
        private ComboBox comboBoxPower7;
        private ComboBox comboBoxPulseDuration7;
        private ComboBox comboBoxMode7;
        private Label labelChannel7;
        private NumericUpDown numericUpDownTransducerDepth7;
        private ComboBox comboBoxPower8;
        private ComboBox comboBoxMode8;
        private Label labelChannel8;
        private ComboBox comboBoxPulseDuration8;
        private NumericUpDown numericUpDownTransducerDepth8;
        private Label labelPower;
        private Label labelPulseDuration;
        private Label labelMode;
        private Label labelChannel;
        private Label labelTransducerDepth;
        private Label labelMuxActiveChannel;
        private NumericUpDown numericUpDownMultiplexerActiveChannel;
        private Button buttonHelp;

        /// <summary>
        /// Row controls gathered in row order by Initialize, so index 0 is row 1. Every lookup by
        /// channel index is checked against the list count, which is eight once Initialize
        /// completes.
        /// </summary>
        private List<System.Windows.Forms.Label> labelChannelList = new List<System.Windows.Forms.Label>();
        private List<System.Windows.Forms.ComboBox> comboBoxModeList = new List<System.Windows.Forms.ComboBox>();
        private List<System.Windows.Forms.ComboBox> comboBoxPulseDurationList = new List<System.Windows.Forms.ComboBox>();
        private List<System.Windows.Forms.ComboBox> comboBoxPowerList = new List<System.Windows.Forms.ComboBox>();
        private List<System.Windows.Forms.NumericUpDown> numericUpDownTransducerDepthList = new List<System.Windows.Forms.NumericUpDown>();

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// The culture setting governs number formatting on this thread, such as the power item
        /// text and the depth text written in NotifyValueChanged. It stays in force on that thread
        /// after the form is gone.
        /// </summary>
        public NormalOperationForm()
        {
			//
			// Since window can run from different threads, we must make sure the current thread always uses invariant culture
			//
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NormalOperationForm));
            this.Cancel = new System.Windows.Forms.Button();
            this.buttonApply = new System.Windows.Forms.Button();
            this.OK = new System.Windows.Forms.Button();
            this.panelTransceiver = new System.Windows.Forms.Panel();
            this.numericUpDownTransducerDepth8 = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownTransducerDepth7 = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownTransducerDepth6 = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownTransducerDepth5 = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownTransducerDepth4 = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownTransducerDepth3 = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownTransducerDepth2 = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownTransducerDepth1 = new System.Windows.Forms.NumericUpDown();
            this.comboBoxPower8 = new System.Windows.Forms.ComboBox();
            this.comboBoxPulseDuration8 = new System.Windows.Forms.ComboBox();
            this.comboBoxMode8 = new System.Windows.Forms.ComboBox();
            this.labelChannel8 = new System.Windows.Forms.Label();
            this.comboBoxPower7 = new System.Windows.Forms.ComboBox();
            this.comboBoxPulseDuration7 = new System.Windows.Forms.ComboBox();
            this.comboBoxMode7 = new System.Windows.Forms.ComboBox();
            this.labelChannel7 = new System.Windows.Forms.Label();
            this.comboBoxPower6 = new System.Windows.Forms.ComboBox();
            this.comboBoxPulseDuration6 = new System.Windows.Forms.ComboBox();
            this.comboBoxMode6 = new System.Windows.Forms.ComboBox();
            this.labelChannel6 = new System.Windows.Forms.Label();
            this.comboBoxPower5 = new System.Windows.Forms.ComboBox();
            this.comboBoxPulseDuration5 = new System.Windows.Forms.ComboBox();
            this.comboBoxMode5 = new System.Windows.Forms.ComboBox();
            this.labelChannel5 = new System.Windows.Forms.Label();
            this.comboBoxPower4 = new System.Windows.Forms.ComboBox();
            this.comboBoxPulseDuration4 = new System.Windows.Forms.ComboBox();
            this.comboBoxMode4 = new System.Windows.Forms.ComboBox();
            this.labelChannel4 = new System.Windows.Forms.Label();
            this.comboBoxPower3 = new System.Windows.Forms.ComboBox();
            this.comboBoxPulseDuration3 = new System.Windows.Forms.ComboBox();
            this.comboBoxMode3 = new System.Windows.Forms.ComboBox();
            this.labelChannel3 = new System.Windows.Forms.Label();
            this.comboBoxPower2 = new System.Windows.Forms.ComboBox();
            this.comboBoxPulseDuration2 = new System.Windows.Forms.ComboBox();
            this.comboBoxMode2 = new System.Windows.Forms.ComboBox();
            this.labelChannel2 = new System.Windows.Forms.Label();
            this.labelChannel1 = new System.Windows.Forms.Label();
            this.comboBoxPower1 = new System.Windows.Forms.ComboBox();
            this.comboBoxPulseDuration1 = new System.Windows.Forms.ComboBox();
            this.comboBoxMode1 = new System.Windows.Forms.ComboBox();
            this.labelPower = new System.Windows.Forms.Label();
            this.labelPulseDuration = new System.Windows.Forms.Label();
            this.labelMode = new System.Windows.Forms.Label();
            this.labelChannel = new System.Windows.Forms.Label();
            this.labelTransducerDepth = new System.Windows.Forms.Label();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.numericUpDownMultiplexerActiveChannel = new System.Windows.Forms.NumericUpDown();
            this.labelMuxActiveChannel = new System.Windows.Forms.Label();
            this.panelTransceiver.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransducerDepth8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransducerDepth7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransducerDepth6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransducerDepth5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransducerDepth4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransducerDepth3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransducerDepth2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransducerDepth1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMultiplexerActiveChannel)).BeginInit();
            this.SuspendLayout();
            // 
            // Cancel
            // 
            resources.ApplyResources(this.Cancel, "Cancel");
            this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel.Name = "Cancel";
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // buttonApply
            // 
            resources.ApplyResources(this.buttonApply, "buttonApply");
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            // 
            // OK
            // 
            resources.ApplyResources(this.OK, "OK");
            this.OK.Name = "OK";
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // panelTransceiver
            // 
            resources.ApplyResources(this.panelTransceiver, "panelTransceiver");
            this.panelTransceiver.Controls.Add(this.numericUpDownTransducerDepth8);
            this.panelTransceiver.Controls.Add(this.numericUpDownTransducerDepth7);
            this.panelTransceiver.Controls.Add(this.numericUpDownTransducerDepth6);
            this.panelTransceiver.Controls.Add(this.numericUpDownTransducerDepth5);
            this.panelTransceiver.Controls.Add(this.numericUpDownTransducerDepth4);
            this.panelTransceiver.Controls.Add(this.numericUpDownTransducerDepth3);
            this.panelTransceiver.Controls.Add(this.numericUpDownTransducerDepth2);
            this.panelTransceiver.Controls.Add(this.numericUpDownTransducerDepth1);
            this.panelTransceiver.Controls.Add(this.comboBoxPower8);
            this.panelTransceiver.Controls.Add(this.comboBoxPulseDuration8);
            this.panelTransceiver.Controls.Add(this.comboBoxMode8);
            this.panelTransceiver.Controls.Add(this.labelChannel8);
            this.panelTransceiver.Controls.Add(this.comboBoxPower7);
            this.panelTransceiver.Controls.Add(this.comboBoxPulseDuration7);
            this.panelTransceiver.Controls.Add(this.comboBoxMode7);
            this.panelTransceiver.Controls.Add(this.labelChannel7);
            this.panelTransceiver.Controls.Add(this.comboBoxPower6);
            this.panelTransceiver.Controls.Add(this.comboBoxPulseDuration6);
            this.panelTransceiver.Controls.Add(this.comboBoxMode6);
            this.panelTransceiver.Controls.Add(this.labelChannel6);
            this.panelTransceiver.Controls.Add(this.comboBoxPower5);
            this.panelTransceiver.Controls.Add(this.comboBoxPulseDuration5);
            this.panelTransceiver.Controls.Add(this.comboBoxMode5);
            this.panelTransceiver.Controls.Add(this.labelChannel5);
            this.panelTransceiver.Controls.Add(this.comboBoxPower4);
            this.panelTransceiver.Controls.Add(this.comboBoxPulseDuration4);
            this.panelTransceiver.Controls.Add(this.comboBoxMode4);
            this.panelTransceiver.Controls.Add(this.labelChannel4);
            this.panelTransceiver.Controls.Add(this.comboBoxPower3);
            this.panelTransceiver.Controls.Add(this.comboBoxPulseDuration3);
            this.panelTransceiver.Controls.Add(this.comboBoxMode3);
            this.panelTransceiver.Controls.Add(this.labelChannel3);
            this.panelTransceiver.Controls.Add(this.comboBoxPower2);
            this.panelTransceiver.Controls.Add(this.comboBoxPulseDuration2);
            this.panelTransceiver.Controls.Add(this.comboBoxMode2);
            this.panelTransceiver.Controls.Add(this.labelChannel2);
            this.panelTransceiver.Controls.Add(this.labelChannel1);
            this.panelTransceiver.Controls.Add(this.comboBoxPower1);
            this.panelTransceiver.Controls.Add(this.comboBoxPulseDuration1);
            this.panelTransceiver.Controls.Add(this.comboBoxMode1);
            this.panelTransceiver.Name = "panelTransceiver";
            // 
            // numericUpDownTransducerDepth8
            // 
            this.numericUpDownTransducerDepth8.DecimalPlaces = 2;
            this.numericUpDownTransducerDepth8.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            resources.ApplyResources(this.numericUpDownTransducerDepth8, "numericUpDownTransducerDepth8");
            this.numericUpDownTransducerDepth8.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numericUpDownTransducerDepth8.Name = "numericUpDownTransducerDepth8";
            // 
            // numericUpDownTransducerDepth7
            // 
            this.numericUpDownTransducerDepth7.DecimalPlaces = 2;
            this.numericUpDownTransducerDepth7.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            resources.ApplyResources(this.numericUpDownTransducerDepth7, "numericUpDownTransducerDepth7");
            this.numericUpDownTransducerDepth7.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numericUpDownTransducerDepth7.Name = "numericUpDownTransducerDepth7";
            // 
            // numericUpDownTransducerDepth6
            // 
            this.numericUpDownTransducerDepth6.DecimalPlaces = 2;
            this.numericUpDownTransducerDepth6.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            resources.ApplyResources(this.numericUpDownTransducerDepth6, "numericUpDownTransducerDepth6");
            this.numericUpDownTransducerDepth6.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numericUpDownTransducerDepth6.Name = "numericUpDownTransducerDepth6";
            // 
            // numericUpDownTransducerDepth5
            // 
            this.numericUpDownTransducerDepth5.DecimalPlaces = 2;
            this.numericUpDownTransducerDepth5.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            resources.ApplyResources(this.numericUpDownTransducerDepth5, "numericUpDownTransducerDepth5");
            this.numericUpDownTransducerDepth5.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numericUpDownTransducerDepth5.Name = "numericUpDownTransducerDepth5";
            // 
            // numericUpDownTransducerDepth4
            // 
            this.numericUpDownTransducerDepth4.DecimalPlaces = 2;
            this.numericUpDownTransducerDepth4.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            resources.ApplyResources(this.numericUpDownTransducerDepth4, "numericUpDownTransducerDepth4");
            this.numericUpDownTransducerDepth4.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numericUpDownTransducerDepth4.Name = "numericUpDownTransducerDepth4";
            // 
            // numericUpDownTransducerDepth3
            // 
            this.numericUpDownTransducerDepth3.DecimalPlaces = 2;
            this.numericUpDownTransducerDepth3.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            resources.ApplyResources(this.numericUpDownTransducerDepth3, "numericUpDownTransducerDepth3");
            this.numericUpDownTransducerDepth3.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numericUpDownTransducerDepth3.Name = "numericUpDownTransducerDepth3";
            // 
            // numericUpDownTransducerDepth2
            // 
            this.numericUpDownTransducerDepth2.DecimalPlaces = 2;
            this.numericUpDownTransducerDepth2.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            resources.ApplyResources(this.numericUpDownTransducerDepth2, "numericUpDownTransducerDepth2");
            this.numericUpDownTransducerDepth2.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numericUpDownTransducerDepth2.Name = "numericUpDownTransducerDepth2";
            // 
            // numericUpDownTransducerDepth1
            // 
            this.numericUpDownTransducerDepth1.DecimalPlaces = 2;
            this.numericUpDownTransducerDepth1.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            resources.ApplyResources(this.numericUpDownTransducerDepth1, "numericUpDownTransducerDepth1");
            this.numericUpDownTransducerDepth1.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numericUpDownTransducerDepth1.Name = "numericUpDownTransducerDepth1";
            // 
            // comboBoxPower8
            // 
            resources.ApplyResources(this.comboBoxPower8, "comboBoxPower8");
            this.comboBoxPower8.Name = "comboBoxPower8";
            // 
            // comboBoxPulseDuration8
            // 
            resources.ApplyResources(this.comboBoxPulseDuration8, "comboBoxPulseDuration8");
            this.comboBoxPulseDuration8.Name = "comboBoxPulseDuration8";
            // 
            // comboBoxMode8
            // 
            resources.ApplyResources(this.comboBoxMode8, "comboBoxMode8");
            this.comboBoxMode8.Name = "comboBoxMode8";
            // 
            // labelChannel8
            // 
            resources.ApplyResources(this.labelChannel8, "labelChannel8");
            this.labelChannel8.Name = "labelChannel8";
            // 
            // comboBoxPower7
            // 
            resources.ApplyResources(this.comboBoxPower7, "comboBoxPower7");
            this.comboBoxPower7.Name = "comboBoxPower7";
            // 
            // comboBoxPulseDuration7
            // 
            resources.ApplyResources(this.comboBoxPulseDuration7, "comboBoxPulseDuration7");
            this.comboBoxPulseDuration7.Name = "comboBoxPulseDuration7";
            // 
            // comboBoxMode7
            // 
            resources.ApplyResources(this.comboBoxMode7, "comboBoxMode7");
            this.comboBoxMode7.Name = "comboBoxMode7";
            // 
            // labelChannel7
            // 
            resources.ApplyResources(this.labelChannel7, "labelChannel7");
            this.labelChannel7.Name = "labelChannel7";
            // 
            // comboBoxPower6
            // 
            resources.ApplyResources(this.comboBoxPower6, "comboBoxPower6");
            this.comboBoxPower6.Name = "comboBoxPower6";
            // 
            // comboBoxPulseDuration6
            // 
            resources.ApplyResources(this.comboBoxPulseDuration6, "comboBoxPulseDuration6");
            this.comboBoxPulseDuration6.Name = "comboBoxPulseDuration6";
            // 
            // comboBoxMode6
            // 
            resources.ApplyResources(this.comboBoxMode6, "comboBoxMode6");
            this.comboBoxMode6.Name = "comboBoxMode6";
            // 
            // labelChannel6
            // 
            resources.ApplyResources(this.labelChannel6, "labelChannel6");
            this.labelChannel6.Name = "labelChannel6";
            // 
            // comboBoxPower5
            // 
            resources.ApplyResources(this.comboBoxPower5, "comboBoxPower5");
            this.comboBoxPower5.Name = "comboBoxPower5";
            // 
            // comboBoxPulseDuration5
            // 
            resources.ApplyResources(this.comboBoxPulseDuration5, "comboBoxPulseDuration5");
            this.comboBoxPulseDuration5.Name = "comboBoxPulseDuration5";
            // 
            // comboBoxMode5
            // 
            resources.ApplyResources(this.comboBoxMode5, "comboBoxMode5");
            this.comboBoxMode5.Name = "comboBoxMode5";
            // 
            // labelChannel5
            // 
            resources.ApplyResources(this.labelChannel5, "labelChannel5");
            this.labelChannel5.Name = "labelChannel5";
            // 
            // comboBoxPower4
            // 
            resources.ApplyResources(this.comboBoxPower4, "comboBoxPower4");
            this.comboBoxPower4.Name = "comboBoxPower4";
            // 
            // comboBoxPulseDuration4
            // 
            resources.ApplyResources(this.comboBoxPulseDuration4, "comboBoxPulseDuration4");
            this.comboBoxPulseDuration4.Name = "comboBoxPulseDuration4";
            // 
            // comboBoxMode4
            // 
            resources.ApplyResources(this.comboBoxMode4, "comboBoxMode4");
            this.comboBoxMode4.Name = "comboBoxMode4";
            // 
            // labelChannel4
            // 
            resources.ApplyResources(this.labelChannel4, "labelChannel4");
            this.labelChannel4.Name = "labelChannel4";
            // 
            // comboBoxPower3
            // 
            resources.ApplyResources(this.comboBoxPower3, "comboBoxPower3");
            this.comboBoxPower3.Name = "comboBoxPower3";
            // 
            // comboBoxPulseDuration3
            // 
            resources.ApplyResources(this.comboBoxPulseDuration3, "comboBoxPulseDuration3");
            this.comboBoxPulseDuration3.Name = "comboBoxPulseDuration3";
            // 
            // comboBoxMode3
            // 
            resources.ApplyResources(this.comboBoxMode3, "comboBoxMode3");
            this.comboBoxMode3.Name = "comboBoxMode3";
            // 
            // labelChannel3
            // 
            resources.ApplyResources(this.labelChannel3, "labelChannel3");
            this.labelChannel3.Name = "labelChannel3";
            // 
            // comboBoxPower2
            // 
            resources.ApplyResources(this.comboBoxPower2, "comboBoxPower2");
            this.comboBoxPower2.Name = "comboBoxPower2";
            // 
            // comboBoxPulseDuration2
            // 
            resources.ApplyResources(this.comboBoxPulseDuration2, "comboBoxPulseDuration2");
            this.comboBoxPulseDuration2.Name = "comboBoxPulseDuration2";
            // 
            // comboBoxMode2
            // 
            resources.ApplyResources(this.comboBoxMode2, "comboBoxMode2");
            this.comboBoxMode2.Name = "comboBoxMode2";
            // 
            // labelChannel2
            // 
            resources.ApplyResources(this.labelChannel2, "labelChannel2");
            this.labelChannel2.Name = "labelChannel2";
            // 
            // labelChannel1
            // 
            resources.ApplyResources(this.labelChannel1, "labelChannel1");
            this.labelChannel1.Name = "labelChannel1";
            // 
            // comboBoxPower1
            // 
            resources.ApplyResources(this.comboBoxPower1, "comboBoxPower1");
            this.comboBoxPower1.Name = "comboBoxPower1";
            // 
            // comboBoxPulseDuration1
            // 
            resources.ApplyResources(this.comboBoxPulseDuration1, "comboBoxPulseDuration1");
            this.comboBoxPulseDuration1.Name = "comboBoxPulseDuration1";
            // 
            // comboBoxMode1
            // 
            resources.ApplyResources(this.comboBoxMode1, "comboBoxMode1");
            this.comboBoxMode1.Name = "comboBoxMode1";
            // 
            // labelPower
            // 
            resources.ApplyResources(this.labelPower, "labelPower");
            this.labelPower.Name = "labelPower";
            // 
            // labelPulseDuration
            // 
            resources.ApplyResources(this.labelPulseDuration, "labelPulseDuration");
            this.labelPulseDuration.Name = "labelPulseDuration";
            // 
            // labelMode
            // 
            resources.ApplyResources(this.labelMode, "labelMode");
            this.labelMode.Name = "labelMode";
            // 
            // labelChannel
            // 
            resources.ApplyResources(this.labelChannel, "labelChannel");
            this.labelChannel.Name = "labelChannel";
            // 
            // labelTransducerDepth
            // 
            resources.ApplyResources(this.labelTransducerDepth, "labelTransducerDepth");
            this.labelTransducerDepth.Name = "labelTransducerDepth";
            // 
            // buttonHelp
            // 
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Tag = "ek6_para_normal_operation.html";
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // numericUpDownMultiplexerActiveChannel
            // 
            resources.ApplyResources(this.numericUpDownMultiplexerActiveChannel, "numericUpDownMultiplexerActiveChannel");
            this.numericUpDownMultiplexerActiveChannel.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDownMultiplexerActiveChannel.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownMultiplexerActiveChannel.Name = "numericUpDownMultiplexerActiveChannel";
            this.numericUpDownMultiplexerActiveChannel.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelMuxActiveChannel
            // 
            resources.ApplyResources(this.labelMuxActiveChannel, "labelMuxActiveChannel");
            this.labelMuxActiveChannel.Name = "labelMuxActiveChannel";
            // 
            // NormalOperationForm
            // 
            this.AcceptButton = this.OK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.Cancel;
            this.Controls.Add(this.labelMuxActiveChannel);
            this.Controls.Add(this.numericUpDownMultiplexerActiveChannel);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.labelTransducerDepth);
            this.Controls.Add(this.labelPower);
            this.Controls.Add(this.labelPulseDuration);
            this.Controls.Add(this.labelMode);
            this.Controls.Add(this.labelChannel);
            this.Controls.Add(this.panelTransceiver);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.buttonApply);
            this.Controls.Add(this.OK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NormalOperationForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.panelTransceiver.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransducerDepth8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransducerDepth7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransducerDepth6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransducerDepth5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransducerDepth4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransducerDepth3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransducerDepth2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransducerDepth1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMultiplexerActiveChannel)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region IFormControl implementations

        /// <summary>
        /// Window initialization method. Used to initialize form environment.
        /// </summary>
        public void Initialize(object p)
        {
            // p is expected to be an object array whose first element is handed to ServiceLocator.
            // A null or non-array p fails on the index, and the exception is swallowed below,
            // leaving the form without a server or rows.
            object[] objArray = p as object[];
            int cookie = 0;

            try
            {
                ServiceLocator serviceLocator = new ServiceLocator(objArray[0]);

                if (serviceLocator != null)
                {
                    // Logging is set up before anything else, so later failures in this form can
                    // be reported through MsgLog.
                    MsgLog.Initialize(serviceLocator.LocateService(typeof(IStatusMessageSink3)));
                    integrator = serviceLocator.LocateService(typeof(IComponentIntegrator)) as IComponentIntegrator;
                    parameterServer = serviceLocator.LocateService(typeof(IParameterServerDN)) as IParameterServerDN;
                    helpManager = serviceLocator.LocateService(typeof(IHelpMgr)) as IHelpMgr;

                    // This request starts the chain. Its reply in NotifyValueChanged requests
                    // Channels, and the Channels reply shows rows by looking up the row lists
                    // filled just below.
                    String appPrefix = serverApplicationPrefix + "/TransceiverMgr/";
                    parameterServer.GetParameter_r(appPrefix + "Transceivers", this, ref transceiversCookie, ref cookie);

                    // The five lists are built together, so the same index names the same row in
                    // each.
                    comboBoxModeList.Add(comboBoxMode1);
                    comboBoxPulseDurationList.Add(comboBoxPulseDuration1);
                    comboBoxPowerList.Add(comboBoxPower1);
                    labelChannelList.Add(labelChannel1);
                    numericUpDownTransducerDepthList.Add(numericUpDownTransducerDepth1);

                    comboBoxModeList.Add(comboBoxMode2);
                    comboBoxPulseDurationList.Add(comboBoxPulseDuration2);
                    comboBoxPowerList.Add(comboBoxPower2);
                    labelChannelList.Add(labelChannel2);
                    numericUpDownTransducerDepthList.Add(numericUpDownTransducerDepth2);

                    comboBoxModeList.Add(comboBoxMode3);
                    comboBoxPulseDurationList.Add(comboBoxPulseDuration3);
                    comboBoxPowerList.Add(comboBoxPower3);
                    labelChannelList.Add(labelChannel3);
                    numericUpDownTransducerDepthList.Add(numericUpDownTransducerDepth3);

                    comboBoxModeList.Add(comboBoxMode4);
                    comboBoxPulseDurationList.Add(comboBoxPulseDuration4);
                    comboBoxPowerList.Add(comboBoxPower4);
                    labelChannelList.Add(labelChannel4);
                    numericUpDownTransducerDepthList.Add(numericUpDownTransducerDepth4);

                    comboBoxModeList.Add(comboBoxMode5);
                    comboBoxPulseDurationList.Add(comboBoxPulseDuration5);
                    comboBoxPowerList.Add(comboBoxPower5);
                    labelChannelList.Add(labelChannel5);
                    numericUpDownTransducerDepthList.Add(numericUpDownTransducerDepth5);

                    comboBoxModeList.Add(comboBoxMode6);
                    comboBoxPulseDurationList.Add(comboBoxPulseDuration6);
                    comboBoxPowerList.Add(comboBoxPower6);
                    labelChannelList.Add(labelChannel6);
                    numericUpDownTransducerDepthList.Add(numericUpDownTransducerDepth6);

                    comboBoxModeList.Add(comboBoxMode7);
                    comboBoxPulseDurationList.Add(comboBoxPulseDuration7);
                    comboBoxPowerList.Add(comboBoxPower7);
                    labelChannelList.Add(labelChannel7);
                    numericUpDownTransducerDepthList.Add(numericUpDownTransducerDepth7);

                    comboBoxModeList.Add(comboBoxMode8);
                    comboBoxPulseDurationList.Add(comboBoxPulseDuration8);
                    comboBoxPowerList.Add(comboBoxPower8);
                    labelChannelList.Add(labelChannel8);
                    numericUpDownTransducerDepthList.Add(numericUpDownTransducerDepth8);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Blocks until the dialog closes. If ShowDialog throws, the caller gets
        /// USERACTION_CANCEL.
        /// </summary>
        public uint Activate(int lModeless)
        {
            try
            {
                // lModeless is not read, so the form always runs modally. OK_Click sets
                // DialogResult.OK before closing, and the Cancel button's DialogResult closes the
                // form with Cancel.
                if (DialogResult.OK == this.ShowDialog())
                {
                    return (uint)UserAction.USERACTION_OK;
                }
                else
                {
                    return (uint)UserAction.USERACTION_CANCEL;
                }
            }
            catch (Exception)
            {
            }
            return (uint)UserAction.USERACTION_CANCEL;
        }
        #endregion

        #region IParameterSubscriber2 implementations
        /// <summary>
        /// Attribute changes are only traced. Tables such as ChannelModeTable are read fresh from
        /// the IParameter passed with each value change.
        /// </summary>
        public void NotifyAttributeChanged(int lCookie, string bstrAttribName, [MarshalAs(UnmanagedType.Struct)] object vAttribValue, [MarshalAs(UnmanagedType.IUnknown)] object pIUnkParam)
        {
            Trace.WriteLine(this, "NotifyAttributeChanged");
        }

        /// <summary>
        /// Routes one reply by cookie: first the two list cookies, then each transceiver's
        /// multiplexing cookies, then each channel's six cookies. The transceiver and channel loops
        /// stop at the first match, and an unmatched cookie is logged. Any exception, such as a
        /// failed cast of vPar or of an attribute table, is logged and drops the rest of that
        /// reply.
        /// </summary>
        public void NotifyValueChanged(int lCookie, [MarshalAs(UnmanagedType.Struct)] object vPar, ulong dwlTime, [MarshalAs(UnmanagedType.IUnknown)] object pIUnkParam)
        {
            int index;
            bool isCookieFound = false;
            try
            {
                if (lCookie == transceiversCookie || lCookie == channelsCookie)
                {
                    if (lCookie == transceiversCookie)
                    {
                        isCookieFound = true;
                        // vPar is the array of transceiver ids. Each new Transceiver subscribes to
                        // its multiplexing values at once.
                        System.Array array = (System.Array)vPar;
                        for (index = 0; index < array.Length; index++)
                        {
                            string transceiver = array.GetValue(index) as string;
                            NormalOperationForm.Transceiver t = new NormalOperationForm.Transceiver(transceiver);
                            transceiverList.Add(t);
                            GetTransceiverParameters(t);
                        }

                        // Channels is requested only here, after the transceivers exist, because
                        // slave detection needs transceiverList when the channel reply arrives.
                        int cookie = 0;
                        String appPrefix = serverApplicationPrefix + "/TransceiverMgr/";
                        parameterServer.GetParameter_r(appPrefix + "Channels", this, ref channelsCookie, ref cookie);
                    }
                    else if (lCookie == channelsCookie)
                    {
                        isCookieFound = true;
                        System.Array array = (System.Array)vPar;

                        // First the list
                        for (index = 0; index < array.Length; index++)
                        {
                            // Row index equals array index. A channel past the eighth is still
                            // added and subscribed, but it gets no visible row.
                            string channel = array.GetValue(index) as string;
                            NormalOperationForm.Channel c = new NormalOperationForm.Channel(channel);
                            channelList.Add(c);

                            if (index < labelChannelList.Count)
                            {
                                Label label = labelChannelList[index];
                                label.Text = channel;
                                label.Visible = true;
                            }
                            if (index < comboBoxModeList.Count)
                            {
                                ComboBox comboBox = comboBoxModeList[index];
                                comboBox.Visible = true;
                            }
                            if (index < comboBoxPulseDurationList.Count)
                            {
                                ComboBox comboBox = comboBoxPulseDurationList[index];
                                comboBox.Visible = true;
                            }
                            if (index < comboBoxPowerList.Count)
                            {
                                ComboBox comboBox = comboBoxPowerList[index];
                                comboBox.Visible = true;
                            }
                            if (index < numericUpDownTransducerDepthList.Count)
                            {
                                NumericUpDown numericUpDown = numericUpDownTransducerDepthList[index];
                                numericUpDown.Visible = true;
                            }

                            GetChannelParameters(c);
                        }

                        // Slave flags must be set before the disable pass, which reads them; both
                        // run once per Channels reply.
                        UpdateSlaveInfoInChannelList();
                        ChannelSlaveParametersDisable();
                    }
                }
                else
                {
                    // Then multiplexing info for transceivers
                    for (index = 0; index < transceiverList.Count; index++)
                    {
                        NormalOperationForm.Transceiver t = transceiverList[index];
                        if (lCookie == t.multiplexingCookie)
                        {
                            isCookieFound = true;
                            // Only a true value shows the active-channel controls; a later false
                            // does not hide them again.
                            t.multiplexing = Convert.ToBoolean(vPar);
                            if (t.multiplexing == true)
                            {
                                this.labelMuxActiveChannel.Visible = true;
                                this.numericUpDownMultiplexerActiveChannel.Visible = true;
                            }
                            break;
                        }
                        else if (lCookie == t.multiplexingActiveChannelCookie)
                        {
                            isCookieFound = true;
                            // The transceiver field is stored first. Assigning the up-down throws
                            // when the value is outside its range of 1 to 4; the exception is
                            // logged and the control keeps its old value.
                            t.multiplexingActiveChannel = Convert.ToInt32(vPar);
                            
                            numericUpDownMultiplexerActiveChannel.Value = Convert.ToInt32(vPar);
                            break;
                        }
                    }
                    // Finally channel parameters
                    for (index = 0; index < channelList.Count; index++)
                    {
                        NormalOperationForm.Channel c = channelList[index];
                        // pIUnkParam carries the parameter object whose attribute tables fill the
                        // combo boxes.
                        IParameter par = (IParameter)pIUnkParam;

                        if (lCookie == c.modeCookie)
                        {
                            isCookieFound = true;
                            // For a channel past the eighth row, the value is stored without
                            // touching any control.
                            c.mode = Convert.ToInt32(vPar);

                            if(index >= comboBoxModeList.Count)
                                break;

                            ComboBox comboBox = comboBoxModeList[index];

                            // Populate list with modes
                            {
                                object parameterAttributeValue = null;
                                par.GetAttribute("ChannelModeTable", ref parameterAttributeValue);
                                System.Array attribArray = (System.Array)parameterAttributeValue;
                                // The handler is detached while the list is refilled and selected,
                                // so those changes don't start slave overrides midway; once it is
                                // reattached, the override runs once. Removing before adding also
                                // keeps exactly one subscription.
                                comboBox.SelectedIndexChanged -= new System.EventHandler(this.comboBoxMode_SelectedIndexChanged);
                                comboBox.Items.Clear();
                                for (index = 0; index < attribArray.Length; index++)
                                {
                                    comboBox.Items.Add(attribArray.GetValue(index));
                                }
                                // The mode value is an index into ChannelModeTable. For example,
                                // mode 2 with a three-entry table selects the third item, while a
                                // mode of 3 or more leaves nothing selected.
                                if (c.mode < attribArray.Length)
                                {
                                    comboBox.SelectedIndex = c.mode;
                                }
                            }
                            comboBox.SelectedIndexChanged += new System.EventHandler(this.comboBoxMode_SelectedIndexChanged);
                            ChannelSlaveModeOverride();
                            break;
                        }
                        else if (lCookie == c.pulseDurationCookie)
                        {
                            isCookieFound = true;
                            c.pulseDuration = Convert.ToDouble(vPar);

                            if(index >= comboBoxPulseDurationList.Count)
                                break;

                            ComboBox comboBox = comboBoxPulseDurationList[index];

                            // Populate list with pulse lengths
                            {
                                object parameterAttributeValue = null;
                                par.GetAttribute("PulseLengthTable", ref parameterAttributeValue);
                                System.Array attribArray = (System.Array)parameterAttributeValue;
                                // Pulse length, sample interval and bandwidth arrive as three
                                // separate parameters but share one combo. Each reply refreshes
                                // its own table, and the combo is rebuilt only when all three
                                // tables have the same length, so whichever reply completes the
                                // set builds the rows.
                                c.pulseDurationList.Clear();
                                for (index = 0; index < attribArray.Length; index++)
                                {
                                    c.pulseDurationList.Add((double)attribArray.GetValue(index));
                                }
                                // While a table is still empty or of another length, this break
                                // leaves the channel loop with the combo untouched.
                                if (c.pulseDurationList.Count != attribArray.Length 
                                    || c.sampleIntervalList.Count != attribArray.Length
                                    || c.bandWidthList.Count != attribArray.Length)
                                {
                                    break;
                                }
                                comboBox.Items.Clear();
                                for (index = 0; index < attribArray.Length; index++)
                                {
                                    // Example: 0.000256 s, 0.000064 s and 2425.4 Hz give "256us  |
                                    // 64us  |  2425Hz"; Convert.ToInt32 rounds to the nearest
                                    // whole number.
                                    int pulseDuration_us = Convert.ToInt32(c.pulseDurationList[index] * 1000000);
                                    int sampleInterval_us = Convert.ToInt32(c.sampleIntervalList[index] * 1000000);
                                    int bandWidthHz = Convert.ToInt32(c.bandWidthList[index]);
                                    string item = pulseDuration_us + "us  |  " + sampleInterval_us + "us  |  " + bandWidthHz + "Hz";
                                    comboBox.Items.Add(item);

                                    // Selects the row whose pulse length equals the current one in
                                    // whole microseconds; if several rows match, the last one
                                    // wins.
                                    if (Convert.ToInt32((double)attribArray.GetValue(index) * 1000000)
                                        == Convert.ToInt32(c.pulseDuration * 1000000))
                                    {
                                        comboBox.SelectedIndex = index;
                                    }
                                }
                            }
                            break;
                        }
                        else if (lCookie == c.sampleIntervalCookie)
                        {
                            isCookieFound = true;
                            c.sampleInterval = Convert.ToDouble(vPar);

                            // Sample interval and bandwidth replies also fill the pulse combo,
                            // since the three values share one list of rows.
                            if(index >= comboBoxPulseDurationList.Count)
                                break;

                            ComboBox comboBox = comboBoxPulseDurationList[index];

                            // Populate list with sample intervals
                            {
                                object parameterAttributeValue = null;
                                par.GetAttribute("SampleIntervalTable", ref parameterAttributeValue);
                                System.Array attribArray = (System.Array)parameterAttributeValue;
                                c.sampleIntervalList.Clear();
                                for (index = 0; index < attribArray.Length; index++)
                                {
                                    c.sampleIntervalList.Add((double)attribArray.GetValue(index));
                                }
                                if (c.pulseDurationList.Count != attribArray.Length
                                    || c.sampleIntervalList.Count != attribArray.Length
                                    || c.bandWidthList.Count != attribArray.Length)
                                {
                                    break;
                                }
                                comboBox.Items.Clear();
                                for (index = 0; index < attribArray.Length; index++)
                                {
                                    int pulseDuration_us = Convert.ToInt32(c.pulseDurationList[index] * 1000000);
                                    int sampleInterval_us = Convert.ToInt32(c.sampleIntervalList[index] * 1000000);
                                    int bandWidthHz = Convert.ToInt32(c.bandWidthList[index]);
                                    string item = pulseDuration_us + "us  |  " + sampleInterval_us + "us  |  " + bandWidthHz + "Hz";
                                    comboBox.Items.Add(item);

                                    // This reply selects by sample interval instead, so the chosen
                                    // row is the last one whose sample interval equals the current
                                    // one in whole microseconds.
                                    if (Convert.ToInt32((double)attribArray.GetValue(index) * 1000000)
                                        == Convert.ToInt32(c.sampleInterval * 1000000))
                                    {
                                        comboBox.SelectedIndex = index;
                                    }
                                }
                            }

                            break;
                        }
                        else if (lCookie == c.bandWidthCookie)
                        {
                            isCookieFound = true;
                            c.bandWidth = Convert.ToDouble(vPar);

                            if(index >= comboBoxPulseDurationList.Count)
                                break;

                            ComboBox comboBox = comboBoxPulseDurationList[index];

                            // Populate list with band widths
                            {
                                object parameterAttributeValue = null;
                                par.GetAttribute("BandWidthTable", ref parameterAttributeValue);
                                System.Array attribArray = (System.Array)parameterAttributeValue;
                                c.bandWidthList.Clear();
                                for (index = 0; index < attribArray.Length; index++)
                                {
                                    c.bandWidthList.Add((double)attribArray.GetValue(index));
                                }
                                if (c.pulseDurationList.Count != attribArray.Length
                                    || c.sampleIntervalList.Count != attribArray.Length
                                    || c.bandWidthList.Count != attribArray.Length)
                                {
                                    break;
                                }
                                comboBox.Items.Clear();
                                for (index = 0; index < attribArray.Length; index++)
                                {
                                    int pulseDuration_us = Convert.ToInt32(c.pulseDurationList[index] * 1000000);
                                    int sampleInterval_us = Convert.ToInt32(c.sampleIntervalList[index] * 1000000);
                                    int bandWidthHz = Convert.ToInt32(c.bandWidthList[index]);
                                    string item = pulseDuration_us + "us  |  " + sampleInterval_us + "us  |  " + bandWidthHz + "Hz";
                                    comboBox.Items.Add(item);

                                    // Bandwidth is matched by exact double equality, without the
                                    // microsecond rounding used for the other two.
                                    if ((double)attribArray.GetValue(index) == c.bandWidth)
                                    {
                                        comboBox.SelectedIndex = index;
                                    }
                                }
                            }
                            break;
                        }
                        else if (lCookie == c.powerCookie)
                        {
                            isCookieFound = true;
                            c.power = Convert.ToDouble(vPar);

                            if(index >= comboBoxPowerList.Count)
                                break;

                            ComboBox comboBox = comboBoxPowerList[index];

                            // Populate list with powers
                            {
                                object parameterAttributeValue = null;
                                par.GetAttribute("TransmitPowerTable", ref parameterAttributeValue);
                                System.Array attribArray = (System.Array)parameterAttributeValue;
                                c.powerList.Clear();
                                // As with the mode box, the handler is detached during refill and
                                // selection and reattached afterwards; the slave power override
                                // then runs once.
                                comboBox.SelectedIndexChanged -= new System.EventHandler(this.comboBoxPower_SelectedIndexChanged);
                                comboBox.Items.Clear();
                                for (index = 0; index < attribArray.Length; index++)
                                {
                                    c.powerList.Add((double)attribArray.GetValue(index));
                                    // Item text is the table value's ToString plus " W", formatted
                                    // with the thread's current culture. The selected item is the
                                    // one exactly equal to the current power, and powerList keeps
                                    // the numbers for SetParameters.
                                    comboBox.Items.Add(attribArray.GetValue(index).ToString() + " W");
                                    if ((double)attribArray.GetValue(index) == c.power)
                                    {
                                        comboBox.SelectedIndex = index;
                                    }
                                }
                            }
                            comboBox.SelectedIndexChanged += new System.EventHandler(this.comboBoxPower_SelectedIndexChanged);
                            ChannelSlavePowerOverride();
                            break;
                        }
                        else if (lCookie == c.transducerDepthCookie)
                        {
                            isCookieFound = true;
                            c.transducerDepth = Convert.ToDouble(vPar);

                            if(index >= numericUpDownTransducerDepthList.Count)
                                break;

                            NumericUpDown numericUpDown = numericUpDownTransducerDepthList[index];

                            // The depth goes in as text formatted by double.ToString rather than
                            // through Value.
                            numericUpDown.Text = c.transducerDepth.ToString();

                            break;
                        }
                    }
                }

                // isCookieFound is set on any cookie match, even when no control is updated, so
                // only unrecognised cookies reach this log.
                if (isCookieFound == false)
                {
                    MsgLog.LogDebugMessage("Cookie "+lCookie.ToString() + " not found!");
                }
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage(e.ToString());
                return;
            }
        }

        #endregion

        #region IDataSourceObserver  Implementations

        /// <summary>
        /// Only the stored prefix changes; subscriptions already made keep the names they were made
        /// with.
        /// </summary>
        public void NotifyActiveSourceChanged(string bstrServerApplication)
        {
            serverApplicationPrefix = bstrServerApplication;
        }
        #endregion

        #region GUI update
        /// <summary>
        /// Links each channel to a transceiver, then marks slaves and assigns masters. A channel
        /// and a transceiver are linked when their ids, split on single spaces, share a token of at
        /// least eight characters. For example, "TRX 00AB12CD34" and "TRX 00AB12CD34 1" share
        /// "00AB12CD34" (ten characters), while the shared "TRX" is too short. The break leaves
        /// only the innermost loop, so when several transceivers match, the last one in
        /// transceiverList is kept.
        /// </summary>
        private void UpdateSlaveInfoInChannelList()
        {
            foreach (NormalOperationForm.Channel c in channelList)
            {
                foreach (NormalOperationForm.Transceiver t in transceiverList)
                {
                    string[] idTransceiverSplit = t.id.Split(' ');
                    string[] idChannelSplit = c.id.Split(' ');

                    foreach (string s1 in idTransceiverSplit)
                    {
                        foreach (string s2 in idChannelSplit)
                        {
                            if (s1 == s2 && s1.Length >= 8)
                            {
                                c.transceiverId = t.id;
                                break;
                            }
                        }
                    }
                }
            }

            {
                // Starting from "None" keeps the first channel from matching a previous one. Two
                // adjacent channels with no linked transceiver both hold null and do compare
                // equal, but no transceiver id can be null here, because the first loop splits
                // every one; so neither becomes a slave.
                string transceiverIdPrevious = "None";
                foreach (NormalOperationForm.Channel c in channelList)
                {
                    if (transceiverIdPrevious == c.transceiverId)
                    {
                        foreach (NormalOperationForm.Transceiver t in transceiverList)
                        {
                            if (t.id == transceiverIdPrevious && t.multiplexing == true)
                            {
                                c.slave = true;
                            }
                        }
                    }
                    transceiverIdPrevious = c.transceiverId;
                }

                // Example: channels A, B, C, D where B and C are slaves get master values 0, 0, 0
                // and 3. A slave's master is the last non-slave index before it, or 0 if there is
                // none, so it never exceeds the slave's own index.
                int master = 0;
                for (int index = 0; index < channelList.Count; index++)
                {
                    NormalOperationForm.Channel c = channelList[index];
                    c.master = index;
                    if (c.slave == true)
                    {
                        c.master = master;
                    }
                    else
                    {
                        master = index;
                    }
                }
            }
        }
        /// <summary>
        /// Slaves follow their master's mode and power, so those two controls are locked. Pulse
        /// duration and transducer depth stay editable per channel. Channels past the eighth have
        /// no row and are skipped, as in the eight-row guard elsewhere.
        /// </summary>
        private void ChannelSlaveParametersDisable()
        {
            for (int index = 0; index < channelList.Count && index < comboBoxModeList.Count; index++)
            {
                NormalOperationForm.Channel c = channelList[index];
                if (c.slave == true)
                {
                    ComboBox cbMode = comboBoxModeList[index];
                    ComboBox cbPower = comboBoxPowerList[index];
                    cbMode.Enabled = false;
                    cbPower.Enabled = false;
                }
            }
        }
        /// <summary>
        /// Copies each master's selected mode index to its slaves, in row order. It runs after
        /// every mode reply and on every mode selection change, so slaves catch up once their
        /// master's list is filled. A slave or master with no selection stops the whole pass rather
        /// than skipping one channel. A master index past the end of the slave's list ends the
        /// method.
        /// </summary>
        private void ChannelSlaveModeOverride()
        {
            for (int index = 0; index < channelList.Count && index < comboBoxModeList.Count; index++)
            {
                NormalOperationForm.Channel cSlave = channelList[index];
                if (cSlave.slave == true)
                {
                    ComboBox cbModeSlave = comboBoxModeList[index];
                    ComboBox cbModeMaster = comboBoxModeList[cSlave.master];
                    if (cbModeSlave.SelectedIndex < 0 || cbModeMaster.SelectedIndex < 0)
                    { 
                        break; 
                    }
                    if (cbModeMaster.SelectedIndex >= cbModeSlave.Items.Count)
                    {
                        return;
                    }       
                    cbModeSlave.SelectedIndex = cbModeMaster.SelectedIndex;
                }
            }
        }
        /// <summary>
        /// The same pass for power: each slave's power box takes its master's selected index, under
        /// the same stopping rules as the mode pass.
        /// </summary>
        private void ChannelSlavePowerOverride()
        {
            for (int index = 0; index < channelList.Count && index < comboBoxPowerList.Count; index++)
            {
                NormalOperationForm.Channel cSlave = channelList[index];
                if (cSlave.slave == true)
                {
                    ComboBox cbPowerSlave = comboBoxPowerList[index];
                    ComboBox cbPowerMaster = comboBoxPowerList[cSlave.master];
                    if (cbPowerSlave.SelectedIndex < 0 || cbPowerMaster.SelectedIndex < 0)
                    { 
                        break; 
                    }
                    if (cbPowerMaster.SelectedIndex >= cbPowerSlave.Items.Count)
                    {
                        return;
                    }     
                    cbPowerSlave.SelectedIndex = cbPowerMaster.SelectedIndex;
                }
            }
        }
        #endregion

        #region Remote Command
        /// <summary>
        /// Writes the form's values for each channel that has a row, then the active multiplexer
        /// channel for every transceiver. All writes carry one timestamp, DateTime.Now as a Windows
        /// file time. Cookie fields are passed by reference, so the server may replace them, and
        /// later replies are matched against whatever value is left. An exception stops the
        /// remaining writes and is logged; earlier writes have already been sent.
        /// </summary>
        private void SetParameters(object sender, EventArgs e)
        {
            try
            {
                if (parameterServer != null)
                {
                    int cookie = 0;

                    DateTime now = DateTime.Now;
                    UInt64 time = Convert.ToUInt64(now.ToFileTime());

                    string appPrefix = serverApplicationPrefix + "/TransceiverMgr/";
                    // Every write below is guarded by the row count, so a channel past the eighth
                    // row sends nothing.
                    for (int index = 0; index < channelList.Count; index++)
                    {
                        NormalOperationForm.Channel c = channelList[index];
                        if (index < comboBoxModeList.Count && comboBoxModeList[index].SelectedIndex >= 0)
                        {
                            // The mode is written as the combo index. This mirrors the read side,
                            // where the mode value is an index into ChannelModeTable. A box with
                            // no selection (-1) writes nothing, here and for pulse and power.
                            c.mode = comboBoxModeList[index].SelectedIndex;
                            parameterServer.SetParameterByTime_r(appPrefix + c.id+"/ChannelMode",
                                c.mode, time, new UnknownWrapper(this), ref c.modeCookie, ref cookie);
                        }
                        if (index < comboBoxPulseDurationList.Count && comboBoxPulseDurationList[index].SelectedIndex >= 0)
                        {
                            ComboBox comboBox = comboBoxPulseDurationList[index];

                            // The selected row picks the pulse length. Bandwidth and sample
                            // interval are taken from the same row and kept locally; only pulse
                            // length is sent.
                            c.pulseDuration = c.pulseDurationList[comboBox.SelectedIndex];
                            parameterServer.SetParameterByTime_r(appPrefix + c.id+"/PulseLength",
                                c.pulseDuration, time, new UnknownWrapper(this), ref c.pulseDurationCookie, ref cookie);

                            c.bandWidth = c.bandWidthList[comboBox.SelectedIndex];

                            c.sampleInterval = c.sampleIntervalList[comboBox.SelectedIndex];
                        }
                        if (index < comboBoxPowerList.Count && comboBoxPowerList[index].SelectedIndex >= 0)
                        {
                            ComboBox comboBox = comboBoxPowerList[index];

                            c.power = c.powerList[comboBox.SelectedIndex];

                            parameterServer.SetParameterByTime_r(appPrefix + c.id+"/TransmitPower",
                                c.power, time, new UnknownWrapper(this), ref c.powerCookie, ref cookie);
                        }
                        // Depth is written for every channel with a row, whether or not it
                        // changed. The up-down limits it to 0 to 1000 with two decimals.
                        if (index < numericUpDownTransducerDepthList.Count)
                        {
                            NumericUpDown numericUpDown = numericUpDownTransducerDepthList[index];

                            c.transducerDepth = (double)numericUpDown.Value;

                            parameterServer.SetParameterByTime_r(appPrefix + c.id+"/TransducerDepth",
                                c.transducerDepth, time, new UnknownWrapper(this), ref c.transducerDepthCookie, ref cookie);
                        }
                    }

                    // Multiplexing parameters
                    foreach (NormalOperationForm.Transceiver t in transceiverList)
                    {
                        // One control feeds all transceivers, so each one, multiplexing or not, is
                        // sent the same active channel, from 1 to 4.
                        t.multiplexingActiveChannel = (int)numericUpDownMultiplexerActiveChannel.Value;
                        parameterServer.SetParameterByTime_r(appPrefix + t.id + "/MultiplexerActiveChannel",
                            t.multiplexingActiveChannel, time, new UnknownWrapper(this), ref t.multiplexingActiveChannelCookie, ref cookie);
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLog.LogDebugMessage(ex.ToString());
                return;
            }
        }
        #endregion

        #region Equipment data info
        /// <summary>
        /// Subscribes to the channel's six parameters under
        /// "&lt;prefix&gt;/TransceiverMgr/&lt;channel id&gt;/" and stores each cookie in the
        /// channel so replies can be routed. The shared local cookie is discarded. A failure is
        /// logged and leaves the remaining requests unmade.
        /// </summary>
        private void GetChannelParameters(NormalOperationForm.Channel channel)
        {
            int cookie = 0;
            try
            {
                string appPrefix;
                appPrefix = serverApplicationPrefix + "/TransceiverMgr/";
                appPrefix = appPrefix + channel.id + "/";
                parameterServer.GetParameter_r(appPrefix + "ChannelMode", this, ref channel.modeCookie, ref cookie);
                parameterServer.GetParameter_r(appPrefix + "TransmitPower", this, ref channel.powerCookie, ref cookie);
                parameterServer.GetParameter_r(appPrefix + "SampleInterval", this, ref channel.sampleIntervalCookie, ref cookie);
                parameterServer.GetParameter_r(appPrefix + "BandWidth", this, ref channel.bandWidthCookie, ref cookie);
                parameterServer.GetParameter_r(appPrefix + "PulseLength", this, ref channel.pulseDurationCookie, ref cookie);
                parameterServer.GetParameter_r(appPrefix + "TransducerDepth", this, ref channel.transducerDepthCookie, ref cookie);
            }
            catch (Exception ex)
            {
                MsgLog.LogDebugMessage(ex.ToString());
                return;
            }
         }
        /// <summary>
        /// Subscribes to the transceiver's two multiplexing parameters. Their replies set the flag
        /// read by slave detection and the value of the active-channel control.
        /// </summary>
        private void GetTransceiverParameters(NormalOperationForm.Transceiver transceiver)
        {
            int cookie = 0;
            try
            {
                string appPrefix;
                appPrefix = serverApplicationPrefix + "/TransceiverMgr/";
                parameterServer.GetParameter_r(appPrefix + transceiver.id+"/Multiplexing", this, ref transceiver.multiplexingCookie, ref cookie);
                parameterServer.GetParameter_r(appPrefix + transceiver.id + "/MultiplexerActiveChannel", this, ref transceiver.multiplexingActiveChannelCookie, ref cookie);
            }
            catch (Exception ex)
            {
                MsgLog.LogDebugMessage(ex.ToString());
                return;
            }
        }
        #endregion

        #region GUI Events
        /// <summary>
        /// Apply writes the values and keeps the dialog open.
        /// </summary>
        private void buttonApply_Click(object sender, EventArgs e)
        {
            this.SetParameters(sender, e);
        }

        /// <summary>
        /// SetParameters logs errors rather than throwing them, so OK closes the dialog with an OK
        /// result even when a write failed.
        /// </summary>
        private void OK_Click(object sender, EventArgs e)
        {
            this.SetParameters(sender, e);
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Nothing happens here; the button's DialogResult of Cancel closes the dialog without
        /// writing anything.
        /// </summary>
        private void Cancel_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The help topic is the string in the button's Tag, set in InitializeComponent. With no
        /// help manager, the click does nothing.
        /// </summary>
        private void buttonHelp_Click(object sender, EventArgs e)
        {
            if (helpManager != null)
            {
                helpManager.ShowHelp(this, ((Button)sender).Tag.ToString());
            }
        }

        /// <summary>
        /// Any mode box change reruns the slave mode pass over all rows, so a change on a master
        /// row is copied to its slaves.
        /// </summary>
        private void comboBoxMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            ChannelSlaveModeOverride();
        }

        /// <summary>
        /// Any power box change reruns the slave power pass, so a master's new power is copied to
        /// its slaves.
        /// </summary>
        private void comboBoxPower_SelectedIndexChanged(object sender, EventArgs e)
        {
            ChannelSlavePowerOverride();
        }
        #endregion
    }
}
