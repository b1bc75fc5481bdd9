/*
 * Checks the SymeDor zip helpers: a SetZip then UnZip round trip, threadUnzip unpacking an .auc
 * beside itself with a given time and deleting it, UnZip creating nested folders and refusing an
 * entry that climbs out of the archive's folder, and SetZip throwing on a missing source. WriteZip
 * builds the single-entry archives used here and by Patcher.LayOut.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using SymeDor;
using Xunit;

namespace HorizonsTests
{
    public class ZipTests
    {
        [Fact]
        public void SetZipThenUnZipGivesTheSameBytes()
        {
            string dir = Files.TempDir();
            // A seeded Random gives the same 50000 bytes on every run.
            byte[] content = new byte[50000];
            new Random(7).NextBytes(content);
            File.WriteAllBytes(Path.Combine(dir, "source.bin"), content);

            SymeDor.ZipFile zip = new SymeDor.ZipFile();
            zip.SetZip(Path.Combine(dir, "source.bin"), Path.Combine(dir, "source.zip"), 9, 4096);
            // UnZip writes the entry into the archive's own folder, here dir.
            Assert.True(zip.UnZip(Path.Combine(dir, "source.zip")));

            // SetZip names its one entry "ZippedFile".
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(dir, "ZippedFile")));
        }

        [Fact]
        public void UncompressAndDeleteUnpacksTheAucWithTheGivenTime()
        {
            string dir = Files.TempDir();
            string auc = Path.Combine(dir, "data.bin.auc");
            WriteZip(auc, "data.bin", new byte[] { 1, 2, 3 });
            DateTime time = new DateTime(2020, 5, 6, 7, 8, 9);

            // The first argument is a relative name, the second the real path; the output lands
            // beside the .auc with that suffix dropped.
            Assert.True(new threadUnzip(@"data\data.bin.auc", auc, time).UncompressAndDelete());

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(dir, "data.bin")));
            // The given time has no kind and is compared with the local write time.
            Assert.Equal(time, File.GetLastWriteTime(Path.Combine(dir, "data.bin")));
            Assert.False(File.Exists(auc));
        }

        [Fact]
        public void UnZipCreatesTheFoldersOfItsEntries()
        {
            string dir = Files.TempDir();
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(Path.Combine(dir, "tree.zip"))))
            {
                // Only sub/ is an explicit folder entry; sub/inner appears just in the file's
                // path, so UnZip must create it.
                zip.PutNextEntry(new ZipEntry("sub/"));
                zip.PutNextEntry(new ZipEntry("sub/inner/data.bin"));
                zip.Write(new byte[] { 4 }, 0, 1);
            }

            Assert.True(new SymeDor.ZipFile().UnZip(Path.Combine(dir, "tree.zip")));
            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(Path.Combine(dir, "sub", "inner", "data.bin")));
        }

        [Fact]
        public void UnZipRefusesAnEntryOutsideTheFolder()
        {
            string dir = Files.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "inner"));
            // The entry name climbs one level from inner into dir.
            WriteZip(Path.Combine(dir, "inner", "evil.zip"), "../escaped.bin", new byte[] { 9 });

            Assert.False(new SymeDor.ZipFile().UnZip(Path.Combine(dir, "inner", "evil.zip")));
            // UnZip reports failure and writes nothing outside inner.
            Assert.False(File.Exists(Path.Combine(dir, "escaped.bin")));
        }

        [Fact]
        public void SetZipOfAMissingFileThrows()
        {
            string dir = Files.TempDir();
            Assert.Throws<FileNotFoundException>(() =>
                new SymeDor.ZipFile().SetZip(Path.Combine(dir, "missing.bin"), Path.Combine(dir, "out.zip"), 9, 4096));
        }

        internal static void WriteZip(string path, string entryName, byte[] content)
        {
            // Disposing the ZipOutputStream finishes the archive and closes the file it wraps.
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
            {
                zip.PutNextEntry(new ZipEntry(entryName));
                zip.Write(content, 0, content.Length);
            }
        }
    }
}
