/*
 * Tests the replay dialog, which lists the files named in OperationControl/ReplayFile and starts
 * replay. Each test instance makes its own temporary folder with four empty .raw files, so the
 * dialog can tell existing files from missing ones. Dispose deletes the folder. Open builds the
 * parameters from a semicolon-joined file list. The tests drive the list view, its buttons and OK
 * or Cancel, then check the rows and the rewritten ReplayFile value.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.OperationControl.SounderOperationForms;
using Lornevia.Stubs;
using Xunit;

public class ReplayFormTests : IDisposable
{
    const string Operation = "Local/OperationControl/";
    /// <summary>
    /// The Guid keeps each test's folder apart, since xUnit makes a new instance, and so a new
    /// folder, for each test.
    /// </summary>
    readonly string directory = Path.Combine(Path.GetTempPath(), "replay-" + Guid.NewGuid().ToString("N"));

    public ReplayFormTests()
    {
        Directory.CreateDirectory(directory);
        foreach (string name in new[] { "a.raw", "b.raw", "c.raw", "d.raw" })
            System.IO.File.WriteAllText(File(name), "");
    }

    public void Dispose()
    {
        Directory.Delete(directory, true);
    }

    string File(string name)
    {
        return directory + "/" + name;
    }

    /// <summary>
    /// Joins full paths with semicolons. For example, Files("a.raw", "b.raw") gives the folder +
    /// "/a.raw;" + the folder + "/b.raw".
    /// </summary>
    string Files(params string[] names)
    {
        return string.Join(";", names.Select(File));
    }

    /// <summary>
    /// FileLoop starts at 1 and MainOperation at Normal. The two Language strings are the ones the
    /// language test reads back. When dataSources is given, the Harness puts it in place of the
    /// default data-source service.
    /// </summary>
    Harness<ReplayForm> Open(string files, string source = "Local", bool show = true, StateStorage storage = null, IDataSourceManager dataSources = null)
    {
        return new Harness<ReplayForm>(
            "string " + Operation + "MainOperation = Normal\n"
            + "int " + Operation + "FileLoop = 1\n"
            + "string " + Operation + "ReplayFile = " + files + "\n"
            + "string Local/Language/Operation/StartReplayMode = Wiedergabe beginnt\n"
            + "string Local/Language/Operation/ReplayModeTitle = Wiedergabe\n", source, show, storage, dataSources);
    }

    class NoActiveSource : IDataSourceManager
    {
        public object ActiveDataSource { get { return null; } }
    }

    static string[] Rows(Harness<ReplayForm> h)
    {
        return h.Get<ListView>("listViewFiles").Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
    }

    /// <summary>
    /// Pumping after the selection lets the dialog react to it before the next click.
    /// </summary>
    static void Select(Harness<ReplayForm> h, int row)
    {
        h.Get<ListView>("listViewFiles").Items[row].Selected = true;
        Harness<ReplayForm>.Pump();
    }

    [Fact]
    public void OpenListsTheFilesDropsMissingOnesAndShowsLoop()
    {
        // gone.raw does not exist, so it is dropped from the rows and from the written ReplayFile.
        // The second column holds the file's folder, and FileLoop 1 checks Loop.
        var h = Open(Files("b.raw", "gone.raw", "a.raw"));
        Assert.Equal(new[] { "b.raw", "a.raw" }, Rows(h));
        Assert.Equal(directory, h.Get<ListView>("listViewFiles").Items[0].SubItems[1].Text);
        Assert.Equal(Files("b.raw", "a.raw"), h.Value(Operation + "ReplayFile"));
        Assert.True(h.Get<CheckBox>("checkBoxLoop").Checked);
        Assert.True(h.Get<Button>("buttonAddFile").Enabled);
        // With no active data source the files of the default source are listed.
        Assert.Equal(new[] { "b.raw", "a.raw" }, Rows(Open(Files("b.raw", "a.raw"), dataSources: new NoActiveSource())));
    }

    [Fact]
    public void AddAndRemoveAreDisabledForARemoteDataSource()
    {
        // With Remote as the source, both Add and Remove are disabled.
        var h = Open(Files("a.raw"), "Remote");
        Assert.False(h.Get<Button>("buttonAddFile").Enabled);
        Assert.False(h.Get<Button>("buttonRemoveFile").Enabled);
    }

    [Fact]
    public void AddAppendsTheChosenFilesSortedAndSelectsTheFirst()
    {
        var h = Open(Files("b.raw"));
        // The file dialog is private, so the test takes it by reflection to start it in the test
        // folder. The Add click blocks in the modal dialog. A 300 ms timer therefore finds the new
        // open form, types two quoted names into its last combo box and presses Open.
        OpenFileDialog chooser = (OpenFileDialog)typeof(ReplayForm).GetField("openFileDialogReplay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h.Form);
        chooser.InitialDirectory = directory;
        Timer timer = new Timer { Interval = 300 };
        timer.Tick += delegate
        {
            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(form => form != h.Form);
            if (dialog == null)
                return;
            timer.Stop();
            Control[] all = dialog.Controls.Cast<Control>().ToArray();
            Control name = all.Last(control => control.GetType() == typeof(ComboBox));
            // The names are given out of order, d before c, so the result shows they are sorted.
            name.Text = "\"d.raw\" \"c.raw\"";
            all.OfType<Button>().First(button => button.Text.Contains("Open")).PerformClick();
        };
        timer.Start();
        h.Click("buttonAddFile");
        // c and d follow b.raw in that order, and the first added file, row 1, is selected.
        Assert.Equal(new[] { "b.raw", "c.raw", "d.raw" }, Rows(h));
        Assert.Equal(Files("b.raw", "c.raw", "d.raw"), h.Value(Operation + "ReplayFile"));
        Assert.True(h.Get<ListView>("listViewFiles").Items[1].Selected);
    }

    [Fact]
    public void RemoveUpAndDownWriteTheList()
    {
        var h = Open(Files("a.raw", "b.raw", "c.raw", "d.raw"));
        // Removing row 0 leaves b, c, d and selects the new row 0. Moving row 2 up swaps d and c,
        // and the selection follows to row 1. Moving it down swaps them back, and the selection
        // moves to row 2.
        Select(h, 0);
        h.Click("buttonRemoveFile");
        Assert.Equal(Files("b.raw", "c.raw", "d.raw"), h.Value(Operation + "ReplayFile"));
        Assert.True(h.Get<ListView>("listViewFiles").Items[0].Selected);
        Select(h, 2);
        h.Click("buttonUp");
        Assert.Equal(new[] { "b.raw", "d.raw", "c.raw" }, Rows(h));
        Assert.Equal(Files("b.raw", "d.raw", "c.raw"), h.Value(Operation + "ReplayFile"));
        Assert.True(h.Get<ListView>("listViewFiles").Items[1].Selected);
        h.Click("buttonDown");
        Assert.Equal(Files("b.raw", "c.raw", "d.raw"), h.Value(Operation + "ReplayFile"));
        Assert.True(h.Get<ListView>("listViewFiles").Items[2].Selected);
    }

    [Fact]
    public void UpAtTheTopAndDownAtTheBottomChangeNothing()
    {
        var h = Open(Files("a.raw", "b.raw"));
        // Up on the first row and Down on the last leave the rows and ReplayFile unchanged.
        Select(h, 0);
        h.Click("buttonUp");
        Select(h, 1);
        h.Click("buttonDown");
        Assert.Equal(new[] { "a.raw", "b.raw" }, Rows(h));
        Assert.Equal(Files("a.raw", "b.raw"), h.Value(Operation + "ReplayFile"));
    }

    [Fact]
    public void OkIsDisabledWithNoFiles()
    {
        var h = Open(Files("a.raw"));
        Assert.True(h.Get<Button>("buttonOK").Enabled);
        // Removing the only file disables OK and Remove, and an empty ReplayFile disables OK from
        // the start.
        Select(h, 0);
        h.Click("buttonRemoveFile");
        Assert.False(h.Get<Button>("buttonOK").Enabled);
        Assert.False(h.Get<Button>("buttonRemoveFile").Enabled);
        Assert.False(Open("").Get<Button>("buttonOK").Enabled);
    }

    [Fact]
    public void OkStartsReplayWithThePendingLoopAndCancelAcceptsNothing()
    {
        var h = Open(Files("a.raw"), show: false);
        // The recorder gets every MainOperation value, the first included. It shows OK taking the
        // value from Normal through Inactive to Replay.
        var recorder = new Recorder(h.Server, Operation + "MainOperation");
        Assert.Equal(0u, h.Activate(() =>
        {
            // Loop starts checked, so the click clears it. FileLoop stays 1 while the dialog is
            // open and becomes 0 only after OK.
            h.Click("checkBoxLoop");
            Assert.Equal(1, h.Value(Operation + "FileLoop"));
            h.Click("buttonOK");
        }));
        Assert.Equal(new object[] { "Normal", "Inactive", "Replay" }, recorder.values);
        Assert.Equal(0, h.Value(Operation + "FileLoop"));

        var cancelled = Open(Files("a.raw"), show: false);
        // Cancel gives 1 and leaves FileLoop at 1 and MainOperation at Normal.
        Assert.Equal(1u, cancelled.Activate(() =>
        {
            cancelled.Click("checkBoxLoop");
            cancelled.Click("buttonCancel");
        }));
        Assert.Equal(1, cancelled.Value(Operation + "FileLoop"));
        Assert.Equal("Normal", cancelled.Value(Operation + "MainOperation"));

        // A failure is no OK: a dialog that cannot be shown, or has no parameter set.
        Assert.Equal(1u, Open(Files("a.raw")).Form.Activate(0));
        Assert.Equal(1u, Harness<ReplayForm>.ActivateAfterFailedInitialize());
    }

    [Fact]
    public void HelpShowsTheReplayTopic()
    {
        var h = Open(Files("a.raw"));
        h.Click("buttonHelp");
        Assert.Equal(new[] { "ek6_para_replay.html" }, h.HelpTopics);
    }

    [Fact]
    public void WindowPositionIsSavedOnCloseAndRestoredOnTheNextActivate()
    {
        // The position is kept although this dialog closes with Cancel.
        var first = Open(Files("a.raw"), show: false);
        first.Activate(() =>
        {
            first.Form.Location = new Point(140, 60);
            first.Click("buttonCancel");
        });
        var next = Open(Files("a.raw"), show: false, storage: first.Storage);
        Point shown = Point.Empty;
        next.Activate(() =>
        {
            shown = next.Form.Location;
            next.Click("buttonCancel");
        });
        Assert.Equal(new Point(140, 60), shown);
    }

    [Fact]
    public void LanguageChangeReadsTheTwoStrings()
    {
        var h = Open(Files("a.raw"));
        // Reads private fields by reflection, which hold the two Language strings loaded from the
        // parameters.
        Func<string, object> field = name => typeof(ReplayForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h.Form);
        Assert.Equal("Wiedergabe beginnt", field("startingReplayMode"));
        Assert.Equal("Wiedergabe", field("replayModeTitle"));
    }
}
