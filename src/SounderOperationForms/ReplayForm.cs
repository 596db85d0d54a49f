/*
 * Shows a modal dialog for choosing the recorded files to replay and whether to loop them, and
 * keeps those choices in shared parameters instead of holding its own result. Initialize must run
 * first: it finds services through a ServiceLocator, takes the active data source's name as a
 * prefix, and subscribes a parameter set. The set's ReplayFile value, a semicolon-separated path
 * list, is mirrored in the list view both ways: incoming values rebuild the rows, and every add,
 * remove, move or selection writes the rows back. Activate restores the saved position, shows the
 * dialog and terminates the parameter set once it returns. OK moves MainOperation to Inactive,
 * accepts the changes and then sets it to Replay.
 */
namespace Lornevia.OperationControl.SounderOperationForms
{
	using System;
    using System.Collections;
    using System.IO;
    using System.Security;
    using System.Security.Permissions;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    
    using Lornevia.OperationControl;
    using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
    using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
    using Lornevia.CommonAndInterfaces.Interop.Parameter2;
    using Lornevia.CommonAndInterfaces.Interop.PersistState;
    using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;
    using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
    using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
    using Lornevia.CommonAndInterfaces.ManagedInterfaces;
    using Lornevia.CommonAndInterfaces.Utility;
    using Lornevia.CommonAndInterfaces.Utility.Logging;
    using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
    using Lornevia.CommonAndInterfaces;
    //
    // Summary:
    //     ReplayForm.
    //
    // Remarks:
    //		Pass semicolon delimited (no spaces) to ReplayFile will load the files.
    //
	[
        ComVisible(true),
		Guid("939A61C5-1A77-44eb-93ED-CC819EC1687F"),
        ProgId("Lornevia.SounderOperationForms.ReplayForm"),
        FileIOPermission(SecurityAction.Demand, Unrestricted=true),
        FileDialogPermission(SecurityAction.Demand, Unrestricted=true)
	]
	public class ReplayForm : System.Windows.Forms.Form, Lornevia.CommonAndInterfaces.Interop.MmiManagement.IFormControl, Lornevia.CommonAndInterfaces.Interop.PersistState.IPersistState, ILanguageUser
	{
        /// <summary>
        /// Subscription prefix for the parameter set; stays "Local" when no active data source is
        /// found.
        /// </summary>
        string serverApplicationPrefix = "Local";
        //
        // Language management
        string startingReplayMode = "Starting replay operation mode...";
        /// <summary>
        /// This string and the one above are replaced from the language manager's Operation section
        /// each time OnLanguageChanged runs.
        /// </summary>
        string replayModeTitle = "Replay";

        //
        // Service provider interfaces
        IComponentIntegrator integrator = null;
        /// <summary>
        /// These and integrator are filled by Initialize and stay null when a service is not found;
        /// ReleaseServices clears all of them except languageManager when the form closes.
        /// </summary>
        IParameterServer parameterServer = null;
        /// <summary>
        /// Also replaced by whatever context LoadState or SaveState receives, so the position is
        /// saved back to the last context used.
        /// </summary>
        IStructuredParameterStorage2 stateStorage = null;
        IHelpMgr helpManager = null;
        ILanguageManager languageManager = null;

        //
        // Parameters
        ParameterProxySet paramSet;

        /// <summary>
        /// Operation mode parameter that buttonOK_Click sets to Inactive and then Replay.
        /// </summary>
        StringParameterProxy mainOperation = new StringParameterProxy();
        /// <summary>
        /// Attached to checkBoxLoop in InitializeParameters; the form's own code never reads it.
        /// </summary>
        GUIIntParameter loop = new GUIIntParameter();
        /// <summary>
        /// Full paths separated by semicolons, in the same order as the rows of listViewFiles.
        /// </summary>
        StringParameterProxy fileList = new StringParameterProxy();

        // Parameter name strings
        const string FileLoopString = "FileLoop";
        /// <summary>
        /// These names match the last segment of the FileLoop and ReplayFile paths used in
        /// InitializeParameters.
        /// </summary>
        const string FileListString = "ReplayFile";

