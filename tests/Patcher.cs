using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Checksum;
using SymeDor;
using Xunit;

namespace HorizonsTests
{
    // Drives HorizonsLauncher as Form1's Patch button does, against a patch server folder.
    static class Patcher
    {
        public static readonly long RemoteTime = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc).ToFileTimeUtc();

        // The setters that Form1's Patch button calls, with the test's server.
        public static HorizonsLauncher AsForm1Does(string url)
        {
            HorizonsLauncher launcher = new HorizonsLauncher();
            launcher.SetLaunchType("weblaunch_standard");
            launcher.SetUsername("none");
            launcher.SetPassword("none");
            launcher.SetWorldName("order");
            launcher.SetBioteID("0");
            launcher.SetPort("0");
            launcher.SetAuthServerIP("127.0.0.1:47101");
            launcher.SetPublicKey("0602003934");
            launcher.LaunchDebugVersion(false);
            launcher.SetCustomerSupportEmail("none");
            launcher.SetSyncURL(url);
            launcher.SetHorizonsDirectory("live");
            launcher.DoFullUpdate(true);
            launcher.DoMultiThread(false);
            launcher.SetCharacterName("none");
            launcher.LaunchGame(false);
            return launcher;
        }

        // Setup, RunGame, then messages pumped until AllDone, and the patcher quit as Form1 does.
        // Returns every status line the window showed. The delete dialog is answered Cancel, the
        // boxes OK, and once the status cancelOn shows, onStatus runs (by default the window's
        // Cancel is clicked).
        public static List<string> Run(HorizonsLauncher launcher, string cancelOn = null, Action onStatus = null)
        {
            List<string> statuses = new List<string>();
            using (new Answerer("Delete Old Files", DialogResult.Cancel))
            using (new Answerer("Horizons Launcher Error", DialogResult.OK))
            {
                Assert.True(launcher.IsPatcherInstalled() && launcher.IsGameInstalled());
                launcher.Setup();
                Form window = (Form)Ui.Get(launcher, "NewLaunch");
                foreach (string name in new[] { "lblStatus1", "lblStatus2" })
                {
                    Control label = window.Controls[name];
                    label.TextChanged += delegate
                    {
                        statuses.Add(label.Text);
                        if (label.Text == cancelOn)
                        {
                            (onStatus ?? (() => Ui.Call(window, "btnCancel_Click", null, EventArgs.Empty)))();
                        }
                    };
                }
                Application.DoEvents();
                launcher.RunGame();
                Assert.True(Ui.PumpUntil(() => launcher.AllDone, 120), "the patch did not end");
                Thread worker = (Thread)Ui.Get(launcher, "oThread");
                Assert.True(Ui.PumpUntil(() => !worker.IsAlive, 30));
                launcher.quitLauncher();
                Application.DoEvents();
            }
            return statuses;
        }

        // Lays out a patch server: live/version_info with the master list (path<size<time<crc),
        // its checksum and the two lists, and each file served plain, or only zipped as .auc.
        public static void LayOut(string root, string noUpdateList, string noDeleteList, params Served[] files)
        {
            string live = Path.Combine(root, "live");
            StringBuilder master = new StringBuilder("VERSION=1\r\n");
            foreach (Served file in files)
            {
                string path = Path.Combine(live, file.Path.Replace('\\', '/'));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (file.Zipped)
                {
                    ZipTests.WriteZip(path + ".auc", Path.GetFileName(path), file.Content);
                }
                else
                {
                    File.WriteAllBytes(path, file.Content);
                }
                master.AppendFormat("{0}<{1}<{2}<{3}\r\n", file.Path, file.Content.Length, RemoteTime, Crc(file.Listed ?? file.Content).ToString("X8"));
            }
            Directory.CreateDirectory(Path.Combine(live, "version_info"));
            File.WriteAllText(Path.Combine(live, "version_info", "master_file_list"), master.ToString());
            File.WriteAllText(Path.Combine(live, "version_info", "master_file_list_checksum"), Crc(Encoding.ASCII.GetBytes(master.ToString())).ToString("X8") + "\r\n");
            File.WriteAllText(Path.Combine(live, "version_info", "no_update_list"), noUpdateList);
            File.WriteAllText(Path.Combine(live, "version_info", "no_delete_list"), noDeleteList);
        }

        public static uint Crc(byte[] data)
        {
            Crc32 crc = new Crc32();
            crc.Update(data);
            return (uint)crc.Value;
        }
    }

    class Served
    {
        public string Path;
        public byte[] Content;
        public bool Zipped;
        // The bytes whose CRC32 the master list gives, when not the served ones.
        public byte[] Listed;

        public Served(string path, string content, bool zipped = false, string listed = null)
        {
            Path = path;
            Content = Encoding.ASCII.GetBytes(content);
            Zipped = zipped;
            Listed = listed == null ? null : Encoding.ASCII.GetBytes(listed);
        }
    }
}
