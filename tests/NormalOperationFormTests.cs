/*
 * Tests the normal-operation dialog against a parameter server built from text. Parameters
 * assembles transceiver and channel lines through Transceiver and Channel, and each test opens its
 * own Harness on them. The tests drive the row controls and check what the dialog shows, or read
 * what it wrote through Path. Rows follow the order of the Channels list, so row 1 is the first
 * channel of Mux, and row n's controls are found by the suffix n on their names. Most tests use
 * the same six-channel set.
 */
using System.Linq;
using System.Windows.Forms;
using Lornevia.OperationControl.NormalOperation;
using Xunit;

public class NormalOperationFormTests
{
    /// <summary>
    /// Each transceiver id is both a list entry and a path segment. A channel id is its transceiver
    /// id, a space and a channel number, e.g. Mux + " 1-2".
    /// </summary>
    const string Mux = "GPT 00907203422d";
    const string Single = "GPT 009072033fa5";
    const string Short = "GPT 1234567";

    /// <summary>
    /// Gives two lines: Multiplexing from the flag, written as bool's text (True or False), and
    /// MultiplexerActiveChannel fixed at 1, so the Apply test can see 2 written.
    /// </summary>
    static string Transceiver(string prefix, string id, bool multiplexing)
    {
        string path = prefix + "/TransceiverMgr/" + id + "/";
        return "bool " + path + "Multiplexing = " + multiplexing + "\nint " + path + "MultiplexerActiveChannel = 1\n";
    }

    /// <summary>
    /// Gives one channel's values, each with a table. The pulse length, sample interval and
    /// bandwidth tables line up by index. The defaults are mode 0 (Active), pulse entry 1 and power
    /// 1000. The tests pass values outside the tables to build rows that match no entry.
    /// </summary>
    static string Channel(string prefix, string id, int mode = 0, string pulse = "0.001024", string power = "1000")
    {
        string path = prefix + "/TransceiverMgr/" + id + "/";
        return "int " + path + "ChannelMode = " + mode + "\n"
            + "string[] " + path + "ChannelMode@ChannelModeTable = Active | Passive | Test\n"
            + "double " + path + "PulseLength = " + pulse + "\n"
            + "double[] " + path + "PulseLength@PulseLengthTable = 0.000512 | 0.001024 | 0.002048\n"
            + "double " + path + "SampleInterval = 0.000256\n"
            + "double[] " + path + "SampleInterval@SampleIntervalTable = 0.000128 | 0.000256 | 0.000512\n"
            + "double " + path + "BandWidth = 2425\n"
            + "double[] " + path + "BandWidth@BandWidthTable = 3085 | 2425 | 1465\n"
            + "double " + path + "TransmitPower = " + power + "\n"
            + "double[] " + path + "TransmitPower@TransmitPowerTable = 500 | 1000 | 2000\n"
            + "double " + path + "TransducerDepth = 5.5\n";
    }

    /// <summary>
    /// Rows: 1-2 on a multiplexing transceiver (2 a slave with its own mode and power), 3-4 on a
    /// transceiver that does not multiplex (4 with a mode outside its table), 5-6 on a
    /// multiplexing one whose id shares only a 7-character token with its channels (6 with a
    /// pulse length and power outside their tables).
    /// </summary>
    static string Parameters(string prefix = "Local")
    {
        // Row 3's pulse 0.0020480000001 s is 2048.0000001 us, which differs from the table value
        // 0.002048 by less than a microsecond.
        return "string[] " + prefix + "/TransceiverMgr/Transceivers = " + Mux + " | " + Single + " | " + Short + "\n"
            + "string[] " + prefix + "/TransceiverMgr/Channels = " + Mux + " 1-1 | " + Mux + " 1-2 | " + Single + " 2-1 | "
            + Single + " 2-2 | " + Short + " 3-1 | " + Short + " 3-2\n"
            + Transceiver(prefix, Mux, true) + Transceiver(prefix, Single, false) + Transceiver(prefix, Short, true)
            + Channel(prefix, Mux + " 1-1") + Channel(prefix, Mux + " 1-2", 1, power: "2000")
            + Channel(prefix, Single + " 2-1", pulse: "0.0020480000001") + Channel(prefix, Single + " 2-2", 5)
            + Channel(prefix, Short + " 3-1") + Channel(prefix, Short + " 3-2", pulse: "0.003", power: "300");
    }

    /// <summary>
    /// Builds paths under Local only, so the Remote test writes its path out in full.
    /// </summary>
    static string Path(string channel, string name)
    {
        return "Local/TransceiverMgr/" + channel + "/" + name;
    }