        private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button buttonHelp;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        /// <summary>
        /// Each row holds the file name as its text and the directory as sub-item 1;
        /// InitializeComponent turns MultiSelect off.
        /// </summary>
        private System.Windows.Forms.ListView listViewFiles;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button buttonAddFile;
        private System.Windows.Forms.Button buttonRemoveFile;
        private System.Windows.Forms.CheckBox checkBoxLoop;
        /// <summary>
        /// Multiselect is on, so a single Add click can bring in several files.
        /// </summary>
        private System.Windows.Forms.OpenFileDialog openFileDialogReplay;
        private System.Windows.Forms.Button buttonUp;
		private System.Windows.Forms.Button buttonDown;
        /// <summary>
        /// Required designer variable.
        /// </summary>
		private System.ComponentModel.Container components = null;

		public ReplayForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReplayForm));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.buttonDown = new System.Windows.Forms.Button();
			this.buttonUp = new System.Windows.Forms.Button();
			this.buttonRemoveFile = new System.Windows.Forms.Button();
			this.buttonAddFile = new System.Windows.Forms.Button();
			this.listViewFiles = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.buttonHelp = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.checkBoxLoop = new System.Windows.Forms.CheckBox();
			this.openFileDialogReplay = new System.Windows.Forms.OpenFileDialog();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.buttonDown);
			this.groupBox1.Controls.Add(this.buttonUp);
			this.groupBox1.Controls.Add(this.buttonRemoveFile);
			this.groupBox1.Controls.Add(this.buttonAddFile);
			this.groupBox1.Controls.Add(this.listViewFiles);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// buttonDown
			// 
			resources.ApplyResources(this.buttonDown, "buttonDown");
			this.buttonDown.Name = "buttonDown";
			this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
			// 
			// buttonUp
			// 
			resources.ApplyResources(this.buttonUp, "buttonUp");
			this.buttonUp.Name = "buttonUp";
			this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
			// 
			// buttonRemoveFile
			// 
			resources.ApplyResources(this.buttonRemoveFile, "buttonRemoveFile");
			this.buttonRemoveFile.Name = "buttonRemoveFile";
			this.buttonRemoveFile.Click += new System.EventHandler(this.buttonRemoveFile_Click);
			// 
			// buttonAddFile
			// 
			resources.ApplyResources(this.buttonAddFile, "buttonAddFile");
			this.buttonAddFile.Name = "buttonAddFile";
			this.buttonAddFile.Click += new System.EventHandler(this.buttonAddFile_Click);
			// 
			// listViewFiles
			// 
			this.listViewFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																																									 this.columnHeader1,
																																									 this.columnHeader2});
			this.listViewFiles.FullRowSelect = true;
			this.listViewFiles.GridLines = true;
			this.listViewFiles.HideSelection = false;
			resources.ApplyResources(this.listViewFiles, "listViewFiles");
			this.listViewFiles.MultiSelect = false;
			this.listViewFiles.Name = "listViewFiles";
			this.listViewFiles.UseCompatibleStateImageBehavior = false;
			this.listViewFiles.View = System.Windows.Forms.View.Details;
			this.listViewFiles.SelectedIndexChanged += new System.EventHandler(this.listViewFiles_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// buttonHelp
			// 
			resources.ApplyResources(this.buttonHelp, "buttonHelp");
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.checkBoxLoop);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// checkBoxLoop
			// 
			resources.ApplyResources(this.checkBoxLoop, "checkBoxLoop");
			this.checkBoxLoop.Name = "checkBoxLoop";
			// 
			// openFileDialogReplay
			// 
			this.openFileDialogReplay.DefaultExt = "raw";
			resources.ApplyResources(this.openFileDialogReplay, "openFileDialogReplay");
			this.openFileDialogReplay.Multiselect = true;
			this.openFileDialogReplay.RestoreDirectory = true;
			// 
			// ReplayForm
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.buttonHelp);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ReplayForm";
			this.ShowInTaskbar = false;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ReplayForm_Closing);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Expects p to be an object array: element 0 goes to ServiceLocator, and an optional
        /// element 1 is the state storage. Any exception, including one caused by a p that is not
        /// an object array, is swallowed and leaves the form with whatever had been set up to that
        /// point.
        /// </summary>
        public void Initialize(object p)
        {
            try
            {
                //
                // Prepare service locator
                object[] parameters = p as object[];
                ServiceLocator serviceLocator = new ServiceLocator(parameters[0]);

                //
                // Examine WBT init parameters
                integrator = serviceLocator.LocateService(
                    typeof(IComponentIntegrator)) as IComponentIntegrator;
                parameterServer = serviceLocator.LocateService(
                    typeof(IParameterServer)) as IParameterServer;
                helpManager = serviceLocator.LocateService(
                    typeof(IHelpMgr)) as IHelpMgr;
                languageManager = serviceLocator.LocateService(
                    typeof(ILanguageManager)) as ILanguageManager;
                if (languageManager != null)
                    languageManager.Advice(this);

                if (parameters.Length > 1)
                    stateStorage = parameters[1] as IStructuredParameterStorage2;

                //
                // Examine application-layer init parameters
                IStatusMessageSink3 logSink = serviceLocator.LocateService(
                    typeof(IStatusMessageSink3)) as IStatusMessageSink3;
                if (logSink != null)
                    MsgLog.Initialize(logSink);

                // Maintain a reference to the currently active data source
                IDataSourceManager dataSourceManager = serviceLocator.LocateService(
                    typeof(IDataSourceManager)) as IDataSourceManager;
                // serverApplicationPrefix is set here, before InitializeParameters, because the
                // parameter set subscribes under that prefix; with no active data source it stays
                // as it is. When the active data source is not an ILocalApplication, adding and
                // removing files are disabled.
                if (dataSourceManager != null)
                {
                    IDataSource rds = dataSourceManager.ActiveDataSource as IDataSource;
                    if (rds != null)
                        serverApplicationPrefix = rds.UniqueName;
                    //
                    // Disable for client app
                    if (!(rds is ILocalApplication))
                    {
                        // The test above is also true when rds is null, so a missing active data
                        // source disables both buttons; FileListChanged can later enable
                        // buttonRemoveFile again when rows arrive.
                        buttonAddFile.Enabled = false;
                        buttonRemoveFile.Enabled = false;
                    }
                }

                //
                // Setup the parameter server for WBT use
                InitializeParameters(parameterServer);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Returns 0 when the dialog closed with OK and 1 otherwise. The parameter set is
        /// terminated only after the modal dialog has returned. Without a parameter set (Initialize
        /// failed) the dialog is not shown; if an exception occurs, the method returns 1.
        /// </summary>
        public uint Activate(int lModeless)
        {
            if (paramSet == null)
                return 1u;
            try
            {
                // Load window position info
                if (stateStorage != null)
                    LoadState(stateStorage, false, null);

                // Blocks until the dialog closes; by the time it returns, ReplayForm_Closing has
                // already saved the position and released the services.
                System.Windows.Forms.DialogResult result = this.ShowDialog();
                uint res;
                if (result == System.Windows.Forms.DialogResult.OK)
                    res = 0u;
                else
                    res = 1u;

                TerminateParameters();
                return res;
            }
            catch (System.Exception)
            {
            }
            return 1u;
        }

        /// <summary>
        /// Reads Top, Left, Height and Width, each defaulting to the current bound, but only moves
        /// the form. For example, a stored Left of 200 and Top of 150 on a 400x300 form gives
        /// SetBounds(200, 150, 400, 300), whatever size was stored.
        /// </summary>
        public void LoadState(object pUnkStateContext, bool bPartialLoad, object pIUnkClientsEnum)
        {
            try
            {
                // If the context is not an IStructuredParameterStorage2, this becomes null and
                // Closing saves nothing, although the values below are still read through
                // ParamStg.
                stateStorage = pUnkStateContext as IStructuredParameterStorage2;
                ParamStg stg = new ParamStg(pUnkStateContext);
                Int32 startTop = stg.GetLongValue("Top", Bounds.Top);
                Int32 startLeft = stg.GetLongValue("Left", Bounds.Left);
                Int32 startHeight = stg.GetLongValue("Height", Bounds.Height);
                Int32 startWidth = stg.GetLongValue("Width", Bounds.Width);
                // Force fixed dialog size
                SetBounds(startLeft, startTop, Bounds.Width, Bounds.Height);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Writes the current bounds, in pixels, under the four names that LoadState reads; a
        /// failing store raises nothing to the caller.
        /// </summary>
        public void SaveState(object pUnkStateContext, bool bPartialSave, object pIUnkClientsEnum)
        {
            try
            {
                stateStorage = pUnkStateContext as IStructuredParameterStorage2;
                ParamStg stg = new ParamStg(pUnkStateContext);
                stg.SetLongValue("Top", this.Bounds.Top);
                stg.SetLongValue("Left", this.Bounds.Left);
                stg.SetLongValue("Height", this.Bounds.Height);
                stg.SetLongValue("Width", this.Bounds.Width);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Proxies are added and handlers attached before Subscribe, so any value change raised by
        /// the subscription reaches FileListChanged.
        /// </summary>
        void InitializeParameters(object srv)
        {
            // Initialize & open the parameter proxies
            paramSet = new ParameterProxySet(srv);
            paramSet.Add(mainOperation.Initialize("OperationControl/MainOperation"));
            paramSet.Add(loop.Initialize("OperationControl/FileLoop"));
            paramSet.Add(fileList.Initialize("OperationControl/ReplayFile"));

            //
            // Attach UI element to parameter
            loop.Attach(checkBoxLoop);
            //
            fileList.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(FileListChanged);

            //
            // Subscribe to param state changes
            paramSet.StateChanged += new ParameterProxySet.StateChangeEventHandler(ParameterSetStateChanged);

            // Subscribe to local parameters
            paramSet.Subscribe(serverApplicationPrefix);

            // Trigger parameter updates
            mainOperation.SetChanged();
        }

        /// <summary>
        /// Called by Activate once the modal loop ends; only the StateChanged handler is detached,
        /// and FileListChanged stays attached to fileList.
        /// </summary>
        void TerminateParameters()
        {
            // Cleanup parameter set
            paramSet.StateChanged -= new ParameterProxySet.StateChangeEventHandler(ParameterSetStateChanged);
            paramSet.Terminate();
        }

        /// <summary>
        /// Called from ReplayForm_Closing; languageManager is left in place.
        /// </summary>
        void ReleaseServices()
        {
            integrator = null;
            parameterServer = null;
            stateStorage = null;
            helpManager = null;
        }

        /// <summary>
        /// Returns the index of an existing row with the same file name and directory, compared
        /// case-sensitively; otherwise appends a row. For example, adding C:\data\a.raw twice to an
        /// empty list gives one row (text a.raw, sub-item C:\data), and both calls return 0.
        /// </summary>
        int AddFileToListView(string filePath)
        {
            string fileName = Path.GetFileName(filePath);
            string dirName = Path.GetDirectoryName(filePath);

            foreach (ListViewItem i in this.listViewFiles.Items)
            {
                if ((i.Text == fileName) && (i.SubItems[1].Text == dirName))
                {
                    return this.listViewFiles.Items.IndexOf(i);
                }
            }
            ListViewItem lvItem = new ListViewItem(fileName);
            lvItem.SubItems.Add(dirName);
            return this.listViewFiles.Items.Add(lvItem).Index;
        }

        /// <summary>
        /// Builds the parameter value from the rows in display order, joining directory and name
        /// with '/'. For example, rows a.raw in C:\data and b.raw in D:\x give
        /// "C:\data/a.raw;D:\x/b.raw". With no rows the result is an empty string, not null.
        /// </summary>
        string GenerateFileList()
        {
            string s = null;
            foreach (ListViewItem lvi in this.listViewFiles.Items)
            {
                string f = lvi.SubItems[1].Text + "/" + lvi.Text;
                if (s != null)
                    s += ";";
                s += f;
            }
            if (s == null)
                s = "";
            return s;
        }

        /// <summary>
        /// Rebuilds the rows from an incoming ReplayFile value, drops any path that File.Exists
        /// rejects, and writes the shortened list back if any path was dropped.
        /// </summary>
        public void FileListChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.ALIENATE)
            {
                // Association between UI element and parameter proxy is
                // broken (somehow).
                return;
            }

            // A NotInvalidated change is the list view's own edit, sent from
            // listViewFiles_SelectedIndexChanged; rebuilding the rows from it in the middle of Up or
            // Down would drop rows.
            if (args.changeType == ParameterProxy.ChangeType.NotInvalidated)
                return;

            if (args.parameterValue == null)
                return;

            //
            // Remember the current selection (if any)
            int[] selected = null;
            // Indices are remembered rather than items, because the Clear below discards the item
            // objects.
            if (this.listViewFiles.SelectedItems.Count > 0)
            {
                selected = new int[this.listViewFiles.SelectedItems.Count];
                long ix = 0;
                foreach (ListViewItem i in this.listViewFiles.SelectedItems)
                {
                    selected[ix++] = this.listViewFiles.Items.IndexOf(i);
                }
            }

            this.listViewFiles.Items.Clear();
            string s = args.parameterValue.ToString();
            string[] files = s.Split(';');
            bool fileRemoved = false;
            foreach (string f in files)
            {
                // Paths are checked as written, so a relative entry is resolved against the
                // process's current directory; duplicate paths collapse into one row through
                // AddFileToListView.
                if (System.IO.File.Exists(f))
                {
                    AddFileToListView(f);
                }
                else
                    fileRemoved = true;
            }

            //
            // Update parameter if any files removed (because they could
            // not be found)
            if (fileRemoved)
                this.fileList.Set(GenerateFileList());

            //
            // Enable/disable OK to prevent user from accepting the dialog
            // with no files selected
            if (this.listViewFiles.Items.Count > 0)
            {
                buttonOK.Enabled = true;
                buttonRemoveFile.Enabled = true;
            }
            else
            {
                buttonOK.Enabled = false;
                buttonRemoveFile.Enabled = false;
            }

            //
            // Reselect previous selections
            if (selected != null)
            {
                foreach (int i in selected)
                {
                    // Remembered indices past the end of the rebuilt list are skipped; for
                    // example, selected row 3 is dropped when only 2 files still exist.
                    if (i < this.listViewFiles.Items.Count)
                        this.listViewFiles.Items[i].Selected = true;
                }
                // Only the first remembered row is scrolled into view, and only if it still
                // exists.
                if (selected[0] < this.listViewFiles.Items.Count)
                    this.listViewFiles.Items[selected[0]].EnsureVisible();
            }
        }

        /// <summary>
        /// Attached in InitializeParameters and removed in TerminateParameters; it takes no action.
        /// </summary>
        private void ParameterSetStateChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sorts the chosen paths in ascending order with string.CompareTo, by insertion into
        /// fileNames, and then appends them after the existing rows. For example, picking c.raw,
        /// a.raw and b.raw adds a, b, c; a file that is already listed keeps its existing row.
        /// </summary>
        private void buttonAddFile_Click(object sender, System.EventArgs e)
        {
            if (DialogResult.OK == openFileDialogReplay.ShowDialog())
            {
                int firstIndex = -1;
                ArrayList fileNames = new ArrayList();
                foreach (string fn in openFileDialogReplay.FileNames)
                {
                    bool inserted = false;
                    foreach (string s in fileNames)
                    {
                        // Inserts fn before the first already-sorted name it precedes; if there is
                        // none, fn goes at the end.
                        if (fn.CompareTo(s) < 0)
                        {
                            fileNames.Insert(fileNames.IndexOf(s), fn);
                            inserted = true;
                            break;
                        }
                    }
                    if (!inserted)
                        fileNames.Add(fn);
                }
                foreach (string filename in fileNames)
                {
                    // firstIndex is the row of the first path in sorted order, which may be an
                    // existing row if that file was already listed.
                    if (firstIndex == -1)
                        firstIndex = AddFileToListView(filename);
                    else
                        AddFileToListView(filename);
                }
                if (firstIndex >= 0)
                    this.listViewFiles.Items[firstIndex].Selected = true;
                this.fileList.Set(GenerateFileList());
                buttonOK.Enabled = true;
                buttonRemoveFile.Enabled = true;
            }
        }

        /// <summary>
        /// Selecting row 0 afterwards can also raise SelectedIndexChanged, which writes the list
        /// again.
        /// </summary>
        private void buttonRemoveFile_Click(object sender, System.EventArgs e)
        {
            foreach (ListViewItem i in this.listViewFiles.SelectedItems)
            {
                i.Remove();
            }
            fileList.Set(GenerateFileList());
            if (this.listViewFiles.Items.Count > 0)
            {
                this.listViewFiles.Items[0].Selected = true;
            }
            else
            {
                buttonOK.Enabled = false;
                buttonRemoveFile.Enabled = false;
            }
        }

        /// <summary>
        /// Also fires during the programmatic selection changes made by the Up, Down, Add and
        /// Remove handlers, and writes the rows as they stand at that moment.
        /// </summary>
        private void listViewFiles_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            fileList.SetValue(GenerateFileList());
        }


		/// <summary>
		/// Setting Inactive first means the final Replay is a change from the value just before it,
		/// even if the mode already read Replay.
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			//
			// force operation mode transition event
			//
			mainOperation.Set("Inactive");
			// 
			paramSet.AcceptChanges();
			//
			mainOperation.Set("Replay");

			// Setting DialogResult on a modal form ends ShowDialog; Close then raises Closing,
			// which saves the position.
			DialogResult = DialogResult.OK;

			Close();
		}

		/// <summary>
		/// Leaves the mode parameter untouched, so Activate returns 1.
		/// </summary>
		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
            DialogResult = DialogResult.Cancel;

            Close();
		}

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
        }

		/// <summary>
		/// Does nothing when no help manager was found, or after ReleaseServices has cleared it.
		/// </summary>
		private void buttonHelp_Click(object sender, System.EventArgs e)
		{
            if (helpManager != null)
            {
                helpManager.ShowHelp(this, "ek6_para_replay.html");
            }
		}

        /// <summary>
        /// Runs for OK, Cancel and the window's close box alike. SaveState has to come first,
        /// because ReleaseServices sets stateStorage to null.
        /// </summary>
        private void ReplayForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (stateStorage != null)
                SaveState(stateStorage, false, null);

            ReleaseServices();
        }

        /// <summary>
        /// Swaps the selected row with the one above it by copying texts instead of moving items,
        /// then moves the selection up. For example, rows a, b, c with c selected: row 1 becomes c
        /// and is selected, row 2 becomes b and is deselected, giving a, c, b.
        /// </summary>
        private void buttonUp_Click(object sender, EventArgs e)
        {
            if (this.listViewFiles.SelectedItems.Count == 0)
                return;
            int i = this.listViewFiles.Items.IndexOf(this.listViewFiles.SelectedItems[0]);
            // The top row cannot move up.
            if (i < 1)
                return;
            string file1Name = this.listViewFiles.Items[i-1].Text;
            string file1Path = this.listViewFiles.Items[i-1].SubItems[1].Text;
            int n = 0;
            foreach(ListViewItem lvi in this.listViewFiles.SelectedItems)
            {
                n = this.listViewFiles.Items.IndexOf(lvi);
                this.listViewFiles.Items[n-1].Text = lvi.Text;
                this.listViewFiles.Items[n-1].SubItems[1].Text = lvi.SubItems[1].Text;
                this.listViewFiles.Items[n-1].Selected = true;
            }
            this.listViewFiles.Items[n].Text = file1Name;
            this.listViewFiles.Items[n].SubItems[1].Text = file1Path;
            this.listViewFiles.Items[n].Selected = false;
            fileList.Set(GenerateFileList());
        }

        /// <summary>
        /// Mirrors buttonUp_Click. For example, rows a, b, c with a selected: file1 is b, row 1
        /// becomes a and is selected, row 0 becomes b and is deselected, giving b, a, c.
        /// </summary>
        private void buttonDown_Click(object sender, System.EventArgs e)
        {
            if (this.listViewFiles.SelectedItems.Count == 0)
                return;
            int i = this.listViewFiles.Items.IndexOf(
                this.listViewFiles.SelectedItems[this.listViewFiles.SelectedItems.Count - 1]);
            // The last row cannot move down: with 3 rows, i = 2 exceeds 1.
            if (i > this.listViewFiles.Items.Count - 2)
                return;
            string file1Name = this.listViewFiles.Items[i+1].Text;
            string file1Path = this.listViewFiles.Items[i+1].SubItems[1].Text;
            int n = 0;
            for(int j = this.listViewFiles.SelectedItems.Count - 1; j >= 0; j--)
            {
                ListViewItem lvi = this.listViewFiles.SelectedItems[j];
                n = this.listViewFiles.Items.IndexOf(lvi);
                this.listViewFiles.Items[n+1].Text = lvi.Text;
                this.listViewFiles.Items[n+1].SubItems[1].Text = lvi.SubItems[1].Text;
                this.listViewFiles.Items[n+1].Selected = true;
            }
            this.listViewFiles.Items[i].Text = file1Name;
            this.listViewFiles.Items[i].SubItems[1].Text = file1Path;
            this.listViewFiles.Items[i].Selected = false;
            fileList.Set(GenerateFileList());
        }
        
        #region ILanguageUser
        /// <summary>
        /// Reached through the registration made by Advice in Initialize, which only runs when
        /// languageManager is non-null.
        /// </summary>
        public void OnLanguageChanged(object sender, EventArgs e)
        {
            startingReplayMode = languageManager.GetString("Operation", "StartReplayMode");
            replayModeTitle = languageManager.GetString("Operation", "ReplayModeTitle");
        }
        #endregion
    }
}
