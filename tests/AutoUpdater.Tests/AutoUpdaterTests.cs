/*
 * Runs AutoUpdater.exe under mono end to end. Each test publishes module versions through the
 * shared Service fixture, builds a fresh App folder, then runs or starts the process and drives
 * its windows with Screen. It then checks the files on disk, the installed Data/Installs.db, the
 * service's last log line, and whether the Startup program left started.log. Asked is the common
 * setup for tests that need the update prompt. Each test uses its own module name because one
 * Service and one xDB folder serve the whole class.
 */
namespace AutoUpdater.Tests
{
    using System;
    using System.Data;
    using System.IO;
    using Xunit;

    /// <summary>
    /// What AutoUpdater does, each run as a user runs it: mono AutoUpdater.exe in its own app folder,
    /// against the stand-in web service, its windows used through xdotool.
    /// </summary>
    public class AutoUpdaterTests : IClassFixture<Service>
    {
        /// <summary>
        /// Screen matches window names whole, so this must be the message box title exactly.
        /// </summary>
        private const string UnableToConnect = "Unable to connect to the web service...";
        /// <summary>
        /// Same path as Service.Url but on another port, so every call fails and the tests using it
        /// expect the unreachable behaviour.
        /// </summary>
        private const string Closed = "http://localhost:1401/Main01030000/AutoUpdates0100.asmx";
        private readonly Service service;

        public AutoUpdaterTests(Service service)
        {
            this.service = service;
        }

        /// <summary>
        /// For example, Listed("a", "alpha") gives a.txt in the default bin folder, version "1",
        /// and a listed size of 5 taken from the content length.
        /// </summary>
        private static ListedFile Listed(string id, string content, string version = "1")
        {
            return new ListedFile { Id = id, Name = id + ".txt", Content = content, Version = version };
        }

        /// <summary>Installs version 1.0 of the module, publishes 2.0 and starts the app, which asks.</summary>
        private App Asked(string module, ListedFile[] first, params ListedFile[] second)
        {
            App app = new App(module);
            this.service.Publish(module, "1.0", first);
            // The first Run must finish before 2.0 is published, so 1.0 is what gets installed.
            app.Run();
            this.service.Publish(module, "2.0", second);
            // Planted before the second start so the leftover test can check it was removed; the
            // other callers just carry it along.
            File.WriteAllText(app.PathOf("AutoUpdater2.exe"), "left over");
            app.Start();
            // Returns only once the prompt window exists, so callers can click its buttons at
            // once.
            Screen.WaitFor("A new update is available.");
            return app;
        }

        [Fact]
        public void StartOpensTheWindowAndDeletesALeftoverAutoUpdater2()
        {
            using (App app = this.Asked("Leftover", new[] { Listed("a", "alpha") }, Listed("a", "ALPHA", "2")))
            {
                Screen.WaitFor("Auto Updater");
                Assert.False(File.Exists(app.PathOf("AutoUpdater2.exe")));
            }
        }

        [Fact]
        public void FirstInstallDownloadsTheListWithItsDatesAndStartsTheProgram()
        {
            // Folder is set to empty so b.dat lands in the app folder itself rather than bin,
            // which is what the check on b.dat reads.
            this.service.Publish("FirstInstall", "1.0", Listed("a", "alpha"), new ListedFile { Id = "b", Name = "b.dat", Folder = string.Empty, Content = "beta" });
            using (App app = new App("FirstInstall"))
            {
                app.Run();
                Assert.Equal("alpha", app.Read("bin/a.txt"));
                Assert.Equal("beta", app.Read("b.dat"));
                // The downloaded file must carry the listed MD time, not the time of download.
                Assert.Equal(ListedFile.Modified, File.GetLastWriteTime(app.PathOf("bin/a.txt")));
                Assert.Equal("1.0", app.InstalledVersion());
                Assert.True(app.Started());
            }
        }

        [Fact]
        public void UpToDateDownloadsOnlyAMissingFile()
        {
            this.service.Publish("UpToDate", "1.0", Listed("a", "alpha"), Listed("b", "beta"));
            using (App app = new App("UpToDate"))
            {
                app.Run();
                // Same version on the second run: the deleted a.txt is expected back, while the
                // locally edited b.txt must be kept.
                File.Delete(app.PathOf("bin/a.txt"));
                File.WriteAllText(app.PathOf("bin/b.txt"), "local");
                app.Run();
                Assert.Equal("alpha", app.Read("bin/a.txt"));
                Assert.Equal("local", app.Read("bin/b.txt"));
                Assert.True(app.Started());
            }
        }

