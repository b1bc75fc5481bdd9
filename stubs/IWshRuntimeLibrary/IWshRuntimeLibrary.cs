// Stand-in for Windows Script Host's COM library (IWshRuntimeLibrary), which this machine lacks:
// only the members that the installer calls. A shortcut is saved as a plain-text Internet
// shortcut; Run starts a program. Paths are Windows paths, so '\' is read as '/'.
using System.Diagnostics;
using System.IO;

namespace IWshRuntimeLibrary
{
	public interface IWshShortcut
	{
		string TargetPath { get; set; }
		string IconLocation { get; set; }
		void Save();
	}

	public class WshShellClass
	{
		public object CreateShortcut(string PathLink)
		{
			return new WshShortcut(PathLink.Replace('\\', '/'));
		}

		public int Run(string Command, ref object WindowStyle, ref object WaitOnReturn)
		{
			Process process = Process.Start(new ProcessStartInfo(Command.Replace('\\', '/')) { UseShellExecute = false });
			if (!(bool)WaitOnReturn)
			{
				return 0;
			}
			process.WaitForExit();
			return process.ExitCode;
		}
	}

	class WshShortcut : IWshShortcut
	{
		private string path;

		public WshShortcut(string path)
		{
			this.path = path;
		}

		public string TargetPath { get; set; }
		public string IconLocation { get; set; }

		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, "[InternetShortcut]\r\nURL=" + TargetPath + "\r\nIconFile=" + IconLocation + "\r\n");
		}
	}
}
