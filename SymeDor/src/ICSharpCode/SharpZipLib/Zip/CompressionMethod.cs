/*
 * Lists zip entry compression methods; each value is the method code a zip entry records.
 */
namespace ICSharpCode.SharpZipLib.Zip
{
	public enum CompressionMethod
	{
		Stored = 0,
		Deflated = 8,
	}
}