        [Fact]
        public void NewVersionAsksWithDetailsSkipAndUpdate()
        {
            using (App app = this.Asked("Asking", new[] { Listed("a", "alpha") }, Listed("a", "ALPHA", "2")))
            {
                Assert.Single(Screen.Find("View Details..."));
                Assert.Single(Screen.Find("Skip"));
                Assert.Single(Screen.Find("Update"));
                // Nothing is downloaded before a button is pressed, so a.txt still holds the 1.0
                // content.
                Assert.Equal("alpha", app.Read("bin/a.txt"));
            }
        }

        [Fact]
        public void UpdateDownloadsWhatChangedAndRemovesDeletedFiles()
        {
            ListedFile[] first = { Listed("a", "alpha"), Listed("b", "beta"), Listed("d", "delta") };
            // a has a new version, so it is expected to be fetched. b changes content but keeps
            // version "1", so it is expected to stay "beta". c is new, and d is listed as deleted
            // with no content.
            ListedFile[] second = { Listed("a", "ALPHA", "2"), Listed("b", "BETA"), Listed("c", "gamma"), new ListedFile { Id = "d", Name = "d.txt", Status = "deleted" } };
            using (App app = this.Asked("Changed", first, second))
            {
                Screen.Click("Update");
                app.WaitForExit();
                Assert.Equal("ALPHA", app.Read("bin/a.txt"));
                Assert.Equal("beta", app.Read("bin/b.txt"));
                Assert.Equal("gamma", app.Read("bin/c.txt"));
                Assert.False(File.Exists(app.PathOf("bin/d.txt")));
                DataSet installed = app.Installed();
                Assert.Equal("2.0", installed.Tables["SE"].Rows[0]["VE"]);
                // Rows.Find works here because the table has a primary key, so a null result means
                // d's row is gone.
                Assert.Null(installed.Tables["FI"].Rows.Find("d"));
                // Log lines are tab-separated and end with the module code and the outcome.
                Assert.EndsWith("\tChanged\tOK", this.service.LastLog());
                Assert.True(app.Started());
            }
        }

        [Fact]
        public void SkipLogsAndStartsTheProgramWithoutDownloading()
        {
            using (App app = this.Asked("Skipping", new[] { Listed("a", "alpha") }, Listed("a", "ALPHA", "2")))
            {
                Screen.Click("Skip");
                app.WaitForExit();
                Assert.Equal("alpha", app.Read("bin/a.txt"));
                Assert.Equal("1.0", app.InstalledVersion());
                Assert.EndsWith("\tSkipping\tSkipped", this.service.LastLog());
                Assert.True(app.Started());
            }
        }

        [Fact]
        public void ViewDetailsOpensTheBrowserAtTheServicePage()
        {
            using (App app = this.Asked("Details", new[] { Listed("a", "alpha") }, Listed("a", "ALPHA", "2")))
            {
                Screen.Click("View Details...");
                // App.Start points IEXPLORE_LOG at browser.log and puts Stubs first on PATH, so
                // the browser launch is recorded there; this waits up to 10 seconds for it.
                Assert.True(app.Has("browser.log", 10));
                // The expected address carries the en-US language set through LANG in App.Start
                // and the module as Code.
                Assert.Equal("http://localhost:1400/Main01030000/AutoUpdates0100.aspx?Lang=en-US&Code=Details", app.Read("browser.log").Trim());
            }
        }

        [Fact]
        public void QuietModeUpdatesWithoutAskingAndClosesWhenUnreachable()
        {
            this.service.Publish("Quiet", "1.0", Listed("a", "alpha"));
            using (App app = new App("Quiet", "quiet"))
            {
                app.Run();
                this.service.Publish("Quiet", "2.0", Listed("a", "ALPHA", "2"));
                app.Run();
                Assert.Equal("ALPHA", app.Read("bin/a.txt"));
                Assert.Equal("2.0", app.InstalledVersion());
                Assert.True(app.Started());
            }
            // A second app in quiet mode against Closed must close by itself within Run's 30
            // seconds and must not start the program.
            using (App app = new App("Quiet", "quiet", url: Closed))
            {
                app.Run();
                Assert.False(app.Started());
            }
        }

        [Fact]
        public void UnreachableServiceAsksAbortRetryIgnore()
        {
            using (App app = new App("Unreachable", url: Closed))
            {
                app.Start();
                // The box focuses its second button, Retry, so shift+Tab moves to Abort: the app
                // exits without starting the program.
                Screen.Answer(UnableToConnect, "shift+Tab space");
                app.WaitForExit();
                Assert.False(app.Started());
                app.Start();
                // Retry gives a new box with the same title; Tab from Retry reaches Ignore, after
                // which the program is expected to start.
                Screen.Answer(UnableToConnect, "space");
                Screen.Answer(UnableToConnect, "Tab space");
                app.WaitForExit();
                Assert.True(app.Started());
            }
        }

