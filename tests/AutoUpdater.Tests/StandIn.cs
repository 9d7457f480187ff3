/*
 * Services used by the tests. Service starts the script-run web service once per test class in a
 * fresh temp folder and writes the module lists and files it serves. App builds a throwaway app
 * folder with a copied AutoUpdater.exe and a generated config, runs it under mono and reads back
 * what it installed. Screen finds windows by name and drives them through xdotool, and Shell runs
 * the external commands for all of them. Every folder lives under Root, which the Service
 * constructor wipes, so leftovers from earlier runs go too.
 */
namespace AutoUpdater.Tests
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// The stand-in web service (stubs/start-service.sh) serving a folder of its own on 127.0.0.1:1400.
    /// </summary>
    public class Service : IDisposable
    {
        /// <summary>
        /// Written into each App config unless a test passes another url.
        /// </summary>
        public const string Url = "http://localhost:1400/Main01030000/AutoUpdates0100.asmx";
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "AutoUpdater.Tests");
        public static readonly string Stubs = FindStubs(AppDomain.CurrentDomain.BaseDirectory);
        public readonly string Dir;

        public Service()
        {
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
            this.Dir = NewFolder();
            // Shell.Run reads the script's output to the end and waits for it to exit, and a
            // nonzero exit fails the fixture.
            Shell.Run(Path.Combine(Stubs, "start-service.sh"), this.Dir);
        }

        public static string NewFolder()
        {
            // A random name keeps the Service and App folders from clashing.
            return Directory.CreateDirectory(Path.Combine(Root, Path.GetRandomFileName())).FullName;
        }

        private static string FindStubs(string dir)
        {
            string stubs = Path.Combine(dir, "stubs");
            // Walks up from the test bin folder, e.g. from bin/Debug/ to bin and onward, until a
            // stubs folder exists; if no ancestor has one, the walk ends in an exception.
            return Directory.Exists(stubs) ? stubs : FindStubs(Path.GetDirectoryName(dir.TrimEnd('/')));
        }

        public void Publish(string module, string version, params ListedFile[] files)
        {
            // TP holds SE, a single row with the module version, and FI, one row per file keyed by
            // FID.
            DataSet ds = new DataSet("TP");
            ds.Tables.Add("SE").Columns.Add("VE");
            ds.Tables["SE"].Rows.Add(version);
            DataTable fi = ds.Tables.Add("FI");
            fi.PrimaryKey = new DataColumn[] { fi.Columns.Add("FID") };
            fi.Columns.Add("NA");
            fi.Columns.Add("PA");
            fi.Columns.Add("FS", typeof(long));
            fi.Columns.Add("ST");
            fi.Columns.Add("VE");
            fi.Columns.Add("CD", typeof(DateTime));
            fi.Columns.Add("MD", typeof(DateTime));
            // Republishing rewrites the list but leaves earlier cab files in this folder.
            string folder = Directory.CreateDirectory(Path.Combine(this.Dir, "xDB", "Files", module)).FullName;
            foreach (ListedFile f in files)
            {
                // An explicit Size wins, otherwise the content length, otherwise 0: "alpha" gives
                // 5, Size = 1 gives 1, and a deleted file with no content gives 0.
                long size = f.Size ?? (f.Content ?? string.Empty).Length;
                // Every row gets the same Created and Modified times, which tests compare against
                // ListedFile.Modified.
                fi.Rows.Add(f.Id, f.Name, f.Folder, size, f.Status, f.Version, ListedFile.Created, ListedFile.Modified);
                if (f.Content != null)
                {
                    File.WriteAllText(Path.Combine(folder, f.Id + ".cab"), f.Content);
                }
            }
            // The schema is written so the long and DateTime column types survive reading back.
            ds.WriteXml(Path.Combine(this.Dir, "xDB", module + ".xml"), XmlWriteMode.WriteSchema);
        }

        public string LastLog()
        {
            string[] lines = File.ReadAllLines(Path.Combine(this.Dir, "xDB", "Updates.log"));
            // An empty log makes this index -1 and throws.
            return lines[lines.Length - 1];
        }

        public void Dispose()
        {
            foreach (string pid in Directory.GetFiles(Path.Combine(this.Dir, ".service"), "*.pid"))
            {
                // check is false so an already exited process does not fail disposal.
                Shell.Run("kill", File.ReadAllText(pid).Trim(), false);
            }
        }
    }

    /// <summary>
    /// A file of a module's list; Content null: listed, but the service can't give it.
    /// </summary>
    public class ListedFile
    {
        public static readonly DateTime Created = new DateTime(2020, 1, 2, 3, 4, 5);
        public static readonly DateTime Modified = new DateTime(2021, 3, 4, 5, 6, 7);
        public string Id;
        public string Name;
        /// <summary>
        /// Becomes the PA column; an empty string puts the file in the app folder itself.
        /// </summary>
        public string Folder = "bin";
        public string Status = string.Empty;
        public string Version = "1";
        public string Content;
        public long? Size;
    }

    /// <summary>
    /// An app folder with the built AutoUpdater.exe, its own AutoUpdater.exe.config and a Startup
    /// program (started.sh) that leaves started.log.
    /// </summary>
    public class App : IDisposable
    {
        public readonly string Dir = Service.NewFolder();
        private Process process;

        public App(string module, string mode = "QuietOff", string startup = "started.sh", string url = Service.Url)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // The System.*.dll files from the test output are copied so the exe finds them beside
            // itself.
            foreach (string file in Directory.GetFiles(bin, "System.*.dll"))
            {
                File.Copy(file, this.PathOf(Path.GetFileName(file)));
            }
            File.Copy(Path.Combine(bin, "AutoUpdater.exe"), this.PathOf("AutoUpdater.exe"));
            // AutoUpdater_WebData_Data is the value Data's constructor assigns to Url; Code names
            // the module, and Mode and Startup pass the test's choices.
            File.WriteAllText(this.PathOf("AutoUpdater.exe.config"), string.Format(
                "<configuration><configSections><sectionGroup name='applicationSettings' type='System.Configuration.ApplicationSettingsGroup, System'>" +
                "<section name='AutoUpdater.Properties.Settings' type='System.Configuration.ClientSettingsSection, System'/></sectionGroup></configSections>" +
                "<applicationSettings><AutoUpdater.Properties.Settings>" +
                "<setting name='AutoUpdater_WebData_Data'><value>{0}</value></setting><setting name='Code'><value>{1}</value></setting>" +
                "<setting name='Mode'><value>{2}</value></setting><setting name='Startup'><value>{3}</value></setting>" +
                "</AutoUpdater.Properties.Settings></applicationSettings></configuration>", url, module, mode, startup));
            // Appends to started.log beside the script, whatever the working directory.
            File.WriteAllText(this.PathOf("started.sh"), "#!/bin/sh\necho started >> \"$(dirname \"$0\")/started.log\"\n");
            Shell.Run("chmod", "+x " + this.PathOf("started.sh"));
        }

        public string PathOf(string relative)
        {
            return Path.Combine(this.Dir, relative);
        }

        public string Read(string relative)
        {
            return File.ReadAllText(this.PathOf(relative));
        }

        public void Start()
        {
            // Cleared before each start so Started reports only this start; File.Delete does not
            // throw for a missing file.
            File.Delete(this.PathOf("started.log"));
            ProcessStartInfo info = new ProcessStartInfo("mono", "AutoUpdater.exe");
            info.UseShellExecute = false;
            info.WorkingDirectory = this.Dir;
            // English texts are needed because tests match English window titles.
            info.EnvironmentVariables["LANG"] = "en_US.UTF-8";
            // Stubs comes first so commands the app runs resolve to the scripts there.
            info.EnvironmentVariables["PATH"] = Service.Stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["IEXPLORE_LOG"] = this.PathOf("browser.log");
            this.process = Process.Start(info);
        }

        public void WaitForExit()
        {
            Assert.True(this.process.WaitForExit(30000), "AutoUpdater did not close");
        }

        public void Run()
        {
            this.Start();
            this.WaitForExit();
        }

        /// <summary>Whether the file is there, or comes within some seconds.</summary>
        public bool Has(string relative, int seconds)
        {
            // Polls every 100 ms, up to seconds × 10 tries; 5 seconds gives up to 50 tries, then
            // one last check.
            for (int i = 0; i < seconds * 10 && !File.Exists(this.PathOf(relative)); i++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(this.PathOf(relative));
        }

        /// <summary>Whether the last start started the Startup program; waits some seconds for it.</summary>
        public bool Started(int seconds = 5)
        {
            return this.Has("started.log", seconds);
        }

        public DataSet Installed()
        {
            DataSet ds = new DataSet();
            // The schema is read first so the typed columns and FI's primary key exist before the
            // data loads.
            ds.ReadXmlSchema(this.PathOf("Data/Installs.xsd"));
            ds.ReadXml(this.PathOf("Data/Installs.db"));
            return ds;
        }

        public string InstalledVersion()
        {
            return this.Installed().Tables["SE"].Rows[0]["VE"].ToString();
        }

        public void Dispose()
        {
            // Kills a process still running, such as one left at a prompt by a test that only
            // looked at it.
            if (!this.process.HasExited)
            {
                this.process.Kill();
            }
        }
    }

    /// <summary>
    /// The windows on the test's display (DISPLAY), found by their names and used with xdotool.
    /// </summary>
    public static class Screen
    {
        public static string[] Find(string name)
        {
            // Escapes regex characters and anchors the whole name, e.g. "View Details..." becomes
            // ^View Details\.\.\.$.
            string pattern = "^" + Regex.Replace(name, @"[.^$*+?()\[\]{}|\\]", @"\$&") + "$";
            // check is false because a search that finds nothing exits nonzero; the output has one
            // window id per line.
            return Shell.Run("xdotool", "search --onlyvisible --name \"" + pattern + "\"", false)
                .Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string WaitFor(string name)
        {
            // 300 tries 100 ms apart, about 30 seconds, and then the first id found is returned.
            for (int i = 0; i < 300; i++)
            {
                string[] found = Find(name);
                if (found.Length > 0)
                {
                    return found[0];
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("No window: " + name);
        }

        public static void Click(string name)
        {
            // Clicks 5 pixels in from the window's corner.
            Shell.Run("xdotool", "mousemove --window " + WaitFor(name) + " 5 5 click 1");
        }

        /// <summary>Answers a window by keys, as to its focused button (a message box focuses its second).</summary>
        public static void Answer(string title, string keys)
        {
            string window = WaitFor(title);
            // --sync waits for the focus to land so the keys go to this window.
            Shell.Run("xdotool", "windowfocus --sync " + window);
            Shell.Run("xdotool", "key " + keys);
            // Waits up to about 10 seconds for this window id to vanish, so a following box with
            // the same title is not mistaken for it; the loop does not fail if the window stays.
            for (int i = 0; i < 100 && Array.IndexOf(Find(title), window) >= 0; i++)
            {
                Thread.Sleep(100);
            }
        }
    }

    public static class Shell
    {
        public static string Run(string file, string arguments, bool check = true)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // With check true, a nonzero exit fails the test, and the command line is the
                // failure message.
                Assert.True(!check || p.ExitCode == 0, file + " " + arguments);
                return output;
            }
        }
    }
}
