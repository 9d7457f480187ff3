/*
 * Runs the updater window. It builds an iBus whose "Host.Action" pin is bound to HostAction, hands
 * the bus to the Updater control, and on load starts an update check with the configured code. The
 * form and the Updater control exchange data through pins. When "Host.Action" is set to "continue"
 * or "autoupdater2", HostAction launches the matching program from the application folder and ends
 * this process. Three views (progress panel, Updater control, error panel) fill the window, and
 * visibility decides which one shows. The exit handlers kill the process rather than closing the
 * form.
 */
namespace AutoUpdater
{
    using AutoUpdater.IC.iBus0200;
    using AutoUpdater.Properties;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Resources;
    using System.Threading;
    using System.Windows.Forms;

    public class FormMain : Form
    {
        private const string csErrCode = "Load Error: {0}";
        private const string csErrLogin = "Login failed!";
        private const string csErrParams = "Missing parameters";
        private const string csErrStart = "Error: {0}";
        private const string csErrVer = "Need to get new version";
        private const string csLogin = "簽到";
        private const string csOk = "確定 &S";
        private const string csCancel = "取消 &C";
        private const string csReSave = "儲存設定 &R";
        private const string csTitle = "更改資料庫設定";
        private string access = string.Empty;
        private IContainer components = null;
        private bool closeNow = false;
        private AppContextType appContext = AppContextType.Inactive;
        private string mode = string.Empty;
        private System.Drawing.Size formSize;
        private System.Windows.Forms.Button buttonExit;
        /// <summary>
        /// Guards StartProgram so that the target is launched at most once.
        /// </summary>
        private bool notStarted = true;
        private IC.iBus0200.iBus iBus1;
        private System.Windows.Forms.Label labelError;
        private System.Windows.Forms.Label labelStatus;
        private string lastError = string.Empty;
        private string hostLang = string.Empty;
        private string pathApp;
        private System.Windows.Forms.Panel panelError;
        private System.Windows.Forms.ProgressBar progressBar1;
        private Settings settings;
        private string[] args;
        private ComponentResourceManager resources;
        private System.Windows.Forms.Panel panelProgress;
        /// <summary>
        /// Tracks whether HideForm or ShowForm ran last; the notify click handler uses it to
        /// toggle.
        /// </summary>
        private bool isFormHidden = false;
        private System.Windows.Forms.ImageList imageList1;
        protected TraceSwitch traceSwitch;
        private Updater updater;
        private int _iWorkspaceWidth = 0;
        private int _iWorkspaceHeight = 0;

        /// <summary>
        /// Order matters here. The bus and its Host.Action signal must exist before anything can
        /// set that pin. InitializeComponent creates the updater that WireUp needs. Reading
        /// Pins["System.Name"] creates that pin with the machine and user names joined by a dot,
        /// for example "PC01.user1".
        /// </summary>
        public FormMain(string[] args)
        {
            this.traceSwitch = new TraceSwitch("App", "AutoUpdater");
            this.hostLang = Thread.CurrentThread.CurrentUICulture.Name;
            // Only the exact culture name "zh-TW" selects the ResourcesZhTW resources; every other
            // culture uses the default resources.
            if (this.hostLang == Res.TW)
            {
                this.resources = new ComponentResourceManager(typeof(ResourcesZhTW));
            }
            else
            {
                this.resources = new ComponentResourceManager(typeof(Properties.Resources));
            }
            this.iBus1 = new IC.iBus0200.iBus();
            this.iBus1.Pins.Add("Host.Action", string.Empty).Signals.Add("HostAction", new PinCollection.Pin.SignalCollection.Signal.FireSignal(this.HostAction));
            this.iBus1.Pins["System.Name"].Value = string.Format("{0}.{1}", Environment.MachineName, Environment.UserName);
            this.InitializeComponent();
            this.mode = Settings.Default.Mode;
            if (args.Length > 0)
            {
                if (args[0].ToLower().Contains("/createconfig"))
                {
                }
            }
            this.updater.WireUp(this.iBus1);
            this.pathApp = AppDomain.CurrentDomain.BaseDirectory;
        }

        private void buttonExit_Click(object sender, EventArgs e)
        {
            this.CloseForm();
        }

