/*
 * Checks one module against a web service and brings its files up to date. The constructor loads a
 * local catalogue from Data/Installs.xsd and Installs.db. CheckForUpdate first compares this
 * updater's own executable with the server copy, then compares the VE value of the local and
 * remote SE tables. Files are handled one at a time through the chain SetFile → UpdateLocal →
 * DownloadFile → GetNextUpdate, which advances currFile and calls SetFile again until the remote
 * FI rows run out. At the end the catalogue is saved and the Host.Action pin is set to Continue,
 * which hands control back to the host.
 */
namespace AutoUpdater
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Net.Cache;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using AutoUpdater.IC.iBus0200;
    using AutoUpdater.WebData;

    public class Updater : UserControl
    {
        private Button buttonSkip;
        private Button buttonUpdate;
        private DataSet local;
        private IContainer components = null;
        /// <summary>
        /// Cleared on an abort, whether chosen in the prompt or forced in quiet mode; GetNextUpdate
        /// then finalizes instead of moving to the next file.
        /// </summary>
        private bool continueDownloading = true;
        protected TraceSwitch traceSwitch;
        /// <summary>
        /// Indexed by lang, which is 1 by default; in TryDownloadFile {0} receives a newline and
        /// {1} the file's PA/NA relative path.
        /// </summary>
        protected string[] saPromptFileSrcErr = new string[] { "Please alert administrator that file sizes do not match for{0}{1}", "Please alert administrator that file sizes do not match for{0}{1}" };
        private string pathApp;
        private string pathData;
        private string fileSchema;
        private string filePack;
        /// <summary>
        /// Base address for the WebClient: webURL plus a trailing slash, or webURL plus the module
        /// name and a slash, so bare file names can be appended.
        /// </summary>
        private string webModule;
        /// <summary>
        /// currFile indexes the remote FI rows; totalFiles is that table's row count, set in
        /// GetUpdates.
        /// </summary>
        private int currFile = 0;
        private int totalFiles = 0;
        private LinkLabel linkDetails;
        private WebClient webClient;
        private WebData.Data webData;
        private DataRow currRow;
        private DataView dv;
        protected int lang = 1;
        private DataSet remote;
        private ComponentResourceManager resources;
        /// <summary>
        /// True only when both the schema and the data file existed at construction; when false,
        /// downloaded rows are not copied into local and the catalogue is not rewritten at the end.
        /// </summary>
        private bool hasLocal = false;
        private bool hasUpdates = false;
        private string hostLang = string.Empty;
        private iBus iBus1;
        /// <summary>
        /// Selects the event-driven WebClient path in GetUpdates and DownloadFile; when false, each
        /// file is fetched synchronously with retry prompts.
        /// </summary>
        private bool isAsync = false;
        private Label labelStatus;
        private string sessionId = string.Empty;
        private ProgressBar progress;
        private string project = string.Empty;
        private ToolTip toolTip1;
        private string webURL = string.Empty;

        public Updater()
        {
            this.traceSwitch = new TraceSwitch("App", "Updater");
            this.hostLang = Thread.CurrentThread.CurrentUICulture.Name;
            // Exact match on the culture name; any other UI culture uses the default resources.
            if (this.hostLang == Res.TW)
            {
                this.resources = new ComponentResourceManager(typeof(ResourcesZhTW));
            }
            else
            {
                this.resources = new ComponentResourceManager(typeof(Properties.Resources));
            }
            this.pathApp = AppDomain.CurrentDomain.BaseDirectory;
            this.pathData = Path.Combine(this.pathApp, "Data");
            this.fileSchema = Path.Combine(this.pathData, "Installs.xsd");
            this.filePack = Path.Combine(this.pathData, "Installs.db");
            this.InitializeComponent();
            this.linkDetails.Text = this.resources.GetString("ViewDetails");
            this.buttonSkip.Text = this.resources.GetString("Skip");
            this.buttonUpdate.Text = this.resources.GetString("Update");
            this.webData = new WebData.Data();
            // The download root is derived from the service URL by replacing the service page name
            // with xDB/Files, so both share host and application path.
            this.webURL = this.webData.Url.Replace("AutoUpdates0100.asmx", "xDB/Files");
            this.local = new DataSet("TP");
            this.remote = new DataSet("TP");
            // The data file is read only after its schema is loaded, and hasLocal is set only when
            // both files exist; a schema alone leaves an empty catalogue with hasLocal false.
            if (File.Exists(this.fileSchema))
            {
                this.local.ReadXmlSchema(this.fileSchema);
                if (File.Exists(this.filePack))
                {
                    this.local.ReadXml(this.filePack);
                    this.hasLocal = true;
                }
            }
        }

        /// <summary>
        /// Must be called before CheckForUpdate or any button click, since every completion path
        /// writes to pins on this object.
        /// </summary>
        internal void WireUp(iBus iBusIn)
        {
            this.iBus1 = iBusIn;
        }

        private void BeginUpdate()
        {
            // Hides the Update/Skip choice and downloads the remote file list; if nothing was
            // downloaded, Continue is set here as well as at the end of GetNextUpdate.
            this.ShowUpdate(false);
            this.GetUpdates();
            if (!this.hasDownloads)
            {
                Trace.WriteLineIf(this.traceSwitch.TraceInfo, "BeginUpdate.Continue", "Updater");
                this.iBus1.Pins["Host.Action"].Value = "Continue";
            }
        }

        private void buttonSkip_Click(object sender, EventArgs e)
        {
            this.LogUpdate("Skipped");
            Trace.WriteLineIf(this.traceSwitch.TraceInfo, "buttonSkip_Click.Continue", "Updater");
            this.iBus1.Pins["Host.Action"].Value = "Continue";
        }

        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            this.BeginUpdate();
        }

        /// <summary>
        /// Stores the module name and reads quiet mode from the Mode setting ("quiet", compared
        /// case-insensitively). It then runs the app and module checks inside a loop, and any
        /// exception leads to an Abort/Retry/Ignore prompt.
        /// </summary>
        public void CheckForUpdate(string module)
        {
            bool retry = true;
            this.project = module;
            this.labelStatus.Text = this.resources.GetString("VerifyReq");
            this.progress.Enabled = true;
            // DoEvents lets the status label repaint before the blocking web calls.
            Application.DoEvents();
            this.doQuietly = Properties.Settings.Default.Mode.ToLower().Equals("quiet");
            do
            {
                try
                {
                    // The module is checked only when the updater executable is current; otherwise
                    // the host is asked to start the new copy.
                    if (this.CheckForAppUpdate())
                    {
                        this.CheckForModuleUpdate(module);
                    }
                    retry = false;
                    continue;
                }
                catch (Exception exception)
                {
                    // In quiet mode no prompt is shown: program start is cancelled and
                    // System.IsClosing is set, and that pin also ends the loop condition.
                    if (this.doQuietly)
                    {
                        retry = false;
                        this.startProgram = false;
                        this.iBus1.Pins["System.IsClosing"].Value = true;
                        Trace.WriteLineIf(this.traceSwitch.TraceInfo, "CheckForUpdate.Error.DoQuietly.Continue", "Updater");
                        this.iBus1.Pins["Host.Action"].Value = "Continue";
                        continue;
                    }
                    switch (MessageBox.Show(exception.Message, this.resources.GetString("UnableToConnect"), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2))
                    {
                        // Abort cancels the program start but still tells the host to continue;
                        // Ignore continues with startProgram unchanged; Retry runs the checks
                        // again.
                        case DialogResult.Abort:
                            retry = false;
                            this.startProgram = false;
                            Trace.WriteLineIf(this.traceSwitch.TraceInfo, "CheckForUpdate.Abort.Continue", "Updater");
                            this.iBus1.Pins["Host.Action"].Value = "Continue";
                            break;

                        case DialogResult.Retry:
                            retry = true;
                            break;

                        case DialogResult.Ignore:
                            retry = false;
                            Trace.WriteLineIf(this.traceSwitch.TraceInfo, "CheckForUpdate.Ignore.Continue", "Updater");
                            this.iBus1.Pins["Host.Action"].Value = "Continue";
                            break;
                    }
                    continue;
                }
            }
            while ((retry || this.doQuietly) && !this.iBus1.Pins["System.IsClosing"].ToBool());
        }

        /// <summary>
        /// Compares the server's timestamp for AutoUpdater.exe with this executable's last write
        /// time. A newer server file is saved as AutoUpdater2.exe relative to the current
        /// directory, and its timestamp is set to the server's. The method then returns false and
        /// sets Host.Action to AutoUpdater2 instead of Continue.
        /// </summary>
        private bool CheckForAppUpdate()
        {
            bool isCurrent = true;
            DateTime time = this.webData.CheckForNewFile(this.sessionId, "AutoUpdater.exe");
            FileInfo info = new FileInfo(Application.ExecutablePath);
            if (time > info.LastWriteTime)
            {
                // With an empty second argument this yields webURL followed by one slash, so the
                // relative name AutoUpdater.exe resolves under the download root.
                this.webModule = string.Format("{0}/{1}", this.webURL, string.Empty);
                this.InitWebClient();
                this.webClient.DownloadFile("AutoUpdater.exe", "AutoUpdater2.exe");
                Application.DoEvents();
                info = new FileInfo("AutoUpdater2.exe");
                info.LastWriteTime = time;
                this.startProgram = true;
                this.iBus1.Pins["Host.Action"].Value = "AutoUpdater2";
                isCurrent = false;
            }
            return isCurrent;
        }

        private void CheckForModuleUpdate(string module)
        {
            this.currModule = module;
            this.remote = this.webData.LoadFileData(this.sessionId, module);
            this.webModule = string.Format("{0}/{1}/", this.webURL, module);
            if (this.hasLocal)
            {
                // Compares VE in the first SE row of each catalogue, so both tables need at least
                // one row. When the versions are equal, files are downloaded only if some
                // catalogued file is missing on disk.
                if (this.local.Tables["SE"].Rows[0]["VE"].ToString() == this.remote.Tables["SE"].Rows[0]["VE"].ToString())
                {
                    if (this.NeedsUpdating())
                    {
                        this.GetUpdates();
                    }
                    if (!this.hasDownloads)
                    {
                        Trace.WriteLineIf(this.traceSwitch.TraceInfo, "CheckForModuleUpdate.NotHasDownloads.Continue", "Updater");
                        this.iBus1.Pins["Host.Action"].Value = "Continue";
                    }
                }
                else if (Properties.Settings.Default.Mode.ToLower().Equals("quiet"))
                {
                    this.BeginUpdate();
                }
                else
                {
                    // In interactive mode a different version only shows the Update/Skip choice;
                    // the buttons then decide.
                    this.hasUpdates = true;
                    this.progress.Style = ProgressBarStyle.Blocks;
                    this.progress.Value = 0;
                    this.progress.Visible = false;
                    this.labelStatus.Text = this.resources.GetString("UpdateAvailable");
                    this.ShowUpdate(this.HasUpdates);
                }
            }
            else
            {
                // The remote catalogue is written to disk before downloading, so the next run
                // loads it as local even though hasLocal stays false now. The schema is read into
                // local first so that UpdateLocal can call NewRow on its FI table.
                this.hasUpdates = true;
                this.CreateFolder(this.pathData);
                this.remote.WriteXmlSchema(this.fileSchema);
                this.remote.WriteXml(this.filePack);
                this.local.ReadXmlSchema(this.fileSchema);
                this.GetUpdates();
                if (!this.hasDownloads)
                {
                    Trace.WriteLineIf(this.traceSwitch.TraceInfo, "CheckForUpdate.NotHasDownloads2.Continue", "Updater");
                    this.iBus1.Pins["Host.Action"].Value = "Continue";
                }
            }
        }

        private void CreateFolder(string s)
        {
            if (!Directory.Exists(s))
            {
                Directory.CreateDirectory(s);
            }
        }

        /// <summary>
        /// Marks the catalogue row with this FID as deleted; the row goes away at AcceptChanges in
        /// GetNextUpdate. Rows.Find needs a primary key defined in the loaded schema.
        /// </summary>
        private void DeleteLocal(string fid)
        {
            if (this.hasLocal)
            {
                DataRow row = this.local.Tables["FI"].Rows.Find(fid);
                if (row != null)
                {
                    row.Delete();
                    Trace.WriteLineIf(this.traceSwitch.TraceInfo, string.Format("Deleted: {0}", row["NA"].ToString()), "Updater");
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fetches the current row's file as its FID plus .cab under the base address; for example,
        /// FID 42 gives &lt;base&gt;42.cab, saved to the path in file. On success the remote row's
        /// values are copied into r by column index, and r is added to the catalogue when new;
        /// existing rows are updated in place.
        /// </summary>
        private void DownloadFile(bool isNew, DataRow r)
        {
            bool retry = true;
            // Set before the attempt, so callers can see that this run reached the download step.
            this.hasDownloads = true;
            string f = string.Format("{0}.cab", this.currRow["FID"].ToString());
            Uri requestUri = new Uri(string.Format("{0}{1}", this.webClient.BaseAddress, f));
            if (this.isAsync)
            {
                this.webClient.DownloadFileAsync(requestUri, this.file);
            }
            else
            {
                StringBuilder builder;
                do
                {
                    try
                    {
                        // TryDownloadFile returns false, so a successful pass ends the retry loop.
                        retry = this.TryDownloadFile(f);
                        if (this.hasLocal)
                        {
                            if (!isNew)
                            {
                                Trace.WriteLine(string.Format("IsUpdate: {0}", this.file));
                            }
                            for (int i = 0; i < this.local.Tables["FI"].Columns.Count; i++)
                            {
                                r[i] = this.currRow[i];
                            }
                            if (isNew)
                            {
                                this.local.Tables["FI"].Rows.Add(r);
                                Trace.WriteLine(string.Format("IsNew: {0}", this.file));
                            }
                        }
                        continue;
                    }
                    catch (Exception exception)
                    {
                        builder = new StringBuilder();
                        builder.AppendFormat("Unable to download: {0}{1}Error: {2}", this.filename, Environment.NewLine, exception.Message);
                        if (exception.InnerException != null)
                        {
                            try
                            {
                                builder.AppendFormat("{0}Details: {1}", Environment.NewLine, exception.InnerException.Message);
                            }
                            catch (Exception exception2)
                            {
                                Trace.WriteLineIf(this.traceSwitch.TraceError, string.Format("DownloadFile.{0}", exception2.Message), "Updater");
                            }
                        }
                        // Kept for LogUpdate, which reports this text instead of the plain status
                        // when the run was ignored or aborted.
                        this.lastError = builder.ToString();
                        if (this.doQuietly)
                        {
                            retry = false;
                            this.continueDownloading = false;
                            this.aborted = true;
                        }
                        else
                        {
                            switch (MessageBox.Show(builder.ToString(), "Download Error", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2))
                            {
                                case DialogResult.Abort:
                                    retry = false;
                                    this.continueDownloading = false;
                                    this.aborted = true;
                                    break;

                                case DialogResult.Retry:
                                    retry = true;
                                    break;

                                // Ignore skips this file but keeps going; the ignored flag later
                                // stops the catalogue version from advancing, so the next run sees
                                // a version difference again.
                                case DialogResult.Ignore:
                                    retry = false;
                                    this.ignored = true;
                                    break;
                            }
                        }
                        continue;
                    }
                }
                while (retry);
                // Advancing here keeps the chain going even after an abort; GetNextUpdate sees
                // continueDownloading false and finalizes.
                this.GetNextUpdate();
            }
        }

        /// <summary>
        /// Moves to the next remote FI row. When rows run out or downloading was aborted, it
        /// commits the catalogue, writes Installs.db, logs OK and sets Continue. With 3 rows,
        /// currFile values 1 and 2 call SetFile, and reaching 3 finalizes.
        /// </summary>
        public void GetNextUpdate()
        {
            this.currFile++;
            if ((this.currFile < this.totalFiles) && this.continueDownloading)
            {
                this.SetFile();
            }
            else
            {
                if (this.hasLocal)
                {
                    // VE is copied only when no file was aborted or ignored, so an incomplete run
                    // keeps the old version and is detected again later.
                    if (this.continueDownloading && !this.ignored)
                    {
                        this.local.Tables["SE"].Rows[0]["VE"] = this.remote.Tables["SE"].Rows[0]["VE"].ToString();
                    }
                    // AcceptChanges removes the rows marked by DeleteLocal and commits the added
                    // ones before the file is written.
                    this.local.AcceptChanges();
                    this.local.WriteXml(this.filePack);
                }
                this.LogUpdate("OK");
                Trace.WriteLineIf(this.traceSwitch.TraceInfo, "GetNextUpdate.Continue", "Updater");
                this.iBus1.Pins["Host.Action"].Value = "Continue";
            }
        }

        /// <summary>
        /// Resets the progress bar and totals FS over the remote FI rows for the percentage. It
        /// then creates a fresh WebClient and starts the chain at row 0.
        /// </summary>
        public void GetUpdates()
        {
            this.labelStatus.Text = this.resources.GetString("Downloading");
            this.progress.Visible = true;
            this.progress.Enabled = true;
            this.progress.Style = ProgressBarStyle.Blocks;
            Application.DoEvents();
            this.totalBytes = this.FilesSize();
            this.totalFiles = this.remote.Tables["FI"].Rows.Count;
            this.InitWebClient();
            if (this.isAsync)
            {
                this.webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.webClient_DownloadProgressChanged);
                this.webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(this.webClient_DownloadFileCompleted);
            }
            else
            {
                // On the synchronous path DownloadFile sets this back to true, so callers can tell
                // whether the chain downloaded anything.
                this.hasDownloads = false;
            }
            this.currFile = 0;
            this.SetFile();
        }

        /// <summary>
        /// Each call replaces the client. NoCacheNoStore makes requests bypass caches, and
        /// webModule must already be set, since it becomes the base address.
        /// </summary>
        public void InitWebClient()
        {
            this.webClient = new WebClient();
            this.webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
            this.webClient.BaseAddress = this.webModule;
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.labelStatus = new Label();
            this.progress = new ProgressBar();
            this.linkDetails = new LinkLabel();
            this.buttonUpdate = new Button();
            this.buttonSkip = new Button();
            this.toolTip1 = new ToolTip(this.components);
            base.SuspendLayout();
            this.labelStatus.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.labelStatus.Location = new Point(13, 13);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new Size(260, 87);
            this.labelStatus.TabIndex = 3;
            this.labelStatus.Text = "Signing in...";
            this.progress.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right;
            this.progress.Enabled = false;
            this.progress.Location = new Point(11, 115);
            this.progress.Name = "progress";
            this.progress.Size = new Size(262, 23);
            this.progress.Style = ProgressBarStyle.Marquee;
            this.progress.TabIndex = 2;
            this.linkDetails.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.linkDetails.AutoSize = true;
            this.linkDetails.Location = new Point(8, 149);
            this.linkDetails.Name = "linkDetails";
            this.linkDetails.Size = new Size(74, 13);
            this.linkDetails.TabIndex = 4;
            this.linkDetails.TabStop = true;
            this.linkDetails.Text = "View Details...";
            this.toolTip1.SetToolTip(this.linkDetails, "View details of which modules will be installed.");
            this.linkDetails.Visible = false;
            this.linkDetails.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkDetails_LinkClicked);
            this.buttonUpdate.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonUpdate.Location = new Point(211, 144);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new Size(62, 23);
            this.buttonUpdate.TabIndex = 5;
            this.buttonUpdate.Text = "Update";
            this.toolTip1.SetToolTip(this.buttonUpdate, "Update the program then run it.");
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Visible = false;
            this.buttonUpdate.Click += new EventHandler(this.buttonUpdate_Click);
            this.buttonSkip.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonSkip.Location = new Point(138, 144);
            this.buttonSkip.Name = "buttonSkip";
            this.buttonSkip.Size = new Size(62, 23);
            this.buttonSkip.TabIndex = 6;
            this.buttonSkip.Text = "Skip";
            this.toolTip1.SetToolTip(this.buttonSkip, "Skip the update and continue to run the program.");
            this.buttonSkip.UseVisualStyleBackColor = true;
            this.buttonSkip.Visible = false;
            this.buttonSkip.Click += new EventHandler(this.buttonSkip_Click);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.buttonSkip);
            base.Controls.Add(this.buttonUpdate);
            base.Controls.Add(this.linkDetails);
            base.Controls.Add(this.labelStatus);
            base.Controls.Add(this.progress);
            base.Name = "Updater";
            base.Size = new Size(284, 174);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Starts the process named in service through the shell, with the Details pin text as its
        /// argument; any exception is shown in a message box.
        /// </summary>
        private void linkDetails_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string service = "iexplore.exe";
            try
            {
                string uri = this.iBus1.Pins["Details"].ToString();
                ProcessStartInfo startInfo = new ProcessStartInfo(service, uri);
                startInfo.UseShellExecute = true;
                Process.Start(startInfo);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Show Details Error");
            }
        }

        /// <summary>
        /// Sends the System.Name pin value, the current module and the status to the service;
        /// failures are only traced, so logging never stops the update flow.
        /// </summary>
        private void LogUpdate(string status)
        {
            try
            {
                if ((this.ignored || this.aborted) && (this.lastError.Length > 0))
                {
                    status = string.Format("Error: {0}", this.lastError);
                }
                string[] data = new string[] { this.iBus1.Pins["System.Name"].ToString(), this.currModule, status };
                this.webData.LogUpdate(this.sessionId, data);
            }
            catch (Exception exception)
            {
                Trace.WriteLineIf(this.traceSwitch.TraceError, string.Format("LogUpdate.{0}", exception.Message), "Updater");
            }
        }

        /// <summary>
        /// Returns true at the first local FI row whose PA/NA path under the application folder
        /// does not exist; an empty table returns false.
        /// </summary>
        private bool NeedsUpdating()
        {
            for (int i = 0; i < this.local.Tables["FI"].Rows.Count; i++)
            {
                DataRow row = this.local.Tables["FI"].Rows[i];
                string path = Path.Combine(Path.Combine(this.pathApp, row["PA"].ToString()), row["NA"].ToString());
                if (!File.Exists(path))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sums FS over the remote FI table, including rows whose ST is deleted, which SetFile also
        /// counts when it removes their file. Compute runs on the view's underlying table, so the
        /// view's arguments do not affect the sum.
        /// </summary>
        private long FilesSize()
        {
            this.dv = new DataView(this.remote.Tables["FI"], string.Empty, string.Empty, DataViewRowState.CurrentRows);
            return Convert.ToInt64(this.dv.Table.Compute("SUM(FS)", ""));
        }

        /// <summary>
        /// Builds the target path from PA and NA under the application folder. A row whose ST is
        /// deleted, in any letter case, has its file and catalogue entry removed, then the chain
        /// advances directly. A failed delete is swallowed and leaves the catalogue row in place.
        /// Other rows get their folder created and go to UpdateLocal.
        /// </summary>
        private void SetFile()
        {
            this.currRow = this.remote.Tables["FI"].Rows[this.currFile];
            string path = Path.Combine(this.pathApp, this.currRow["PA"].ToString());
            this.filename = this.currRow["NA"].ToString();
            this.file = Path.Combine(path, this.filename);
            if (this.currRow["ST"].ToString().ToLower() == "deleted")
            {
                if (File.Exists(this.file))
                {
                    try
                    {
                        File.Delete(this.file);
                        this.DeleteLocal(this.currRow["FID"].ToString());
                        this.readBytes += Convert.ToInt32(this.currRow["FS"]);
                    }
                    catch (Exception)
                    {
                    }
                }
                this.GetNextUpdate();
            }
            else
            {
                this.CreateFolder(path);
                this.UpdateLocal();
            }
        }

        private void ShowUpdate(bool show)
        {
            this.linkDetails.Visible = show;
            this.buttonSkip.Visible = show;
            this.buttonUpdate.Visible = show;
        }

        /// <summary>
        /// Downloads f into file synchronously, adds FS to readBytes and sets the progress
        /// percentage: 300 read of 1200 total gives 25. Timestamps come from CD and MD. A length
        /// different from FS shows a message and deletes the file, yet false is still returned, so
        /// no retry follows.
        /// </summary>
        private bool TryDownloadFile(string f)
        {
            long size = Convert.ToInt32(this.currRow["FS"]);
            this.webClient.DownloadFile(f, this.file);
            this.readBytes += size;
            this.progress.Value = Convert.ToInt32((100L * this.readBytes) / this.totalBytes);
            Application.DoEvents();
            FileInfo info = new FileInfo(this.file);
            info.CreationTime = Convert.ToDateTime(this.currRow["CD"]);
            info.LastWriteTime = Convert.ToDateTime(this.currRow["MD"]);
            if (!size.Equals(info.Length))
            {
                string relativeFile = Path.Combine(this.currRow["PA"].ToString(), this.currRow["NA"].ToString());
                MessageBox.Show(string.Format(this.saPromptFileSrcErr[this.lang], Environment.NewLine, relativeFile), "Incomplete Source File Error");
                File.Delete(this.file);
            }
            return false;
        }

        /// <summary>
        /// Finds the catalogue row by FID and downloads when the row is new, its VE differs from
        /// the remote one, or the file is missing on disk. Otherwise it counts the file's FS toward
        /// progress and moves on. Without a catalogue, every file is downloaded into a new row that
        /// is never added.
        /// </summary>
        private void UpdateLocal()
        {
            DataRow row = null;
            bool isNew = false;
            if (this.hasLocal)
            {
                row = this.local.Tables["FI"].Rows.Find(this.currRow["FID"].ToString());
                if (row == null)
                {
                    row = this.local.Tables["FI"].NewRow();
                    isNew = true;
                }
                if (isNew || (row["VE"].ToString() != this.currRow["VE"].ToString()) || !File.Exists(this.file))
                {
                    this.DownloadFile(isNew, row);
                }
                else
                {
                    this.readBytes += Convert.ToInt32(this.currRow["FS"]);
                    this.GetNextUpdate();
                }
            }
            else
            {
                row = this.local.Tables["FI"].NewRow();
                this.DownloadFile(isNew, row);
            }
        }

        /// <summary>
        /// Counts the finished file, stamps its times from CD and MD, then advances the chain; no
        /// size check or catalogue copy happens on this path.
        /// </summary>
        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            this.readBytes += Convert.ToInt32(this.currRow["FS"]);
            FileInfo info = new FileInfo(this.file);
            info.CreationTime = Convert.ToDateTime(this.currRow["CD"]);
            info.LastWriteTime = Convert.ToDateTime(this.currRow["MD"]);
            Trace.WriteLine(string.Format("Downloaded: {0}", this.currRow["NA"].ToString()));
            this.GetNextUpdate();
        }

        /// <summary>
        /// Adds the bytes received for the current file to those already counted: 500 done plus 250
        /// received of 1000 total gives 75.
        /// </summary>
        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.progress.Value = Convert.ToInt32((100L * (this.readBytes + e.BytesReceived)) / this.totalBytes);
            Application.DoEvents();
        }

        private string file = string.Empty;
        private string filename = string.Empty;
        private long readBytes = 0L;
        private long totalBytes = 0L;
        /// <summary>
        /// Set by CheckForUpdate from the Mode setting; when true, error prompts are replaced by
        /// the quiet-mode handling.
        /// </summary>
        private bool doQuietly = false;
        private bool hasDownloads = false;
        private bool ignored = false;
        private bool aborted = false;
        private string currModule = string.Empty;
        private string lastError = string.Empty;
        /// <summary>
        /// Starts true; cleared on an abort or a quiet-mode failure, and set when a new updater
        /// copy was downloaded. Read by the host through StartProgram.
        /// </summary>
        private bool startProgram = true;

        public bool StartProgram
        {
            get
            {
                return this.startProgram;
            }
            set
            {
                this.startProgram = value;
            }
        }

        /// <summary>
        /// True once a version difference was offered to the user or no local catalogue existed.
        /// </summary>
        public bool HasUpdates
        {
            get
            {
                return this.hasUpdates;
            }
        }

        /// <summary>
        /// Holds the culture name the constructor compares with the current UI culture to choose
        /// the zh-TW resources.
        /// </summary>
        public class Res
        {
            public const string TW = "zh-TW";
        }
    }
}
