using System.Diagnostics;
using System.IO;

namespace SymeDor
{
    // Starts the game: writes a .bat in the game folder that starts it with its command line, and
    // runs that .bat through the command interpreter without waiting.
    public class RunProcess
    {
        public string aDir;
        public string aExe;
        public string aParam;

        public void CreateAndRunBat()
        {
            string batPath = aDir + "run_horizons.bat";
            StreamWriter bat = new StreamWriter(batPath);
            bat.WriteLine("cd \"" + aDir + "\"");
            bat.WriteLine("\"" + aExe + "\"" + aParam);
            bat.Close();

            ProcessStartInfo info = new ProcessStartInfo("cmd.exe", "/c \"" + batPath + "\"");
            info.WorkingDirectory = Path.GetFullPath(aDir);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            Process.Start(info);
        }
    }
}
