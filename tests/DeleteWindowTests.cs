/*
 * Checks DeleteWindow's cleanup of a patched game folder. Only files named in neither the master
 * file list nor the no-delete list are offered and deleted. The dialog is skipped once
 * ALWAYSDELETE is saved or when nothing is left to offer. Each test builds a fresh temp folder and
 * holds a RegistryGuard, so its registry changes are rolled back.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SymeDor;
using Xunit;

namespace HorizonsTests
{
    public class DeleteWindowTests
    {
        // A game folder as a patch leaves it, loaded as HorizonsLauncher loads it: the folder is
        // the registry value Form1 writes, ending in '\'.
        private static void LayOut(string dir)
        {
            Directory.CreateDirectory(Path.Combine(dir, "version_info"));
            Directory.CreateDirectory(Path.Combine(dir, "data"));
            // The master list writes data\Map.dat with a backslash and other letter case than
            // data/map.dat on disk; the test still expects that file to count as listed.
            File.WriteAllText(Path.Combine(dir, "version_info", "master_file_list"), "VERSION=1\r\ngame.bin<8<0<0\r\ndata\\Map.dat<8<0<0\r\n");
            // ClientPrefs.def is also one of the names the window protects by itself.
            File.WriteAllText(Path.Combine(dir, "version_info", "no_delete_list"), "keep.cfg\r\nClientPrefs.def\r\n");
            foreach (string name in new[] { "game.bin", "data/map.dat", "keep.cfg", "ClientPrefs.def", "old.bin" })
            {
                File.WriteAllText(Path.Combine(dir, name), name);
            }
        }

        private static DeleteWindow Load(string dir)
        {
            DeleteWindow window = new DeleteWindow();
            // The folder ends in '\', like the registry value, and versionpath is taken relative
            // to it.
            window.masterFilePathAbs = dir + "\\";
            window.MasterFileList = "master_file_list";
            window.versionpath = @"version_info\";
            // LoadList is an event handler and is called here directly, with a null sender and
            // null args.
            window.LoadList(null, null);
            return window;
        }

        [Fact]
        public void OnlyFilesNeitherListedNorProtectedAreOfferedAndDeleted()
        {
            using (RegistryGuard registry = new RegistryGuard())
            {
                registry.Set("ALWAYSDELETE", "NO");
                string dir = Files.TempDir();
                LayOut(dir);
                DeleteWindow window = Load(dir);

                // Only file names are compared, so the form of the folder the window shows does
                // not matter.
                Assert.Equal(new[] { "old.bin" }, ((ListBox)Ui.Get(window, "ListOfFiles")).Items.Cast<string>().Select(Path.GetFileName));
                Assert.True(window.ShowWindow());
                window.DoDelete();

                Assert.False(File.Exists(Path.Combine(dir, "old.bin")));
                foreach (string kept in new[] { "game.bin", "data/map.dat", "keep.cfg", "ClientPrefs.def", "version_info/master_file_list", "version_info/no_delete_list" })
                {
                    Assert.True(File.Exists(Path.Combine(dir, kept)), kept);
                }
                window.Dispose();

                // Without the no-delete list nothing is offered, rather than every file.
                File.Delete(Path.Combine(dir, "version_info", "no_delete_list"));
                Assert.Empty(((ListBox)Ui.Get(Load(dir), "ListOfFiles")).Items);
            }
        }

        [Fact]
        public void TheDialogIsSkippedWhenAlwaysDeleteIsChosenOrNothingIsListed()
        {
            using (RegistryGuard registry = new RegistryGuard())
            {
                registry.Set("ALWAYSDELETE", "NO");
                string dir = Files.TempDir();
                LayOut(dir);
                DeleteWindow window = Load(dir);
                ((CheckBox)Ui.Get(window, "chkboxSave")).Checked = true;
                window.DoDelete();
                Assert.Equal("YES", registry.Read(RegistryGuard.Key, "ALWAYSDELETE"));
                string other = Files.TempDir();
                LayOut(other);
                // other still has old.bin to offer, so this false comes from the saved YES and not
                // from an empty list.
                Assert.False(Load(other).ShowWindow());

                registry.Set("ALWAYSDELETE", "NO");
                // With ALWAYSDELETE back at NO, dir still gives false because the earlier DoDelete
                // left nothing in it to list.
                Assert.False(Load(dir).ShowWindow());
            }
        }
    }
}
