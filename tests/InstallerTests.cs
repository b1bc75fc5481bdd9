/*
 * Drives the installer window Form1 through a guarded registry: each install test points
 * InstallDirectory at a fresh temp folder, writes a caspol.bat that leaves marker files as it runs
 * (or writes none), shows the form, and pumps messages until a success box or a cancel warning
 * appears. Dialogs are found and answered by title through Ui and Answerer, and private members
 * are reached by name. The last test checks the tip and picture rotation without showing the
 * window.
 */
using System;
using System.IO;
using System.Windows.Forms;
using installHorizons;
using Xunit;

namespace HorizonsTests
{
    public class InstallerTests
    {
        [Fact]
        public void OpeningTheInstallerInstallsIntoHorizonsAndRunsCaspol()
        {
            using (RegistryGuard registry = new RegistryGuard())
            {
                string dir = Files.TempDir();
                // Here the value ends in a separator and in the next test it doesn't; the key
                // checked below must still hold dir\Horizons with a single separator.
                registry.Set("InstallDirectory", dir + @"\");
                // The script creates caspol.done only after sleeping a second, so finding that
                // file when the success box shows proves the installer waited for the script to
                // end.
                Files.WriteScript(Path.Combine(dir, "Horizons", "Install", "caspol.bat"), "sleep 1; touch \"" + dir + "/caspol.done\"");
                string shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Start Horizons.lnk");
                // Deleted first so the text read below comes from this run's shortcut.
                File.Delete(shortcut);

                Form1 form = new Form1();
                form.Show();
                Form box = Ui.WaitForForm("Installation Successful");
                Assert.True(File.Exists(Path.Combine(dir, "caspol.done")), "the box showed before caspol.bat ended");
                Ui.Answer(box, DialogResult.OK);

                // The default value under RegistryGuard.Key must name the Horizons subfolder of
                // the chosen directory.
                Assert.Equal(dir + @"\Horizons", registry.Read(RegistryGuard.Key, ""));
                Assert.True(Directory.Exists(Path.Combine(dir, "Horizons")));
                string link = File.ReadAllText(shortcut);
                Assert.Contains("URL=https://play.example", link);
                Assert.Contains(@"\Horizons\horizons.exe", link);

                // Close after a finished install: no warning, and the window goes.
                Ui.Call(form, "btnCancelNor_Click", null, EventArgs.Empty);
                Assert.True(Ui.PumpUntil(() => !form.Visible, 10));
                Assert.Null(Ui.FindForm("Installation Cancelled."));
            }
        }

        [Fact]
        public void ClosingDuringTheInstallWarns()
        {
            using (RegistryGuard registry = new RegistryGuard())
            {
                string dir = Files.TempDir();
                registry.Set("InstallDirectory", dir);
                // The script marks its start, then loops until the test writes the stop file,
                // holding the install unfinished for the cancel click.
                Files.WriteScript(Path.Combine(dir, "Horizons", "Install", "caspol.bat"),
                    "touch \"" + dir + "/started\"; while [ ! -f \"" + dir + "/stop\" ]; do sleep 0.1; done");

                Form1 form = new Form1();
                form.Show();
                // The click waits for the start marker so it lands while caspol.bat is still
                // running.
                Assert.True(Ui.PumpUntil(() => File.Exists(Path.Combine(dir, "started"))));
                using (Answerer warnings = new Answerer("Installation Cancelled.", DialogResult.OK))
                {
                    Ui.Call(form, "btnCancelNor_Click", null, EventArgs.Empty);
                    // One DoEvents lets the warning box appear and be answered before the script
                    // is released.
                    Application.DoEvents();
                    File.WriteAllText(Path.Combine(dir, "stop"), "");
                    Assert.True(warnings.Count > 0, "no warning that the install had not finished");
                }
                Assert.False((bool)Ui.Get(form, "complete"));
                Assert.Null(Ui.FindForm("Installation Successful"));
            }
        }

        [Fact]
        public void AnInstallWhoseScriptCannotRunIsNotReportedAsDone()
        {
            using (RegistryGuard registry = new RegistryGuard())
            using (Answerer warnings = new Answerer("Installation Cancelled.", DialogResult.OK))
            {
                // No caspol.bat is written; the Answerer is already in place before Show because
                // the warning can come as soon as the install starts.
                registry.Set("InstallDirectory", Files.TempDir());
                Form1 form = new Form1();
                form.Show();
                Assert.True(Ui.PumpUntil(() => warnings.Count > 0, 20), "no warning that caspol.bat did not run");
                Assert.False((bool)Ui.Get(form, "complete"));
                Assert.Null(Ui.FindForm("Installation Successful"));
                // complete is still false, so closing warns again; disposing and pumping inside
                // the Answerer's scope gets that warning answered here.
                form.Dispose();
                Application.DoEvents();
            }
        }

        [Fact]
        public void EveryRotationIndexHasATipAndAnImage()
        {
            Form1 form = new Form1();
            Ui.Call(form, "setTips");
            string[] tips = (string[])Ui.Get(form, "tips");
            PictureBox picture = (PictureBox)Ui.Get(form, "pb1");
            for (int index = 1; index <= 31; index++)
            {
                // Clearing the image first proves setBox itself loads one for each index from 1
                // through 31.
                picture.Image = null;
                Ui.Call(form, "setBox", index);
                Assert.NotNull(picture.Image);
                Assert.False(string.IsNullOrEmpty(tips[index]));
            }
            // Closing warns unless the install finished; it also ends the message loop (Application.Exit),
            // whose quit message is taken here, not by a later test.
            Ui.Set(form, "complete", true);
            form.Dispose();
            Application.DoEvents();
        }
    }
}