    [Fact]
    public void OpenShowsOneRowPerChannelAndHidesTheRest()
    {
        var h = new Harness<NormalOperationForm>(Parameters());
        Assert.Equal(Mux + " 1-1", h.Get<Label>("labelChannel1").Text);
        Assert.Equal("Active", h.Get<ComboBox>("comboBoxMode1").Text);
        // The pulse box shows the same index of three tables together: 0.001024 s as 1024us,
        // 0.000256 s as 256us, and 2425Hz.
        Assert.Equal("1024us  |  256us  |  2425Hz", h.Get<ComboBox>("comboBoxPulseDuration1").Text);
        Assert.Equal("1000 W", h.Get<ComboBox>("comboBoxPower1").Text);
        Assert.Equal(5.5m, h.Get<NumericUpDown>("numericUpDownTransducerDepth1").Value);
        // Six channels fill rows 1 to 6, and rows 7 and 8 exist but stay hidden.
        Assert.True(h.Get<ComboBox>("comboBoxMode6").Visible);
        Assert.False(h.Get<Label>("labelChannel7").Visible);
        Assert.False(h.Get<NumericUpDown>("numericUpDownTransducerDepth8").Visible);
    }

    [Fact]
    public void MultiplexedSlaveIsLockedAndFollowsItsMaster()
    {
        var h = new Harness<NormalOperationForm>(Parameters());
        // Mux multiplexes, so the active-channel box is shown.
        Assert.True(h.Get<NumericUpDown>("numericUpDownMultiplexerActiveChannel").Visible);
        ComboBox slaveMode = h.Get<ComboBox>("comboBoxMode2");
        ComboBox slavePower = h.Get<ComboBox>("comboBoxPower2");
        // Row 2 is Mux's second channel. Its boxes are disabled and show its master's Active and
        // 1000 W, not its own mode 1 and power 2000.
        Assert.False(slaveMode.Enabled);
        Assert.False(slavePower.Enabled);
        Assert.Equal("Active", slaveMode.Text);
        Assert.Equal("1000 W", slavePower.Text);
        // Setting SelectedIndex directly, with no commit event and no pump, is enough for row 2 to
        // follow.
        h.Get<ComboBox>("comboBoxMode1").SelectedIndex = 2;
        h.Get<ComboBox>("comboBoxPower1").SelectedIndex = 0;
        Assert.Equal(2, slaveMode.SelectedIndex);
        Assert.Equal(0, slavePower.SelectedIndex);

        // Channels past the eighth have no row, and the slaves among them are passed over.
        var channels = Enumerable.Range(1, 9).Select(i => Mux + " 1-" + i).ToArray();
        // One multiplexing transceiver with nine channels, all with default values.
        var nine = new Harness<NormalOperationForm>("string[] Local/TransceiverMgr/Transceivers = " + Mux + "\n"
            + "string[] Local/TransceiverMgr/Channels = " + string.Join(" | ", channels) + "\n"
            + Transceiver("Local", Mux, true) + string.Concat(channels.Select(channel => Channel("Local", channel))));
        nine.Get<ComboBox>("comboBoxMode1").SelectedIndex = 1;
        nine.Get<ComboBox>("comboBoxPower1").SelectedIndex = 2;
        // Row 8 takes Passive and 2000 W from row 1 and stays locked.
        Assert.Equal(1, nine.Get<ComboBox>("comboBoxMode8").SelectedIndex);
        Assert.Equal(2, nine.Get<ComboBox>("comboBoxPower8").SelectedIndex);
        Assert.False(nine.Get<ComboBox>("comboBoxPower8").Enabled);
    }

    [Fact]
    public void OnlyLaterChannelsOfAMultiplexingTransceiverSharingALongTokenAreSlaves()
    {
        var h = new Harness<NormalOperationForm>(Parameters());
        // Row 1 is a first channel, and rows 3 and 4 sit on Single, which does not multiplex. Row
        // 6 is Short's second channel and stays editable, though Short multiplexes, because its id
        // shares only a 7-character token with Short's.
        Assert.True(h.Get<ComboBox>("comboBoxMode1").Enabled);
        Assert.True(h.Get<ComboBox>("comboBoxMode3").Enabled);
        Assert.True(h.Get<ComboBox>("comboBoxMode4").Enabled);
        Assert.True(h.Get<ComboBox>("comboBoxPower6").Enabled);
    }

    [Fact]
    public void PulseRowIsSelectedByWholeMicrosecondsOfThePulseLength()
    {
        var h = new Harness<NormalOperationForm>(Parameters());
        ComboBox pulse = h.Get<ComboBox>("comboBoxPulseDuration3");
        Assert.Equal(new[] { "512us  |  128us  |  3085Hz", "1024us  |  256us  |  2425Hz", "2048us  |  512us  |  1465Hz" },
            pulse.Items.Cast<string>());
        // 0.0020480000001 s is 2048 whole microseconds, so it matches the third entry, 0.002048,
        // and index 2 is selected.
        Assert.Equal(2, pulse.SelectedIndex);
    }