        [Fact]
        public void DownloadErrorKeepsTheOldVersionAndLogsTheError()
        {
            // e has no Content, so no cab is written for it, and its listed size is 1.
            ListedFile[] second = { Listed("a", "ALPHA", "2"), new ListedFile { Id = "e", Name = "e.txt", Size = 1 } };
            using (App app = this.Asked("DownloadError", new[] { Listed("a", "alpha") }, second))
            {
                Screen.Click("Update");
                // shift+Tab space presses the error box's first button.
                Screen.Answer("Download Error", "shift+Tab space");
                app.WaitForExit();
                Assert.Equal("1.0", app.InstalledVersion());
                Assert.Contains("\tDownloadError\tError: Unable to download: e.txt", this.service.LastLog());
            }
            // Sets the list back to 1.0 so the new app folder installs the old version first;
            // quiet mode must then log the same error without any window.
            this.service.Publish("DownloadError", "1.0", Listed("a", "alpha"));
            using (App app = new App("DownloadError", "quiet"))
            {
                app.Run();
                this.service.Publish("DownloadError", "2.0", second);
                app.Run();
                Assert.Equal("1.0", app.InstalledVersion());
                Assert.Contains("\tDownloadError\tError: Unable to download: e.txt", this.service.LastLog());
            }
        }

        [Fact]
        public void SizeCheckWarnsOfAnIncompleteFileAndFetchesItOnceItIsWhole()
        {
            // The cab holds 4 characters but the list says 5, so the size check is expected to
            // fail while the program still starts.
            this.service.Publish("SizeCheck", "1.0", new ListedFile { Id = "a", Name = "a.txt", Content = "alph", Size = 5 });
            using (App app = new App("SizeCheck"))
            {
                app.Start();
                Screen.Answer("Incomplete Source File Error", "space");
                app.WaitForExit();
                Assert.True(app.Started());
                // Same version, now with the full content; the next Run is expected to fetch a,
                // which was never written.
                this.service.Publish("SizeCheck", "1.0", Listed("a", "alpha"));
                app.Run();
                Assert.Equal("alpha", app.Read("bin/a.txt"));
            }
        }

        [Fact]
        public void SelfUpdateReplacesTheUpdaterOnceAndGoesOn()
        {
            // Served from the Files root rather than a module folder, the place the self-update is
            // looked for.
            string served = Path.Combine(this.service.Dir, "xDB", "Files", "AutoUpdater.exe");
            DateTime newer = DateTime.Today.AddDays(-1);
            this.service.Publish("SelfUpdate", "1.0", Listed("a", "alpha"));
            using (App app = new App("SelfUpdate"))
            {
                try
                {
                    File.Copy(app.PathOf("AutoUpdater.exe"), served);
                    File.SetLastWriteTime(served, newer);
                    // The local copy is dated one day before the served one, so the served copy
                    // counts as newer.
                    File.SetLastWriteTime(app.PathOf("AutoUpdater.exe"), newer.AddDays(-1));
                    app.Start();
                    // Waits 30 seconds instead of the default 5, since this run also replaces the
                    // exe.
                    Assert.True(app.Started(30));
                    Assert.False(File.Exists(app.PathOf("AutoUpdater2.exe")));
                    // The local exe taking the served file's time shows it was replaced.
                    Assert.Equal(newer, File.GetLastWriteTime(app.PathOf("AutoUpdater.exe")));
                    Assert.Equal("alpha", app.Read("bin/a.txt"));
                }
                finally
                {
                    // Removed so later tests sharing this Service do not self-update.
                    File.Delete(served);
                    for (int i = 0; i < 3; i++)
                    {
                        // The pattern matches both AutoUpdater.exe and AutoUpdater2.exe. check is
                        // false because pkill fails when nothing matches, and three passes a
                        // second apart catch processes that start late.
                        Shell.Run("pkill", "-f \"AutoUpdater2?\\.exe\"", false);
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
        }

        [Fact]
        public void MissingStartupShowsTheErrorPanelWhoseButtonCloses()
        {
            this.service.Publish("MissingStartup", "1.0", Listed("a", "alpha"));
            using (App app = new App("MissingStartup", startup: "missing.exe"))
            {
                app.Start();
                // The error text carries the full path of the Startup program.
                Screen.WaitFor("File not found: " + app.PathOf("missing.exe"));
                Screen.Answer("Auto Updater", "space");
                app.WaitForExit();
            }
            using (App app = new App("MissingStartup", startup: string.Empty))
            {
                // With an empty Startup, Run only requires the process to exit within 30 seconds.
                app.Run();
            }
        }
    }
}
