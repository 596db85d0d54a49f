/*
 * Tests the synchronisation settings form through a harness seeded with three typed values under
 * one path prefix: mode, delay and port. The tests read controls, click buttons and write values
 * as another client would. They check how mode bits pick a radio button, that buttons and the
 * delay write straight back, and what Activate returns for OK, Cancel and a failed initialize.
 */
using System.Linq;
using System.Windows.Forms;
using Lornevia.OperationControl.SounderOperationForms;
using Xunit;

public class SynchronisationFormTests
{
    const string Sync = "Local/AcousticDeviceSynchroniser/";

    /// <summary>
    /// Builds the seed as one typed line per value. Show is false only in the tests that call
    /// Activate.
    /// </summary>
    static Harness<SynchronisationForm> Open(int syncMode, bool show = true)
    {
        return new Harness<SynchronisationForm>(
            "int " + Sync + "SyncMode = " + syncMode + "\n" +
            "int " + Sync + "SyncDelay = 20\n" +
            "string " + Sync + "SyncPort = COM2\n", show: show);
    }

    [Fact]
    public void OpenShowsModeDelayAndPort()
    {
        // Both bits set: master wins.
        var h = Open(0x0D);
        Assert.True(h.Get<RadioButton>("radioButtonMaster").Checked);
        Assert.Equal(20m, h.Get<NumericUpDown>("numericUpDownDelay").Value);
        Assert.Equal("COM2", h.Get<Label>("labelComPort").Text);
        // The mode stays 0x0D (0x01|0x04|0x08) after opening, so showing the form does not rewrite
        // it.
        Assert.Equal(0x0D, h.Value(Sync + "SyncMode"));
    }

    [Fact]
    public void ModeShowsSlaveOrNone()
    {
        Assert.True(Open(0x09).Get<RadioButton>("radioButtonSlave").Checked);
        Assert.True(Open(0x01).Get<RadioButton>("radioButtonNone").Checked);
        // Another client's mode moves the radio buttons; the one unchecked writes nothing back.
        var h = Open(0x01);
        var recorder = new Recorder(h.Server, Sync + "SyncMode");
        int[] modes = { 0x05, 0x09, 0x05, 0x01, 0x09, 0x01 };
        foreach (int mode in modes)
            h.Write(Sync + "SyncMode", mode);
        // The first recorded value is the seeded 0x01, and each later write appears exactly once.
        Assert.Equal(new object[] { 0x01 }.Concat(modes.Cast<object>()), recorder.values);
        Assert.True(h.Get<RadioButton>("radioButtonNone").Checked);
    }

    [Fact]
    public void RadioButtonsWriteMasterAndSlaveBitsAndDelayIsWrittenAtOnce()
    {
        var h = Open(0x05);
        h.Click("radioButtonSlave");
        // Slave clears 0x04 and sets 0x08 while keeping 0x01, so 0x05 becomes 0x09.
        Assert.Equal(0x09, h.Value(Sync + "SyncMode"));
        h.Click("radioButtonMaster");
        Assert.Equal(0x05, h.Value(Sync + "SyncMode"));
        h.Click("radioButtonNone");
        Assert.Equal(0x01, h.Value(Sync + "SyncMode"));
        h.Get<NumericUpDown>("numericUpDownDelay").Value = 35;
        Assert.Equal(35, h.Value(Sync + "SyncDelay"));
    }

    [Fact]
    public void OkAndCancelCloseWithTheirResultsAndHelpShowsTheTopic()
    {
        var h = Open(0x01, false);
        // OK yields 0 and hides the form.
        Assert.Equal(0u, h.Activate(() =>
        {
            h.Click("ButtonHelp");
            h.Click("ButtonOk");
        }));
        Assert.Equal(new[] { "mbs_para_synchronize.html" }, h.HelpTopics);
        Assert.False(h.Form.Visible);
        var cancelled = Open(0x01, false);
        Assert.Equal(1u, cancelled.Activate(() => cancelled.Click("ButtonCancel")));
        // A failed initialize yields 1, the same as Cancel.
        Assert.Equal(1u, Harness<SynchronisationForm>.ActivateAfterFailedInitialize());
    }
}