    [Fact]
    public void ModeOutsideTheTableSelectsNothing()
    {
        var h = new Harness<NormalOperationForm>(Parameters());
        // Mode 5 has no entry in Active | Passive | Test, so the box keeps its three items and
        // selects none.
        ComboBox mode = h.Get<ComboBox>("comboBoxMode4");
        Assert.Equal(3, mode.Items.Count);
        Assert.Equal(-1, mode.SelectedIndex);
    }

    [Fact]
    public void ApplyWritesEveryChannelAndTheActiveChannelOfEachTransceiver()
    {
        var h = new Harness<NormalOperationForm>(Parameters());
        // Row 1 changes to Passive (1), the first pulse entry and the last power entry. Rows 5 and
        // 6 change depth, and the active channel becomes 2.
        h.Get<ComboBox>("comboBoxMode1").SelectedIndex = 1;
        h.Get<ComboBox>("comboBoxPulseDuration1").SelectedIndex = 0;
        h.Get<ComboBox>("comboBoxPower1").SelectedIndex = 2;
        h.Get<NumericUpDown>("numericUpDownTransducerDepth5").Value = 7.25m;
        h.Get<NumericUpDown>("numericUpDownTransducerDepth6").Value = 6.5m;
        h.Get<NumericUpDown>("numericUpDownMultiplexerActiveChannel").Value = 2;
        h.Click("buttonApply");
        Assert.Equal(1, h.Value(Path(Mux + " 1-1", "ChannelMode")));
        // Row 2 is written with its master's mode, so both channels of Mux read 1, though row 2
        // started at 1 on its own.
        Assert.Equal(1, h.Value(Path(Mux + " 1-2", "ChannelMode")));
        Assert.Equal(0.000512, h.Value(Path(Mux + " 1-1", "PulseLength")));
        Assert.Equal(2000.0, h.Value(Path(Mux + " 1-1", "TransmitPower")));
        Assert.Equal(7.25, h.Value(Path(Short + " 3-1", "TransducerDepth")));
        // Row 3 is written back as the table value 0.002048, not its stored 0.0020480000001.
        Assert.Equal(0.002048, h.Value(Path(Single + " 2-1", "PulseLength")));
        // Boxes with no selection write nothing, and the writes after them go on.
        Assert.Equal(5, h.Value(Path(Single + " 2-2", "ChannelMode")));
        // Row 6 keeps 0.003 and 300, while its depth 6.5 is still written.
        Assert.Equal(0.003, h.Value(Path(Short + " 3-2", "PulseLength")));
        Assert.Equal(300.0, h.Value(Path(Short + " 3-2", "TransmitPower")));
        Assert.Equal(6.5, h.Value(Path(Short + " 3-2", "TransducerDepth")));
        // The active channel goes to each transceiver, Single included, though Single does not
        // multiplex.
        foreach (string transceiver in new[] { Mux, Single, Short })
            Assert.Equal(2, h.Value(Path(transceiver, "MultiplexerActiveChannel")));
    }

    [Fact]
    public void OkAppliesAndClosesCancelClosesUnwritten()
    {
        // With show: false the dialog stays hidden, so Activate can show it and run the click once
        // it is up. OK gives 0.
        var h = new Harness<NormalOperationForm>(Parameters(), show: false);
        h.Get<NumericUpDown>("numericUpDownTransducerDepth1").Value = 3;
        Assert.Equal(0u, h.Activate(() => h.Click("OK")));
        Assert.Equal(3.0, h.Value(Path(Mux + " 1-1", "TransducerDepth")));

        var cancelled = new Harness<NormalOperationForm>(Parameters(), show: false);
        cancelled.Get<NumericUpDown>("numericUpDownTransducerDepth1").Value = 4;
        // Cancel gives 1 and leaves the depth at its loaded 5.5.
        Assert.Equal(1u, cancelled.Activate(() => cancelled.Click("Cancel")));
        Assert.Equal(5.5, cancelled.Value(Path(Mux + " 1-1", "TransducerDepth")));

        // A dialog that cannot be shown is no OK.
        Assert.Equal(1u, new Harness<NormalOperationForm>(Parameters()).Form.Activate(0));
    }

    [Fact]
    public void HelpShowsTheNormalOperationTopic()
    {
        var h = new Harness<NormalOperationForm>(Parameters());
        h.Click("buttonHelp");
        Assert.Equal(new[] { "ek6_para_normal_operation.html" }, h.HelpTopics);
    }

    [Fact]
    public void ActiveSourceChangeMovesThePathsToTheNewSource()
    {
        // The parameters live under Remote, and the harness reports Remote as the active source
        // before Initialize. So row 1 is filled, and Apply writes ChannelMode 0 (Active) under
        // Remote.
        var h = new Harness<NormalOperationForm>(Parameters("Remote"), "Remote");
        Assert.Equal(Mux + " 1-1", h.Get<Label>("labelChannel1").Text);
        h.Click("buttonApply");
        Assert.Equal(0, h.Value("Remote/TransceiverMgr/" + Mux + " 1-1/ChannelMode"));
    }
}
