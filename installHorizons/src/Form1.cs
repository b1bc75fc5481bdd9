/*
 * Runs an installer window for the game. When the form loads, a background thread finishes the
 * install: it fixes up the install folder in the registry, places a desktop shortcut and runs a
 * setup script, then cycles pictures and tips. The Patch button keeps the window responsive while
 * it waits for that thread to set complete or for the window to close; it then configures and
 * starts the launcher and waits for it to report AllDone. Every close route leads into
 * Form1_Close, which the closed flag makes run once, and the waiting flag hands the final
 * Application.Exit to whichever Patch wait is running. Registry reads and writes use one key under
 * HKLM and turn any exception into an empty string or false.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using System.IO;
using Microsoft.Win32;

namespace installHorizons
{
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Keeps RotateThread's picture loop going; only the Close button clears it, and other
		/// closes end the thread by aborting it.
		/// </summary>
		private bool StillRunning;
		/// <summary>
		/// Worker started on load; it runs the install steps and then the picture loop, and
		/// Form1_Close aborts it if it is still alive.
		/// </summary>
		private System.Threading.Thread Thdgraphic;
		/// <summary>
		/// Created only when Patch gets past its first wait; Form1_Close tells it to quit when it
		/// is set.
		/// </summary>
		private SymeDor.HorizonsLauncher Launcher;
		private string errLabelText;
		/// <summary>
		/// Filled by setTips once the install steps succeed; the picture loop reads entries 1
		/// through 31.
		/// </summary>
		private string[] tips;
		private System.Windows.Forms.PictureBox pb1;
		private System.Windows.Forms.Button btnInstallNor;
		private System.Windows.Forms.Button btnCancelNor;
		private System.Windows.Forms.Label lblTipsNorm;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Set by RotateThread once the script has run; the Patch wait and Form1_Close's warning
		/// both read it.
		/// </summary>
		private bool complete;
		/// <summary>
		/// Guard so Form1_Close runs its body once, and the signal that ends the Patch handler's
		/// first wait.
		/// </summary>
		private bool closed;
		// Set while the Patch handler pumps messages, where (under Mono) an exit is lost.
		private bool waiting;

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Relative path, opened under HKEY_LOCAL_MACHINE by the registry helpers that take no key
		/// argument.
		/// </summary>
		private string horizonsRegKeyName = @"Software\PrireLio\Horizons";

		public Form1()
		{
			complete = false;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			StillRunning = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Dispose also routes through Form1_Close, so disposing the form stops the worker and
			// the launcher; the closed guard makes a second call return at once.
			Form1_Close();

			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.pb1 = new System.Windows.Forms.PictureBox();
			this.btnInstallNor = new System.Windows.Forms.Button();
			this.btnCancelNor = new System.Windows.Forms.Button();
			this.lblTipsNorm = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			this.pb1.Image = ((System.Drawing.Image)(resources.GetObject("pb1.Image")));
			this.pb1.Location = new System.Drawing.Point(0, 0);
			this.pb1.Name = "pb1";
			this.pb1.Size = new System.Drawing.Size(800, 600);
			this.pb1.TabIndex = 13;
			this.pb1.TabStop = false;
			this.btnInstallNor.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnInstallNor.ForeColor = System.Drawing.Color.White;
			this.btnInstallNor.Location = new System.Drawing.Point(632, 640);
			this.btnInstallNor.Name = "btnInstallNor";
			this.btnInstallNor.TabIndex = 54;
			this.btnInstallNor.Text = "Patch";
			this.btnInstallNor.Click += new System.EventHandler(this.btnInstallNor_Click);
			this.btnCancelNor.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancelNor.ForeColor = System.Drawing.Color.White;
			this.btnCancelNor.Location = new System.Drawing.Point(712, 640);
			this.btnCancelNor.Name = "btnCancelNor";
			this.btnCancelNor.TabIndex = 55;
			this.btnCancelNor.Text = "Close";
			this.btnCancelNor.Click += new System.EventHandler(this.btnCancelNor_Click);
			this.lblTipsNorm.ForeColor = System.Drawing.Color.White;
			this.lblTipsNorm.Location = new System.Drawing.Point(0, 608);
			this.lblTipsNorm.Name = "lblTipsNorm";
			this.lblTipsNorm.Size = new System.Drawing.Size(616, 56);
			this.lblTipsNorm.TabIndex = 58;
			this.lblTipsNorm.Text = "Building a house? Try using a cargo disk to haul those heavy loads.";
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(0, 608);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(616, 56);
			this.label1.TabIndex = 59;
			this.label1.Text = "Clicking the Patch button will connect you over the internet to download the lates" +
				"t content for Horizons: Empire of Istaria.  This download will be approximately " +
				"1.4 GB.  If you close this program, or your download is interupted, next time you" +
				" log into the game at https://play.example, the web patcher will finish " +
				"updating your software before starting the game.";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(790, 668);
			this.ControlBox = false;
			this.Controls.Add(this.pb1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancelNor);
			this.Controls.Add(this.btnInstallNor);
			this.Controls.Add(this.lblTipsNorm);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Horizons: Empire of Istaria";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Run shows the form and pumps messages until Application.Exit, which Form1_Close or
			// the Patch handler calls.
			Application.Run(new Form1());
		}

		//Initialization of form
		private void Form1_Load(object sender, System.EventArgs e)
		{
			// The install steps run off the window's thread so the form can paint and respond
			// while the script runs.
			Thdgraphic = new System.Threading.Thread(new System.Threading.ThreadStart(this.RotateThread));
			Thdgraphic.Priority = System.Threading.ThreadPriority.AboveNormal;
			Thdgraphic.Start();
		}

		//de-Initialize form ui objects
		private void Form1_Close()
		{
			// Application.Exit disposes the form, and Dispose calls this again.
			if (closed)
				return;
			closed = true;

			// Abort raises ThreadAbortException in RotateThread, which can land inside the script
			// call or in the sleep loop.
			if (Thdgraphic != null)
				if (Thdgraphic.IsAlive)
					Thdgraphic.Abort();

			// complete is still false if the script has not finished or has failed, so the user is
			// told to rerun.
			if (!complete)
				MessageBox.Show("Installation stopped before completion.  Please run the installer again.","Installation Cancelled.",MessageBoxButtons.OK,MessageBoxIcon.Warning);

			// AllDone is what ends the Patch handler's second wait loop, so setting it here
			// releases that loop too.
			if (Launcher != null)
			{
				Launcher.needToQuit = true;
				Launcher.AllDone = true;
				Launcher.quitLauncher();
			}

			// Inside the Patch handler's wait, the exit comes when that wait ends.
			if (!waiting)
				Application.Exit();
		}

		//Load an image based on index
		private void getBox(int index)
		{
			// Images come from the resources of InstallForm, while the first picture, set in
			// InitializeComponent, comes from Form1's own.
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(InstallForm));

			// Indexes 1 to 31 map to pb1 to pb31; any other value, such as 0 or 32, also shows
			// pb31.
			switch (index)
			{
				case 1:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb1.Image");
					break;
				case 2:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb2.Image");
					break;
				case 3:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb3.Image");
					break;
				case 4:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb4.Image");
					break;
				case 5:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb5.Image");
					break;
				case 6:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb6.Image");
					break;
				case 7:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb7.Image");
					break;
				case 8:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb8.Image");
					break;
				case 9:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb9.Image");
					break;
				case 10:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb10.Image");
					break;
				case 11:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb11.Image");
					break;
				case 12:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb12.Image");
					break;
				case 13:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb13.Image");
					break;
				case 14:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb14.Image");
					break;
				case 15:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb15.Image");
					break;
				case 16:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb16.Image");
					break;
				case 17:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb17.Image");
					break;
				case 18:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb18.Image");
					break;
				case 19:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb19.Image");
					break;
				case 20:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb20.Image");
					break;
				case 21:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb21.Image");
					break;
				case 22:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb22.Image");
					break;
				case 23:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb23.Image");
					break;
				case 24:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb24.Image");
					break;
				case 25:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb25.Image");
					break;
				case 26:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb26.Image");
					break;
				case 27:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb27.Image");
					break;
				case 28:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb28.Image");
					break;
				case 29:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb29.Image");
					break;
				case 30:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb30.Image");
					break;
				case 31:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb31.Image");
					break;
				default:
					pb1.Image = (System.Drawing.Image) resources.GetObject("pb31.Image");
					break;
			}
		}

		//Sets the form's ui image
		private void setBox(int index)
		{
			// Loads the image, then resets the box to its full 800 by 600 spot at the top-left;
			// Update repaints at once, because this runs inside an Invoke from the worker.
			getBox(index);
			pb1.Visible = true;
			pb1.Left    = 0;
			pb1.Top     = 0;
			pb1.Width   = 800;
			pb1.Height  = 600;
			pb1.Update();
		}

		private void StopBox(int index)
		{
		}

		//Finish installation, then rotate images in background
		private void RotateThread()
		{
			String horizonsDir = String.Empty;
			// ReadRegValue gives "" when the key or the value is missing.
			horizonsDir = ReadRegValue("InstallDirectory");
			// Trims one trailing backslash and appends \Horizons unless the path already ends with
			// it in any letter case. For example, "C:\Games\" becomes "C:\Games\Horizons", while
			// "D:\HORIZONS" is kept.
			if (horizonsDir.EndsWith(@"\"))
				horizonsDir = horizonsDir.Substring(0,horizonsDir.Length-1);
			if (!horizonsDir.ToLower().EndsWith(@"\horizons"))
				horizonsDir += @"\Horizons";

			if (!Directory.Exists(horizonsDir))
				Directory.CreateDirectory(horizonsDir);

			// An empty value name writes the key's default value, recording the final folder; the
			// bool result is not checked.
			WriteRegValue("",horizonsDir);

			string deskPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
			WshShellClass wsh = new WshShellClass();
			
			// The desktop shortcut opens the game's web page rather than the executable, and uses
			// horizons.exe only for its icon.
			IWshRuntimeLibrary.IWshShortcut shlnk = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(deskPath + @"\Start Horizons.lnk");
			shlnk.TargetPath=@"https://play.example";
			shlnk.IconLocation=horizonsDir + @"\horizons.exe";
			shlnk.Save();

			// WSH window style 7 runs the script minimized without taking focus, and bWaitOnReturn
			// true makes Run block until the script exits; both are objects because the COM method
			// takes them by ref.
			object windowStyle = 7;
			object bWaitOnReturn = true;
			String batPath = horizonsDir + @"\Install\caspol.bat";
			// A script that cannot be run leaves the install unfinished, and that is reported.
			try
			{
				wsh.Run(batPath, ref windowStyle, ref bWaitOnReturn);
			}
			catch (System.Threading.ThreadAbortException)
			{
				// Closing the window aborts this thread while the script runs; the script did not fail.
			}
			catch (Exception)
			{
				// The warning is marshalled to the window's thread; returning leaves complete
				// false, so the Patch wait keeps going until the window closes.
				this.Invoke((MethodInvoker)delegate
				{
					MessageBox.Show("Installation stopped before completion.  Please run the installer again.","Installation Cancelled.",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				});
				return;
			}

			// The runtime rethrows a ThreadAbortException at the end of its catch, so an aborted
			// thread never gets here; only a script run that returned sets complete.
			complete = true;
			// This message box is shown from the worker thread, and the loop below starts only
			// after it is dismissed.
			MessageBox.Show("Installation was completed successfully, you can now connect to the servers to download the latest content.","Installation Successful",MessageBoxButtons.OK,MessageBoxIcon.Information);
				
			// The tips must exist before the first swap reads them.
			setTips();
 
			//Start the rotation animation
			int doBox      = 1;
			int prevIndex  = 0;
			int counter    = 0;

			Random randomNum = new Random();
			// Each pass sleeps 3 seconds. counter climbs from 0 to 41 over 41 passes and the 42nd
			// pass swaps, so a new picture and tip appear about every 126 seconds.
			while (StillRunning)
			{
				System.Threading.Thread.Sleep(3000);
				if (counter > 40)
				{
					prevIndex = doBox;
					// Next(1,32) returns 1 to 31, matching the image cases and tips 1 to 31, so
					// tips[0] is never shown.
					doBox     = randomNum.Next(1,32);
					// The controls belong to the window's thread, so the swap runs there.
					this.Invoke((MethodInvoker)delegate
					{
						// Invoke blocks the worker until the window's thread has run this
						// delegate, so the captured doBox and prevIndex cannot change midway.
						lblTipsNorm.Text = tips[doBox];
						StopBox(prevIndex);
						setBox(doBox);
					});
					counter   = 0;
				}
				else
				{
					counter  = counter + 1;
				}
			}
		}

		protected bool WriteRegValue(String ValueOf,String ThingToWrite)
		{
			return WriteRegValue(horizonsRegKeyName,ValueOf,ThingToWrite);
		}

		//On Patch button click
		private void btnInstallNor_Click(object sender, System.EventArgs e)
		{
			// Hiding the Patch button keeps the handler from being entered again while it waits.
			btnInstallNor.Enabled     = false;
			btnInstallNor.Visible     = false;
			label1.Visible            = false;
			lblTipsNorm.Visible       = true;

			// Patching waits until the install steps in RotateThread have finished, and the window
			// keeps responding meanwhile; closing it ends the wait.
			waiting = true;
			// Each pass handles pending messages and then sleeps 100 ms. A Close click runs
			// Form1_Close inside DoEvents, which sets closed and, seeing waiting, skips its own
			// exit.
			while (!complete && !closed)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(100);
			}
			waiting = false;
			// The exit that Form1_Close left undone is made here, after the wait has ended.
			if (closed)
			{
				Application.Exit();
				return;
			}

			Launcher = new SymeDor.HorizonsLauncher();

			//variable defaults
			String characterName = "none";
			// Fixed launch settings; none are read from the user or the registry.
			String launchType    = "weblaunch_standard";
			String worldName     = "order";
			String bioteID       = "0";
			String gamePort      = "0";
			String authIP        = "203.0.113.10:47101";
			String userName      = "none";
			String userPass      = "none";
			String productFolder = "http://patch.example:21";
			String buildType     = "live";
			String supportEmail  = "none";
			bool   debugEXE      = false;
			bool   doUpdate      = true;
			bool   multiThread   = false;
			String authKey       = "06020047FC815AD130796E0AA965F3C726DE1753742CEA88ECA0642F7B81D6BE2D326DA28D0B33CF96E653564D9CB13CE9DF1546FE1B7A59A80CBB0893758A23A3C56A16";

			try
			{
				// Every setter runs before LaunchGame(false). If any of these calls throws, the
				// handler returns quietly with the Patch button already hidden, leaving Close as
				// the only way out.
				Launcher.SetLaunchType(launchType);
				Launcher.SetUsername(userName);
				Launcher.SetPassword(userPass);
				Launcher.SetWorldName(worldName);
				Launcher.SetBioteID(bioteID);
				Launcher.SetPort(gamePort);
				Launcher.SetAuthServerIP(authIP);
				Launcher.SetPublicKey(authKey);
				Launcher.LaunchDebugVersion(debugEXE);
				Launcher.SetCustomerSupportEmail(supportEmail);
				Launcher.SetSyncURL(productFolder);
				Launcher.SetHorizonsDirectory(buildType);
				Launcher.DoFullUpdate(doUpdate);
				Launcher.DoMultiThread(multiThread);

				Launcher.SetCharacterName(characterName);

				Launcher.LaunchGame(false);
			}
			catch (Exception)
			{
				return;
			}

			// If the patcher check fails, nothing further happens; if the game check fails, only
			// errLabelText is set.
			if (Launcher.IsPatcherInstalled()== true)
			{
				if (Launcher.IsGameInstalled()== true)
				{
					Launcher.Setup();

					// Lets queued window messages run between Setup and RunGame.
					Application.DoEvents();

					Launcher.RunGame();
					// The window's thread drops to lowest priority for the busy wait below, where
					// Sleep(0) only yields the rest of its time slice.
					System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Lowest;
						
					waiting = true;
					// Ends when the launcher sets AllDone, or when Form1_Close sets it during a
					// DoEvents call.
					while (!Launcher.AllDone)
					{
						Application.DoEvents();
						System.Threading.Thread.Sleep(0);
					}
					waiting = false;

					// When the launcher finished on its own, this shows no warning, because
					// complete is already true.
					this.Form1_Close();
					// After a close during the wait, Form1_Close has already run and left the exit.
					Application.Exit();
				}
				else
				{
					errLabelText = "Horizons is not installed...";
				}
			}
		}

		//On Close button click
		private void btnCancelNor_Click(object sender, System.EventArgs e)
		{
			// Stops the picture loop before Form1_Close aborts the thread.
			btnInstallNor.Enabled   = false;
			btnInstallNor.Visible   = false;
			btnCancelNor.Enabled    = false;
			StillRunning            = false;
			Form1_Close();
		}

		private void setTips()
		{
			// 32 slots so that indexes 1 to 31 fit; index 0 is filled but the picture loop never
			// picks it.
			tips = new String[32];
			tips[0]  = "You'll never read this.";
			tips[1]  = "To move faster, hit the run button.";
			tips[2]  = "To hit monsters like a ton of bricks, find the Eye of the Tiger deep within the lair of the Carnosaurus Rex.";
			tips[3]  = "A well-fed zombie warrior is a happy zombie warrior.";
			tips[4]  = "When entering the world of Istaria, please wipe off your boots.";
			tips[5]  = "Oftentimes casting a spell at the right time can be helpful.";
			tips[6]  = "To hunt the lesser maggot, you must BE the lesser maggot.";
			tips[7]  = "Looking for something? Try exploring!";
			tips[8]  = "Feeling depressed? Well, stop! Depression is outlawed in Istaria.";
			tips[9]  = "Above all else remember this: To thine own self be true, and protect thine ankles from Gnomish gnashing of teeth.";
			tips[10] = "9 out of 10 dwarves agree: the best part of dwarf tossing is being tossed. So give your dwarven pal a good heave-ho!";
			tips[11] = "Need quick cash? Sell your loot to the local pawnbroker.";
			tips[12] = "Use the auto-run key for care-free travel.";
			tips[13] = "The recall button is your one-way ticket to town, whether you're dead or alive.";
			tips[14] = "Drag commonly used tools and weapons into the hotkey window so you can easily swap between them.";
			tips[15] = "Form groups while hunting monsters to maximize your experience gain.";
			tips[16] = "Crafters! Trade with other players; they're your best source of high level formulas.";
			tips[17] = "Visit other cities to find trainers in different schools.";
			tips[18] = "The Vault is a great place to store your items long term.";
			tips[19] = "Use the auto-gather feature for pain-free harvesting.";
			tips[20] = "Building a house? Try using a cargo disk to haul those heavy loads.";
			tips[21] = "Right click on the Start Gem to move it to any of the four corners of your screen.";
			tips[22] = "Greet all of the characters in the game; some of them may have quests for you.";
			tips[23] = "To join a school, you must greet the school's trainer.";
			tips[24] = "Remember to use the right tool for the right job.";
			tips[25] = "Visit the Healer trainer first to learn a simple Healing spell, then join the school you REALLY want.";
			tips[26] = "If at first you don't succeed, don't worry, your friends can get a raise as well.";
			tips[27] = "To avoid losing health, try not to get hit by monsters.";
			tips[28] = "To gain more experience, kill more difficult monsters.";
			tips[29] = "Party at Tazoon!   Bring your own Mana Potions!";
			tips[30] = "Dragons may seem tough, but they all have their one ticklish spot...";
			tips[31] = "Not all plots are equal, keep searching untill you find your perfect one.";
		}

		/// <summary>
		/// Reads a value from the installer's own key under HKLM.
		/// </summary>
		protected String ReadRegValue(String ValueOf)
		{
			return ReadRegValue(horizonsRegKeyName,ValueOf);
		}
		/// <summary>
		/// Opens the key read-only. A missing key gives a null subKey, so GetValue throws and the
		/// catch returns "", as does a value that is not a string; a missing value returns the ""
		/// default.
		/// </summary>
		protected String ReadRegValue(String key, String ValueOf)
		{
			try
			{
				RegistryKey rk = Registry.LocalMachine;
				using (RegistryKey subKey = rk.OpenSubKey(key))
					return (String)subKey.GetValue(ValueOf, "");
			}
			catch
			{
				return "";
			}
		}
		/// <summary>
		/// CreateSubKey opens the key or creates it; if it throws, for example for lack of rights
		/// to HKLM, the result is false.
		/// </summary>
		protected bool WriteRegValue(String key, String ValueOf, String ThingToWrite)
		{
			try
			{
				RegistryKey rk  = Registry.LocalMachine;
				using (RegistryKey subKey = rk.CreateSubKey(key))
					subKey.SetValue(ValueOf, ThingToWrite);
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
