/*
 * Unpacks one downloaded compressed file through ZipFile.UnZip, stamps the extracted file with the
 * given time, then removes the archive.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;
namespace SymeDor
{
	public class threadUnzip
	{
        public string RelPath;
        public string LocPath;
        public DateTime fileTime;
        public string compressedExt = ".auc";
        		
		public threadUnzip()
		{
		}
		public threadUnzip(string aRelPath,string aLocPath, DateTime afileTime)
		{
			RelPath=aRelPath;
			LocPath=aLocPath;
			fileTime=afileTime;
		}
		public bool UncompressAndDelete()
		{
			ZipFile extractFile = new ZipFile();
			bool unzipFailed = !extractFile.UnZip(LocPath);
			if (!unzipFailed)
			{
				// The time is set on LocPath with compressedExt stripped, so x.dat.auc becomes
				// x.dat.
				System.IO.File.SetLastWriteTime(LocPath.Substring(0,LocPath.Length-compressedExt.Length),fileTime);
			}
			// The archive is deleted whether or not extraction succeeded.
			System.IO.File.Delete(LocPath);
			return !unzipFailed;
		}
	}
}
