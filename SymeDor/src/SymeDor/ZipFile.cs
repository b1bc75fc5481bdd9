/*
 * Uses SharpZipLib streams to compress one file into a single-entry zip archive, and to extract
 * every entry of an archive into the archive's own folder. SetZip copies the source into a
 * ZipOutputStream in BlockSize chunks. UnZip reads entries from a ZipInputStream in 2048-byte
 * chunks and checks each target path with IsInsideFolder before it creates any directory or file.
 * UnZip reports failure by returning false rather than throwing.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Checksums;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace SymeDor
{
	public class ZipFile
	{
		public ZipFile()
		{}
		
		/// <summary/>
		/// Usage zip.SetZip (FileToZip , ZipFileName , CompressionLevel )
		public void SetZip(string FileToZip , string ZipedFile , int CompressionLevel , int BlockSize) 
		{
			// This check runs before File.Create, so a missing source leaves no empty archive
			// behind.
			if (! File.Exists(FileToZip)) 
			{
				throw new FileNotFoundException("The specified file " + FileToZip + " could not be found. Zipping aborderd");
			}

			FileStream StreamToZip = new FileStream(FileToZip, FileMode.Open , FileAccess.Read);

			FileStream ZipFile = File.Create(ZipedFile);
			ZipOutputStream ZipStream = new ZipOutputStream(ZipFile);
			// The entry name is fixed, so the archive does not record the source file's own name.
			ZipEntry ZipEntry = new ZipEntry("ZippedFile");
        		ZipStream.PutNextEntry(ZipEntry);
			ZipStream.SetLevel(CompressionLevel); 
			//9 = Best compression

			byte[] buffer = new byte[BlockSize];
			// The first chunk is written outside the loop; for an empty source Read returns 0, the
			// write is empty and the loop is skipped.
			int size = StreamToZip.Read(buffer, 0, buffer.Length);
			ZipStream.Write(buffer, 0, size);
			try 
			{
				// Loops until the running count reaches the stream length; for example, 10000
				// bytes with BlockSize 4096 is written as 4096, then 4096 and 1808 inside the
				// loop.
				while (size < StreamToZip.Length) 
				{
					int sizeRead = StreamToZip.Read(buffer, 0, buffer.Length);
					ZipStream.Write(buffer, 0, sizeRead);
					size += sizeRead;
				}
			}
			catch(Exception ex) 
			{
				StreamToZip.Close();
				ZipFile.Close();
				throw ex;
			}
			ZipStream.Finish();
			ZipStream.Close();
			StreamToZip.Close();
		}

		/// <summary/>
		/// Usage zip.UnZip (FileToUnZip )
		/// <returns/> true if successful else false if an exception occurred
		public bool UnZip(string FileToUnZip) 
		{
            // Stays false unless at least one entry is read, so an empty or entry-less archive
            // yields false.
            bool succeeded=false;
			FileStream Writefile = null;
			ZipInputStream unzip = new ZipInputStream(File.OpenRead(FileToUnZip));
			try
			{
				System.IO.FileInfo file = new System.IO.FileInfo(FileToUnZip);
				if (file.Length > 0)
				{
					ZipEntry entry;
					while ((entry = unzip.GetNextEntry()) != null) 
					{
                        succeeded = true;
						int count = 2048;
						byte[] data = new byte[2048];
						// Entry names are joined to the archive's folder with a backslash; names
						// containing .. segments are caught by the check below.
						string UnzipToFile = Path.GetDirectoryName(FileToUnZip) + @"\" + entry.Name;
						if (!IsInsideFolder(Path.GetDirectoryName(FileToUnZip), UnzipToFile))
						{
							// This is thrown inside the try, so the catch below turns it into a
							// false result.
							throw new IOException("The entry " + entry.Name + " lies outside the target folder.");
						}

						// Runs for every entry, including directory entries, which then get no
						// file written.
						Directory.CreateDirectory(Path.GetDirectoryName(UnzipToFile));
						if (entry.IsDirectory)
						{
							continue;
						}
						if (File.Exists(UnzipToFile))
						{
							File.Delete(UnzipToFile);
						}
						// CreateNew throws if the file already exists, which is why any existing
						// file is deleted just above.
						Writefile = new FileStream(UnzipToFile, System.IO.FileMode.CreateNew,System.IO.FileAccess.ReadWrite);
						while (true)
						{
							count = unzip.Read(data, 0, data.Length);

							if (count <= 0) {
								break;
							}
							Writefile.Write(data, 0, count);
						}
						Writefile.Close();
					}
				}
				unzip.Close();
			}
			catch
			{
				succeeded=false;
				try 
				{
					if(Writefile!=null)
						Writefile.Close();
					if(unzip!=null)
						unzip.Close();
				}
				catch
				{}
			}

			return succeeded;
		}

		private static bool IsInsideFolder(string folder, string path)
		{
			// An empty folder stands for the current directory; GetFullPath resolves .. segments
			// before the two paths are compared.
			string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
			// The trailing separator stops C:\a from matching a sibling path such as C:\ab\x.
			if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				baseFull += Path.DirectorySeparatorChar;
			}
			string full = Path.GetFullPath(path);
			return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
		}
	}
}
