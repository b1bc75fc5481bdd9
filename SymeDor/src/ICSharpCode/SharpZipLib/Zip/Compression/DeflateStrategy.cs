/*
 * Lists the three deflate strategy choices, with fixed integer values 0 to 2.
 */
namespace ICSharpCode.SharpZipLib.Zip.Compression
{
	public enum DeflateStrategy
	{
		Default = 0,
		Filtered = 1,
		HuffmanOnly = 2,
	}
}
