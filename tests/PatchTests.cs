/*
 * Checks what one patch run leaves behind and the rules that stop or fail a patch. PatchRun builds
 * a local FTP server whose master list covers plain, zipped, wrong-sized, protected, CRC-matched
 * and outside-the-folder entries, seeds local files with shifted times, runs the launcher once
 * through Patcher, and stores the statuses, window position, leftover queue and failure flag;
 * xUnit shares that single run with every PatchTests test. PatchGuardTests instead patches afresh,
 * mostly through its Patch helper, and checks the message or flag that ended each run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using SymeDor;
using Xunit;

namespace HorizonsTests
{
    // One patch run against a local FTP server; the tests below check what it left.
    public class PatchRun : IDisposable
    {
        /// <summary>
        /// The game folder is Dir's Horizons child, so a path climbing one level out of the game
        /// lands directly in Dir.
        /// </summary>
        public readonly string Dir = Files.TempDir();
        public readonly string Game;
        public readonly List<string> Statuses;
        /// <summary>
        /// These are all filled in the constructor, before the registry guard restores the registry
        /// and the server stops, so the tests read only stored values and files.
        /// </summary>
        public readonly object FailedFlag;
        public readonly int QueueLeft;
        public readonly System.Drawing.Point Position;

        public PatchRun()
        {
            Game = Path.Combine(Dir, "Horizons");
            using (RegistryGuard registry = new RegistryGuard())
            using (FtpServer server = new FtpServer())
            {
                // keep.cfg is on the no-update list. samecrc.bin serves SERVER but lists the CRC32
                // of client, so a local client of the same six bytes matches the list, while
                // othercrc.bin lists its served bytes and so differs from the local copy.
                Patcher.LayOut(server.Root, "keep.cfg\r\n", "",
                    new Served(@"data\plain.bin", "served plain"),
                    new Served(@"data\packed.bin", "served only zipped", zipped: true),
                    new Served("wrongsize.bin", "the longer server copy"),
                    new Served("keep.cfg", "server settings"),
                    new Served(@"launcher\patcher.dll", "the server's patcher"),
                    new Served("samecrc.bin", "SERVER", listed: "client"),
                    new Served("othercrc.bin", "server"),
                    new Served("hoursoff.bin", "server"),
                    new Served(@"..\outside.bin", "outside"));
                // The listed ..\outside.bin resolves from live to the server root, where this copy
                // sits.
                File.WriteAllText(Path.Combine(server.Root, "outside.bin"), "outside");
                // Five bytes against the listed 22, so size alone calls for replacement.
                Local("wrongsize.bin", "short");
                Local("keep.cfg", "mine");
                // Its size differs from the served copy, so only the protected-name list keeps it.
                Local("launcher/patcher.dll", "running");
                Local("samecrc.bin", "client");
                Local("othercrc.bin", "client");
                // Two hours off instead of the default half hour, with content that differs from
                // the listed CRC.
                Local("hoursoff.bin", "client", -120);
                // The default value names the game folder; AltDisplayX and AltDisplayY should
                // place the patch window at 40,30.
                registry.Set("", Dir + @"\Horizons");
                registry.Set("AltDisplayX", "40");
                registry.Set("AltDisplayY", "30");

                HorizonsLauncher launcher = Patcher.AsForm1Does(server.Url);
                Statuses = Patcher.Run(launcher);
                update window = (update)Ui.Get(launcher, "NewLaunch");
                Position = window.Location;
                // An empty download list means every queued file was handled.
                QueueLeft = ((System.Windows.Forms.ListBox)Ui.Get(window, "lbDownload")).Items.Count;
                // Null here means the run did not mark itself failed.
                FailedFlag = registry.Read(RegistryGuard.Key + @"\version", "failed_full_update");
            }
        }

        // A local file whose time differs from the list's (by half an hour unless given), so its
        // CRC32 is checked.
        private void Local(string name, string content, int minutes = -30)
        {
            string path = Path.Combine(Game, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            File.SetLastWriteTimeUtc(path, DateTime.FromFileTimeUtc(Patcher.RemoteTime).AddMinutes(minutes));
        }

        public string Read(string name)
        {
            return File.ReadAllText(Path.Combine(Game, name));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// xUnit builds one PatchRun for this class, so every test inspects the same finished run and
    /// none should change the game folder.
    /// </summary>
    public class PatchTests : IClassFixture<PatchRun>
    {
        private PatchRun run;

        public PatchTests(PatchRun run)
        {
            this.run = run;
        }

        [Fact]
        public void PatchFetchesTheListsAndTheFilesThroughTheWindow()
        {
            Assert.Equal("served plain", run.Read("data/plain.bin"));
            Assert.True(File.Exists(Path.Combine(run.Game, "version_info", "master_file_list")));
            Assert.Contains("Logging in, please wait...", run.Statuses);
            // For data\plain.bin the status shows the folder as ...\ and ends in a space; the text
            // must match exactly.
            Assert.Contains("Now Downloading\n...\\plain.bin ", run.Statuses);
            Assert.Equal(0, run.QueueLeft);
            Assert.Equal(new System.Drawing.Point(40, 30), run.Position);
            Assert.Null(run.FailedFlag);
        }

        [Fact]
        public void AFileServedOnlyZippedIsUnpacked()
        {
            Assert.Equal("served only zipped", run.Read("data/packed.bin"));
            // The .auc archive must be gone once unpacked.
            Assert.False(File.Exists(Path.Combine(run.Game, "data", "packed.bin.auc")));
        }

        [Fact]
        public void ALocalFileOfTheWrongSizeIsReplaced()
        {
            Assert.Equal("the longer server copy", run.Read("wrongsize.bin"));
        }

        [Fact]
        public void NamesOnTheNoUpdateListAreLeftAlone()
        {
            Assert.Equal("mine", run.Read("keep.cfg"));
            // launcher\ is one of the names the patcher adds to the server's list.
            Assert.Equal("running", run.Read("launcher/patcher.dll"));
        }

        [Fact]
        public void SameSizeIsKeptWhenTheCrcMatchesAndFetchedWhenItDiffers()
        {
            // Same six bytes, a time half an hour off, and a CRC32 equal to the listed one for
            // client, so the local copy stays.
            Assert.Equal("client", run.Read("samecrc.bin"));
            Assert.Equal("server", run.Read("othercrc.bin"));
            Assert.Equal("server", run.Read("hoursoff.bin"));
        }

        [Fact]
        public void APathLeavingTheGameFolderIsRefused()
        {
            // Resolved from Game, ..\outside.bin would be Dir\outside.bin; its absence shows the
            // entry was not written.
            Assert.False(File.Exists(Path.Combine(run.Dir, "outside.bin")));
        }
    }
}

namespace HorizonsTests
{
    // The rules that stop or fail a patch, most leaving their message in the window, and the
    // server folders it is given.
    public class PatchGuardTests
    {
        /// <summary>
        /// Patches a fresh folder named folder under a temp root against a server holding only
        /// plain.bin, optionally with the master list removed. arrange changes the launcher or
        /// registry after Form1's setters and before Run, and cancelOn is passed on so the window's
        /// Cancel is clicked when that status shows. Every caller expects plain.bin never to
        /// arrive.
        /// </summary>
        private static List<string> Patch(string folder, string cancelOn, Action<HorizonsLauncher, RegistryGuard> arrange, bool masterList = true)
        {
            string dir = Files.TempDir();
            using (RegistryGuard registry = new RegistryGuard())
            using (FtpServer server = new FtpServer())
            {
                Patcher.LayOut(server.Root, "", "", new Served("plain.bin", "served plain"));
                if (!masterList)
                {
                    File.Delete(Path.Combine(server.Root, "live", "version_info", "master_file_list"));
                }
                registry.Set("", dir + @"\" + folder);
                Directory.CreateDirectory(Path.Combine(dir, folder));
                HorizonsLauncher launcher = Patcher.AsForm1Does(server.Url);
                arrange(launcher, registry);
                List<string> statuses = Patcher.Run(launcher, cancelOn);
                Assert.False(File.Exists(Path.Combine(dir, folder, "plain.bin")));
                return statuses;
            }
        }

        [Fact]
        public void CancelInTheWindowEndsThePatch()
        {
            // Cancel is clicked at the login status, before any download.
            List<string> statuses = Patch("Horizons", "Logging in, please wait...", delegate { });
            Assert.Contains("Artifact Update was canceled by the user.", statuses);
        }

        [Fact]
        public void TheNoPatchSwitchSkipsThePatch()
        {
            // NoPatch goes in the version subkey, not at RegistryGuard.Key itself.
            List<string> statuses = Patch("Horizons", null, (launcher, registry) => registry.Set("NoPatch", "1", RegistryGuard.Key + @"\version"));
            Assert.Contains("Patching has been disabled by a NoPatch registry entry.", statuses);
        }

        [Fact]
        public void AGameFolderNotNamedHorizonsIsRefused()
        {
            string message = "Horizons needs to be installed to a subfolder named \\Horizons for the updating software to work correctly.\nPlease reinstall Horizons, preferably using the default installation location.";
            // A folder named Games instead of Horizons; the message doubles as cancelOn, so Cancel
            // is clicked once it shows.
            Assert.Contains(message, Patch("Games", message, delegate { }));
        }

        [Fact]
        public void TooLittleFreeDiskSpaceStopsThePatch()
        {
            string message = "There isn't enough free disk space to patch and/or run the game. \nPlease free up some disk space and try updating again.";
            // Asks for int.MaxValue as the minimum free space, which the test expects the disk to
            // lack.
            Assert.Contains(message, Patch("Horizons", message, (launcher, registry) => launcher.SetMinDiskFreeSpace(int.MaxValue)));
        }

        [Fact]
        public void AMissingMasterListFailsThePatch()
        {
            // Only the master list is removed; its checksum and the two other lists stay on the
            // server.
            Assert.Contains("Couldn't open the master file list", Patch("Horizons", null, delegate { }, false));
        }

        [Fact]
        public void AServerLostDuringTheDownloadsFailsThePatch()
        {
            using (RegistryGuard registry = new RegistryGuard())
            using (FtpServer server = new FtpServer())
            {
                string dir = Files.TempDir();
                Patcher.LayOut(server.Root, "", "", new Served("plain.bin", "served plain"));
                registry.Set("", dir + @"\Horizons");
                HorizonsLauncher launcher = Patcher.AsForm1Does(server.Url);
                launcher.DoMultiThread(true);
                // The library's threaded download; the server goes as the first download starts.
                Patcher.Run(launcher, "Now Downloading\nplain.bin.auc ", server.Dispose);
                // The lost server should leave Failed under failed_full_update, read while the
                // guard still holds the registry.
                Assert.Equal("Failed", registry.Read(RegistryGuard.Key + @"\version", "failed_full_update"));
            }
        }

        [Fact]
        public void TheServerFoldersAreGivenTheirSeparators()
        {
            HorizonsLauncher launcher = new HorizonsLauncher();
            // Remote folders get a leading and trailing / with \ turned to /, so live\patch
            // becomes /live/patch/; the version folder goes the other way, /version_info/ becoming
            // version_info\.
            launcher.SetHorizonsDirectory(@"live\patch");
            launcher.SetHorizonsVersionDirectory("/version_info/");
            Assert.Equal("/live/patch/", Ui.Get(launcher, "remoteHorizonsDirectory"));
            Assert.Equal(@"version_info\", Ui.Get(launcher, "versionDirectory"));
        }

        [Fact]
        public void ASecondPatcherIsRefused()
        {
            string message = "Only one instance of Horizons Patcher may be running at a time.\nPlease let the previous instance of Horizons Patcher finish before trying to update again.";
            bool created;
            // The test takes the named mutex itself, owned from creation, so the launcher finds a
            // patcher already running.
            using (Mutex running = new Mutex(true, "Launcher-7B6F06A0-00D2-49a3-9D42-1201819A3FD3", out created))
            {
                Assert.Contains(message, Patch("Horizons", message, delegate { }));
                running.ReleaseMutex();
            }
            // The refused launcher keeps its handle on the mutex, which would refuse later runs too.
            FieldInfo kept = typeof(HorizonsLauncher).GetField("patcherMutex", BindingFlags.NonPublic | BindingFlags.Static);
            ((Mutex)kept.GetValue(null)).Close();
            kept.SetValue(null, null);
        }
    }
}
