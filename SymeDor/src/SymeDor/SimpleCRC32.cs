using ICSharpCode.SharpZipLib.Checksum;

namespace SymeDor
{
    // The standard CRC-32 of a file's bytes, compared with the master file list's checksum column.
    public class SimpleCRC32
    {
        public uint DoCrc32(byte[] data)
        {
            Crc32 crc = new Crc32();
            crc.Update(data);
            return (uint)crc.Value;
        }
    }
}
