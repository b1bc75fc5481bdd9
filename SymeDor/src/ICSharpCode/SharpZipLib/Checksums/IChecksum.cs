/*
 * Declares a checksum contract: reset it, feed bytes singly or in ranges, then read Value.
 */
namespace ICSharpCode.SharpZipLib.Checksums
{
	public interface IChecksum
	{
		long Value
		{
			get;
		}
		void Reset();
		void Update(int bval);
		void Update(byte[] buffer);
		void Update(byte[] buf, int off, int len);
	}
}
