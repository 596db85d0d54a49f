/*
 * Tests the ping-control dialog through a Harness whose parameters Open builds from the trigger
 * setting, the operation mode and the synchroniser's SyncMode bits. The assertions use these bits:
 * 0x01, 0x02 and 0x10 pick interval, maximum or single-step pinging; 0x04 and 0x08 go with
 * outgoing and incoming triggering; 0x20 marks stopped pinging. Adding 1 to the operation mode
 * marks it running. Each test opens its own dialog, clicks or edits controls, then reads back the
 * written parameters.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lornevia.OperationControl.SounderOperationForms;
using Lornevia.Stubs;
using Xunit;

public class PingControlTests
{
    const string Sync = "Local/AcousticDeviceSynchroniser/";
    const string Trig = "Local/TransceiverMgr/ExternalTrig";
    const string Operation = "Local/OperationControl/OperationMode";

    /// <summary>
    /// The port list is one comma-separated string, the interval 1500 ms and the thread period 250
    /// ms. show and storage pass through to the Harness, for the Activate and window-position
    /// tests.
    /// </summary>
    static Harness<PingControl> Open(int externalTrig, int operationMode, int syncMode, bool show = true, StateStorage storage = null)
    {
        return new Harness<PingControl>(
            "int " + Trig + " = " + externalTrig + "\n"
            + "string Local/SensorIOControl/HWPortManager/AvailableSerialPorts = COM1,COM2\n"
            + "int " + Operation + " = " + operationMode + "\n"
            + "int " + Sync + "SyncMode = " + syncMode + "\n"
            + "int " + Sync + "Interval = 1500\n"
            + "int " + Sync + "ExecuteNextPing = 0\n"
            + "string " + Sync + "SyncPort = COM2\n"
            + "int " + Sync + "ThreadPeriod = 250\n", show: show, storage: storage);
    }

    [Fact]
    public void OpenShowsModeIntervalRunStateAndTriggering()
    {
        // 0x01 selects interval mode, and 1500 ms shows as 1.5 s. Operation mode 16 lacks the
        // running 1, so the toggle reads Start and single step is disabled.
        var h = Open(0, 16, 0x01);
        Assert.True(h.Get<RadioButton>("radioButtonInterval").Checked);
        Assert.Equal(1.5m, h.Get<NumericUpDown>("numericUpDownInterval").Value);
        Button toggle = h.Get<Button>("buttonToggleRunMode");
        Assert.Equal("Start", toggle.Text);
        Assert.True(toggle.Enabled);
        Assert.False(h.Get<Button>("buttonSingleStep").Enabled);
        // The incoming list puts the auxiliary-port entry before the serial ports; the outgoing
        // list has only the serial ports.
        Assert.Equal(new[] { "GPT Auxilliary Port", "COM1", "COM2" }, h.Get<ComboBox>("comboBoxInTriggeringPort").Items.Cast<string>());
        Assert.Equal(new[] { "COM1", "COM2" }, h.Get<ComboBox>("comboBoxOutTriggeringPort").Items.Cast<string>());
        Assert.False(h.Get<CheckBox>("checkBoxInTriggering").Checked);
        Assert.True(h.Get<CheckBox>("checkBoxOutTriggering").Enabled);
    }

    [Fact]
    public void ModeButtonsWriteTheirBitAndKeepOnlyTheTriggerBits()
    {
        // Starts from 0x2D: interval 0x01, both trigger bits 0x0C and stopped 0x20. Maximum writes
        // 0x02 | 0x0C = 0x0E, dropping 0x01 and 0x20. Single step writes 0x10 | 0x0C = 0x1C, and
        // interval writes 0x01 | 0x0C = 0x0D.
        var h = Open(0, 16, 0x01 | 0x04 | 0x08 | 0x20);
        h.Click("radioButtonMaximum");
        Assert.Equal(0x0E, h.Value(Sync + "SyncMode"));
        Assert.False(h.Get<NumericUpDown>("numericUpDownInterval").Enabled);
        h.Click("radioButtonSingleStep");
        Assert.Equal(0x1C, h.Value(Sync + "SyncMode"));
        h.Click("radioButtonInterval");
        Assert.Equal(0x0D, h.Value(Sync + "SyncMode"));
        Assert.True(h.Get<NumericUpDown>("numericUpDownInterval").Enabled);
    }

    [Fact]
    public void IntervalEditWritesMillisecondsAndThreadPeriodSetsTheStep()
    {
        var h = Open(0, 16, 0x01);
        NumericUpDown interval = h.Get<NumericUpDown>("numericUpDownInterval");
        // A thread period of 250 ms makes the step 0.25 s. An edit to 2.25 s is written as 2250
        // ms.
        Assert.Equal(0.25m, interval.Increment);
        interval.Value = 2.25m;
        Assert.Equal(2250, h.Value(Sync + "Interval"));
    }

    [Fact]
    public void StartAndStopFlipTheActiveBitAndTheStoppedBit()
    {
        // Start adds 1 to the operation mode (16 to 17) and turns 0x21 into 0x01. Stop takes the 1
        // off again and sets 0x20 back.
        var h = Open(0, 16, 0x01 | 0x20);
        h.Click("buttonToggleRunMode");
        Assert.Equal(17, h.Value(Operation));
        Assert.Equal(0x01, h.Value(Sync + "SyncMode"));
        Assert.Equal("Stop", h.Get<Button>("buttonToggleRunMode").Text);
        h.Click("buttonToggleRunMode");
        Assert.Equal(16, h.Value(Operation));
        Assert.Equal(0x21, h.Value(Sync + "SyncMode"));
        Assert.Equal("Start", h.Get<Button>("buttonToggleRunMode").Text);
    }

    [Fact]
    public void SingleStepRaisesTheActiveBitAndAsksForAPing()
    {
        // SyncMode 0x10 is single-step mode, which disables the run toggle. A single step sets the
        // running 1 and asks for one ping through ExecuteNextPing.
        var h = Open(0, 16, 0x10);
        Assert.True(h.Get<RadioButton>("radioButtonSingleStep").Checked);
        Assert.False(h.Get<Button>("buttonToggleRunMode").Enabled);
        h.Click("buttonSingleStep");
        Assert.Equal(17, h.Value(Operation));
        Assert.Equal(1, h.Value(Sync + "ExecuteNextPing"));
    }

    [Fact]
    public void TriggerBoxesAndPortsWriteExternalTrigSyncModeAndPort()
    {
        var h = Open(0, 16, 0x01);
        // Checking incoming triggering writes ExternalTrig 1 and leaves SyncMode as it is. Index 1
        // is COM1, since index 0 is the auxiliary port, and picking it writes ExternalTrig 2, the
        // port and 0x08.
        h.Click("checkBoxInTriggering");
        Assert.Equal(1, h.Value(Trig));
        Assert.Equal(0x01, h.Value(Sync + "SyncMode"));
        h.Pick("comboBoxInTriggeringPort", 1);
        Assert.Equal(2, h.Value(Trig));
        Assert.Equal("COM1", h.Value(Sync + "SyncPort"));
        Assert.Equal("COM1", h.Get<ComboBox>("comboBoxInTriggeringPort").SelectedItem);
        Assert.Equal(0x09, h.Value(Sync + "SyncMode"));
        // Unchecking writes 0 and drops 0x08. Outgoing triggering adds 0x04, and its list starts
        // at COM1, so index 1 is COM2.
        h.Click("checkBoxInTriggering");
        Assert.Equal(0, h.Value(Trig));
        Assert.Equal(0x01, h.Value(Sync + "SyncMode"));
        h.Click("checkBoxOutTriggering");
        Assert.Equal(0x05, h.Value(Sync + "SyncMode"));
        h.Pick("comboBoxOutTriggeringPort", 1);
        Assert.Equal("COM2", h.Value(Sync + "SyncPort"));
    }

    [Fact]
    public void TriggerControlsFollowExternalTrigAndSlaveModeLocksThem()
    {
        // ExternalTrig 0 disables both port lists. 1 with 0x04 checks both boxes, with only the
        // outgoing list enabled. 2 with 0x08 selects SyncPort COM2 in the incoming list and
        // disables the outgoing box. Operation mode 32 disables the whole triggering group.
        var none = Open(0, 16, 0x01);
        Assert.False(none.Get<ComboBox>("comboBoxInTriggeringPort").Enabled);
        Assert.False(none.Get<ComboBox>("comboBoxOutTriggeringPort").Enabled);

        var turbo = Open(1, 16, 0x01 | 0x04);
        Assert.True(turbo.Get<CheckBox>("checkBoxInTriggering").Checked);
        Assert.False(turbo.Get<ComboBox>("comboBoxInTriggeringPort").Enabled);
        Assert.True(turbo.Get<CheckBox>("checkBoxOutTriggering").Checked);
        Assert.True(turbo.Get<ComboBox>("comboBoxOutTriggeringPort").Enabled);

        var active = Open(2, 16, 0x01 | 0x08);
        Assert.True(active.Get<CheckBox>("checkBoxInTriggering").Checked);
        Assert.Equal("COM2", active.Get<ComboBox>("comboBoxInTriggeringPort").SelectedItem);
        Assert.True(active.Get<ComboBox>("comboBoxInTriggeringPort").Enabled);
        Assert.False(active.Get<CheckBox>("checkBoxOutTriggering").Enabled);

        var slave = Open(2, 32, 0x01 | 0x08);
        Assert.False(slave.Get<CheckBox>("checkBoxInTriggering").Enabled);
        Assert.False(slave.Get<ComboBox>("comboBoxInTriggeringPort").Enabled);
        Assert.False(slave.Get<GroupBox>("groupBoxTriggering").Enabled);
    }

    [Fact]
    public void OkClosesAndHelpShowsTheTopic()
    {
        var h = Open(0, 16, 0x01, false);
        // Help and OK run while the dialog is shown; OK gives 0 and hides it.
        Assert.Equal(0u, h.Activate(() =>
        {
            h.Click("buttonHelp");
            h.Click("buttonOK");
        }));
        Assert.False(h.Form.Visible);
        Assert.Equal(new[] { "ek6_para_ping_control.html" }, h.HelpTopics);

        // A failure is no OK: a dialog that cannot be shown, or has no parameter set.
        Assert.Equal(1u, Open(0, 16, 0x01).Form.Activate(0));
        // Initialize given a string instead of services fails, and Activate then gives 1 without
        // showing the dialog.
        Assert.Equal(1u, Harness<PingControl>.ActivateAfterFailedInitialize());
    }

    [Fact]
    public void WindowPositionIsSavedOnCloseAndRestoredOnTheNextActivate()
    {
        // The first dialog is moved while shown and closed with OK, which stores Left 120. The
        // second harness gets the same storage and finds its dialog at 120, 80 once shown.
        var first = Open(0, 16, 0x01, false);
        first.Activate(() =>
        {
            first.Form.Location = new Point(120, 80);
            first.Click("buttonOK");
        });
        Assert.Equal(120, first.Storage.GetValue("Left"));
        var next = Open(0, 16, 0x01, false, first.Storage);
        Point shown = Point.Empty;
        next.Activate(() =>
        {
            shown = next.Form.Location;
            next.Click("buttonOK");
        });
        Assert.Equal(new Point(120, 80), shown);
    }
}
