/*
 * Starts the updater once it has settled which copy of the executable is current. The application
 * folder can hold AutoUpdater.exe and AutoUpdater2.exe; FormMain launches the latter when the
 * Host.Action pin reads "autoupdater2". Running as AutoUpdater2, the program stops any AutoUpdater
 * process, copies itself over AutoUpdater.exe when its own file is newer, starts AutoUpdater.exe
 * and shows no window. Running under any other process name, it stops and deletes AutoUpdater2.exe
 * if that file is present, then opens FormMain.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace AutoUpdater
{
    static class Program
    {
        private class Res
        {
            public const string AppProcess = "AutoUpdater";
            public const string AppFile = "AutoUpdater.exe";

            public const string NewProcess = "AutoUpdater2";
            public const string NewFile = "AutoUpdater2.exe";

            /// <summary>
            /// Caps the attempts in both the kill-and-copy loop and the kill-and-delete loop. With
            /// a one-second wait per attempt, each loop waits roughly 100 seconds at most.
            /// </summary>
            public const int MaxReTries = 100;
        }

        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                // FormMain runs only in the main copy; the AutoUpdater2 copy exits here after
                // launching AutoUpdater.exe. Any exception from either step is discarded and the
                // process ends.
                if (isNewestVersion())
                {
                    Application.Run(new FormMain(args));
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 檢查更新程式是否為最新版
        /// 如果是AutoUpdater2.exe則複製AutoUpdater2.exe到AutoUpdater.exe
        /// 並啟動AutoUpdater.exe
        /// 如果是AutoUpdater.exe則刪除AutoUpdater2.exe檔案
        /// </summary>
        private static bool isNewestVersion()
        {
            int reTries = 0;
            bool needStartAU = false;
            bool inProcess = true;

            try
            {
                string path = AppDomain.CurrentDomain.BaseDirectory;
                string thisProcess = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                string newFile = System.IO.Path.Combine(path, Res.NewFile);
                string thisFile = System.IO.Path.Combine(path, Res.AppFile);
                // Process names are compared case-sensitively and carry no .exe extension.
                if (thisProcess.Equals(Res.NewProcess))
                {
                    System.Diagnostics.Trace.WriteLine("[AutoUpdate2]");
                    System.Diagnostics.Trace.Write("-Copying to AutoUpdate.exe...");
                    if (File.Exists(thisFile))
                    {
                        // Copies only when AutoUpdater2.exe was written later than
                        // AutoUpdater.exe; otherwise it goes straight to starting the existing
                        // AutoUpdater.exe.
                        if (System.IO.File.GetLastWriteTime(newFile) > System.IO.File.GetLastWriteTime(thisFile))
                        {
                            inProcess = true;
                            // The test reTries++ < MaxReTries allows attempts 1 through 100. Each
                            // attempt kills at most the first AutoUpdater process found, waits one
                            // second for its file to be released, and then overwrites the file. A
                            // failed copy is logged and retried after another second.
                            while (inProcess && reTries++ < Res.MaxReTries)
                            {
                                try
                                {
                                    System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(Res.AppProcess); // AutoUpdater
                                    if (processes.Length > 0)
                                    {
                                        processes[0].Kill();
                                        System.Diagnostics.Trace.WriteLine("-Stopped AutoUpdate Process");
                                    }
                                    processes = null;
                                    Thread.Sleep(1000);
                                    File.Copy(newFile, thisFile, true);
                                    System.Diagnostics.Trace.WriteLine("-Copied ok");
                                    inProcess = false;
                                }
                                catch (Exception ex)
                                {
                                    System.Diagnostics.Trace.WriteLine(ex.Message);
                                    Thread.Sleep(1000);
                                }
                            }
                        }
                    }
                    else
                    {
                        File.Copy(newFile, thisFile, true);
                        System.Diagnostics.Trace.WriteLine("-Copied ok");
                    }

                    // AutoUpdater.exe is started even when no copy was made or when every attempt
                    // failed.
                    StartSetup(thisFile);
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("[AutoUpdate]");
                    // Set before the cleanup, so the form still opens if AutoUpdater2.exe cannot
                    // be deleted or if a later exception is shown in the message box below.
                    needStartAU = true;
                    if (File.Exists(newFile))
                    {
                        inProcess = true;
                        System.Diagnostics.Trace.Write("-Deleting to AutoUpdate2.exe...");
                        while (inProcess && reTries++ < Res.MaxReTries)
                        {
                            try
                            {
                                // Uses the same retry scheme as the copy loop, but the extra
                                // one-second wait here happens only after a process was killed.
                                System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(Res.NewProcess); // AutoUpdater2
                                if (processes.Length > 0)
                                {
                                    processes[0].Kill();
                                    System.Diagnostics.Trace.Write("-Stopped AutoUpdater2 Process");
                                    Thread.Sleep(1000);
                                }
                                File.Delete(newFile);
                                System.Diagnostics.Trace.WriteLine("-Deleted ok");
                                inProcess = false;
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.WriteLine(ex.Message);
                                Thread.Sleep(1000);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error starting AutoUpdate");
            }
            return needStartAU;
        }
        /// <summary>
        /// Launches the file through ProcessStartInfo. A failure is shown in a message box and is
        /// not rethrown.
        /// </summary>
        private static void StartSetup(string file)
        {
            try
            {
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(file);
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Start AutoUpdate Error");
            }
        }
    }
}