        /// <summary>
        /// Sets closeNow and then kills this process, so no FormClosing handler runs and no code
        /// after this call executes.
        /// </summary>
        private void CloseForm()
        {
            this.closeNow = true;
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Builds a details link from the configured web-service address by swapping ".asmx" for
        /// ".aspx". For example, under zh-TW with code X, ".../Data.asmx" becomes
        /// ".../Data.aspx?Lang=zh-TW&amp;Code=X". The link is written to the "Details" pin before
        /// the check starts. Exceptions from CheckForUpdate propagate to FormMain_Load.
        /// </summary>
        private void DoUpdate(string code, string p, string u)
        {
            string tempLink = Settings.Default.AutoUpdater_WebData_Data.Replace(".asmx", ".aspx");
            this.panelProgress.Visible = false;
            this.updater.Visible = true;
            this.iBus1.Pins["Details"].Value = string.Format("{0}?Lang={1}&Code={2}", tempLink, this.hostLang, code);
            this.updater.CheckForUpdate(code);
        }

        private void fcmNotifyExit_Click(object sender, EventArgs e)
        {
            this.CloseForm();
        }

        private void fcmNotifyRestore_Click(object sender, EventArgs e)
        {
            this.ShowForm();
        }

        private void fniNotify_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (this.isFormHidden)
                {
                    this.ShowForm();
                }
                else
                {
                    this.HideForm();
                }
            }
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!this.closeNow && !Environment.HasShutdownStarted && !this.isFormHidden)
            {
            }
        }

        /// <summary>
        /// Show and DoEvents paint the progress panel before the update check runs on this same
        /// thread. The TopMost flag set in InitializeComponent is dropped once the window is up.
        /// Errors from DoUpdate switch the form to the error panel. The progress panel is hidden
        /// after DoUpdate returns, whether it succeeded or not.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            this.appContext = AppContextType.Active;
            this.panelProgress.Visible = true;
            Show();
            Application.DoEvents();
            TopMost = false;
            string p = string.Empty;
            string u = string.Empty;
            try
            {
                this.DoUpdate(Properties.Settings.Default.Code, p, u);
            }
            catch (Exception ex)
            {
                ShowError(string.Format(csErrCode, ex.Message));
            }
            this.panelProgress.Visible = false;
        }

        private void FormMain_Resize(object sender, EventArgs e)
        {
            try
            {
                this.formSize = this.Size;
            }
            catch (Exception)
            {
            }
        }

        public void HideForm()
        {
            this.isFormHidden = true;
            this.Hide();
        }

        /// <summary>
        /// Called through the Host.Action signal, with the pin name as its argument. The value is
        /// compared in lower case. "continue" starts the Startup program from settings,
        /// "autoupdater2" starts AutoUpdater2.exe, and any other value does nothing.
        /// System.IsClosing is set to true first, because a successful start kills this process.
        /// </summary>
        private void HostAction(string pin)
        {
            string val = this.iBus1.Pins[pin].ToString();
            Trace.WriteLineIf(this.traceSwitch.TraceInfo, val, "AutoUpdater");
            string action = val.ToLower();
            if (val != null)
            {
                if (!(action == "continue"))
                {
                    if (action != "autoupdater2")
                    {
                        return;
                    }
                }
                else
                {
                    this.iBus1.Pins["System.IsClosing"].Value = true;
                    this.StartProgram(Settings.Default.Startup);
                    return;
                }
                this.iBus1.Pins["System.IsClosing"].Value = true;
                this.StartProgram("AutoUpdater2.exe");
            }
        }

        /// <summary>
        /// The three full-window views share the same client area. The other methods show one at a
        /// time by setting Visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.panelError = new Panel();
            this.buttonExit = new Button();
            this.labelError = new Label();
            this.panelProgress = new Panel();
            this.labelStatus = new Label();
            this.progressBar1 = new ProgressBar();
            this.updater = new AutoUpdater.Updater();
            this.panelError.SuspendLayout();
            this.panelProgress.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = (System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream"));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "cab.ico");
            this.imageList1.Images.SetKeyName(1, "users.ico");
            // 
            // panelError
            // 
            this.panelError.Controls.Add(this.buttonExit);
            this.panelError.Controls.Add(this.labelError);
            this.panelError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelError.Location = new System.Drawing.Point(0, 0);
            this.panelError.Name = "panelError";
            this.panelError.Size = new System.Drawing.Size(364, 181);
            this.panelError.TabIndex = 4;
            this.panelError.Visible = false;
            // 
            // buttonExit
            // 
            this.buttonExit.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.buttonExit.Location = new System.Drawing.Point(144, 146);
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new System.Drawing.Size(75, 23);
            this.buttonExit.TabIndex = 1;
            this.buttonExit.Text = "確定";
            this.buttonExit.UseVisualStyleBackColor = true;
            this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
            // 
            // labelError
            // 
            this.labelError.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.labelError.Location = new System.Drawing.Point(13, 13);
            this.labelError.Name = "labelError";
            this.labelError.Size = new System.Drawing.Size(337, 127);
            this.labelError.TabIndex = 0;
            // 
            // panelProgress
            // 
            this.panelProgress.Controls.Add(this.labelStatus);
            this.panelProgress.Controls.Add(this.progressBar1);
            this.panelProgress.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelProgress.Location = new System.Drawing.Point(0, 0);
            this.panelProgress.Name = "panelProgress";
            this.panelProgress.Size = new System.Drawing.Size(364, 181);
            this.panelProgress.TabIndex = 7;
            this.panelProgress.Visible = false;
            //
            // labelStatus
            // 
            this.labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.labelStatus.Location = new System.Drawing.Point(13, 13);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(340, 87);
            this.labelStatus.TabIndex = 1;
            this.labelStatus.Text = "Signing in...";
            //
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(11, 115);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(341, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 0;
            // 
            // updater
            // 
            this.updater.Dock = System.Windows.Forms.DockStyle.Fill;
            this.updater.Location = new System.Drawing.Point(0, 0);
            this.updater.Name = "updater";
            this.updater.Size = new System.Drawing.Size(364, 181);
            this.updater.StartProgram = true;
            this.updater.TabIndex = 2;
            this.updater.Visible = false;
            // 
            // FormMain
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(364, 181);
            this.Controls.Add(this.panelError);
            this.Controls.Add(this.updater);
            this.Controls.Add(this.panelProgress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(290, 206);
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Auto Updater";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.panelError.ResumeLayout(false);
            this.panelProgress.ResumeLayout(false);
            this.ResumeLayout(false);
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
        /// Restores a minimized window after showing it, so a form that was minimized comes back at
        /// normal size.
        /// </summary>
        public void ShowForm()
        {
            this.isFormHidden = false;
            this.Show();
            Application.DoEvents();
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.WindowState = FormWindowState.Normal;
            }
        }

        /// <summary>
        /// Switches to the error panel and sets closeNow. The form stays open until the exit button
        /// kills the process.
        /// </summary>
        private void ShowError(string error)
        {
            this.updater.Visible = false;
            this.panelProgress.Visible = false;
            this.panelError.Visible = true;
            this.labelError.Text = error;
            this.closeNow = true;
        }

        /// <summary>
        /// Launches only when file is non-empty and the updater allows starting a program;
        /// otherwise the process ends at once. A missing file shows the localized not-found message
        /// with the full path and leaves the form open. The launched program receives access as its
        /// arguments, which this class never changes from empty. If Process.Start throws, a message
        /// box appears and the process keeps running.
        /// </summary>
        private void StartProgram(string file)
        {
            try
            {
                if ((file.Length > 0) && this.updater.StartProgram)
                {
                    string _app = Path.Combine(this.pathApp, file);
                    Trace.WriteLineIf(this.traceSwitch.TraceInfo, _app, "AutoUpdater");
                    if (File.Exists(_app))
                    {
                        if (this.notStarted)
                        {
                            Process.Start(_app, this.access);
                            this.notStarted = false;
                            Trace.WriteLineIf(this.traceSwitch.TraceInfo, "Started", "AutoUpdater");
                        }
                        this.CloseForm();
                        Trace.WriteLineIf(this.traceSwitch.TraceInfo, "Closed", "AutoUpdater");
                    }
                    else
                    {
                        this.updater.Visible = false;
                        this.panelProgress.Visible = false;
                        this.panelError.Visible = true;
                        this.labelError.Text = string.Format(this.resources.GetString("ErrFileNotfound"), _app);
                    }
                }
                else
                {
                    this.CloseForm();
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(string.Format(csErrStart, exception.Message), this.resources.GetString("ErrTitle"));
            }
        }

        public class Res
        {
            /// <summary>
            /// The UI culture name that the constructor compares against.
            /// </summary>
            public const string TW = "zh-TW";
        }

        /// <summary>
        /// Only Active is assigned in this class, in FormMain_Load.
        /// </summary>
        private enum AppContextType
        {
            Active,
            Inactive,
            Shutdown
        }
    }
}
