using System;
using System.Windows.Forms;
using SymeDor;

namespace SymeDorExample
{
	/// <summary>
	/// Patches the game folder named in the registry from a patch server, then starts the game, as
	/// a launcher does with HorizonsLauncher. Usage: Example.exe PATCH_SERVER_URL REMOTE_FOLDER
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			HorizonsLauncher launcher = new HorizonsLauncher();
			launcher.SetSyncURL(args[0]);
			launcher.SetHorizonsDirectory(args[1]);

			launcher.Setup();
			Application.DoEvents();
			launcher.RunGame();
			while (!launcher.AllDone)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(0);
			}
		}
	}
}
