/*
 * Checks end to end that a patch from a local FTP server is followed by the game starting with the
 * launcher's settings as its command line. The game is a shell script that records its arguments
 * in a file, and the test pumps messages until that file has content, for up to 20 seconds.
 */
using System;
using System.IO;
using SymeDor;
using Xunit;

namespace HorizonsTests
{
    public class GameStartTests
    {
        [Fact]
        public void AfterThePatchTheGameStartsWithItsCommandLine()
        {
            string dir = Files.TempDir();
            string arguments = Path.Combine(dir, "arguments.txt");
            // The library's default game is the debug build, horizons-int.exe.
            Files.WriteScript(Path.Combine(dir, "Horizons", "horizons-int.exe"), "echo \"$@\" > \"" + arguments + "\"");
            string path = Environment.GetEnvironmentVariable("PATH");
            // Puts the stubs folder ahead of the rest of PATH, so commands the launcher starts are
            // looked up there first.
            Environment.SetEnvironmentVariable("PATH", Files.StubsDir() + ":" + path);
            try
            {
                using (RegistryGuard registry = new RegistryGuard())
                using (FtpServer server = new FtpServer())
                {
                    Patcher.LayOut(server.Root, "", "horizons-int.exe\r\n");
                    // The unnamed value holds the game folder, written with a Windows separator.
                    registry.Set("", dir + @"\Horizons");
                    HorizonsLauncher launcher = new HorizonsLauncher();
                    launcher.SetSyncURL(server.Url);
                    launcher.SetHorizonsDirectory("live");
                    launcher.SetLaunchType("weblaunch_standard");
                    launcher.SetUsername("player");
                    launcher.SetPassword("secret");
                    launcher.SetWorldName("order");
                    launcher.SetBioteID("7");
                    launcher.SetAuthServerIP("127.0.0.1:47101");
                    launcher.SetPublicKey("ABCDEF");
                    launcher.SetCharacterName("hero");
                    launcher.SetFacility("live");
                    Patcher.Run(launcher);
                }
                Assert.True(Ui.PumpUntil(() => File.Exists(arguments) && new FileInfo(arguments).Length > 0, 20), "the game did not start");
                // None of the setters here sets 80; the launcher supplies it between the biote ID
                // and the auth server.
                Assert.Equal("weblaunch_standard player secret order 7 80 127.0.0.1:47101 ABCDEF hero live", File.ReadAllText(arguments).Trim());
            }
            finally
            {
                // PATH is restored even when an assertion fails.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
