using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Net;
using System.Collections.Specialized;

namespace SymeDor
{
    public class HorizonsLauncher
    {
        #region Variables
        [DllImport("user32.dll")] public static extern int FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")] public static extern int SendMessage(int hWnd, uint Msg, int wParam, int lParam);

        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_CLOSE = 0xF060;
        protected const string logName = "artifact_update_log";
        protected const string masterFileListName = "master_file_list";
        protected const string masterFileListChecksumName = "master_file_list_checksum";
        protected const string noUpdateListName = "no_update_list";
        protected const string noDeleteListName = "no_delete_list";
        protected static System.Threading.Mutex patcherMutex;
        protected static System.Threading.Mutex gameinstanceMutex;
        protected string gamePathWithExe;
        protected string gamePathNoExe;
        protected string horizonsRegKeyName;
        protected bool launchDebugVersion;
        protected string versionRegKeyName;
        protected const string gTitleText = "Horizons Patcher";
        protected bool printStats;
        protected Thread oThread;
        protected Thread runThread;
        protected Thread dlThread;
        protected Thread dlWinThread;
        protected Thread aThread;
        protected string mandatoryHorizonsDir;
        protected bool canDeleteFiles;
        protected string launchType;
        protected string username;
        protected string password;
        protected string worldName;
        protected string bioteID;
        protected string port;
        protected string authServerIP;
        protected string characterName;
        protected string publicKey;
        protected string syncUrl;
        protected string customerSupportEmail;
        protected string remoteHorizonsDirectory;
        protected string versionDirectory;
        protected const bool UNCOMMENT = false;
        protected string facility;
        public bool AllDone = false;
        public bool patchingDone = false;

        //This is in case we want to throw conditional logic if we do a silent patch (no user input)
        protected bool launchGame;
        protected bool deleteZipFiles;
        protected bool userWantsFullUpdate;
        protected bool allowPatchToNonHorizonsDir;
        protected long minDiskSpaceToRun;
        protected bool shouldAdjustTimeZone;
        public bool needToQuit = false;
        protected bool patchingServers = false;
        protected const string versionRegKeyValue = "3.0.0.1001";	// Update before each new patcher release!
        private const string failedFullUpdateName = "failed_full_update";
        protected update NewLaunch;
        private int SkipCount = 0;
        private int SkipCountDL = 0;
        public StringCollection noUpdateList;
        public StringCollection noDeleteList;
        protected FtpSite mySite;
        protected SimpleCRC32 CRC32;
        protected bool doThreaded = true;
        protected DeleteWindow myDelete;
        #endregion

        private IPHostEntry patchhost;
       
        private void GetResult(IAsyncResult ar)
        {
            
            patchhost = Dns.EndResolve(ar);
        }

        public HorizonsLauncher()
        {
            horizonsRegKeyName = @"Software\PrireLio\Horizons";
            launchDebugVersion = true;
            versionRegKeyName = horizonsRegKeyName + @"\version";
            printStats = false;
            mandatoryHorizonsDir = @"\Horizons\";
            
            // First time in, we shouldn't be needing to kill things
            needToQuit = false;

            // First time in, we shouldn't be allowing files to be deleted
            canDeleteFiles = false;
            


            // default this stuff so it doesn't bomb on launch if we don't set it or if we run it without parameters set
            launchType = "";
            username = "";
            syncUrl = "http://patch.gameservice.example";
            customerSupportEmail = "https://support.gameservice.example";
            remoteHorizonsDirectory = "/Horizons/";
            versionDirectory = @"version_info\";

            launchGame = true;
            deleteZipFiles = true;
            userWantsFullUpdate = false;	// when false, only download files that need updating
            allowPatchToNonHorizonsDir = false;	// when false, files are not downloaded to any dir except the one named "Horizons" in the install dir path (paths are obtained from registry)
            minDiskSpaceToRun = 64;	// returns mb, defaults to 64 MB
            shouldAdjustTimeZone = true;	// Users:true -- Patch Servers: false
            patchingServers = false; //Users: false -- Patch Servers: true
        }

        public void quitLauncher()
        {
            if (NewLaunch != null)
            {
                NewLaunch.NeedToQuit = true;
                NewLaunch.Close();
            }
        }

        public bool IsGameInstalled()
        {
            RegistryKey HKLM = Registry.LocalMachine;
            using (RegistryKey HRKey = HKLM.OpenSubKey(horizonsRegKeyName))
                gamePathNoExe = (string)HRKey.GetValue("");
            if (!StringEmpty(gamePathNoExe))
            {
                gamePathNoExe.Replace("/", "\\");
                if (!gamePathNoExe.EndsWith("\\"))
                {
                    gamePathNoExe += "\\";
                }

                // make sure we didn't just reset the install to the root of a drive,
                // or strip it all the way back to the filename, etc.
                if (gamePathNoExe.Length <= 3)
                {
                    return false;
                }

                gamePathWithExe = gamePathNoExe;
                if (launchDebugVersion)
                {
                    gamePathWithExe += "horizons-int.exe";
                }
                else
                {
                    gamePathWithExe += "horizons.exe";
                }
                return true;
            }

            return false;
        }

        protected string ReadRegValue(string ValueOf)
        {
            return ReadRegValue(horizonsRegKeyName, ValueOf);
        }

        protected string ReadRegValue(string key, string ValueOf)
        {
            try
            {
                RegistryKey HKLM = Registry.LocalMachine;
                using (RegistryKey HRKey = HKLM.OpenSubKey(key))
                    return (string)HRKey.GetValue(ValueOf);
            }
            catch
            {
                // just returning empty string is probably better than doing something with exception
            }

            return "";
        }

        protected void DeleteRegValue(string ValueOf)
        {
            DeleteRegValue(horizonsRegKeyName, ValueOf);
        }

        protected void DeleteRegValue(string key, string ValueOf)
        {
            try
            {
                RegistryKey HKLM = Registry.LocalMachine;
                using (RegistryKey HRKey = HKLM.CreateSubKey(key))
                    HRKey.DeleteValue(ValueOf, false);
            }
            catch (Exception)
            {
                // just returning is probably better than doing something with exception
            }
        }

        protected bool WriteRegValue(string ValueOf, string ThingToWrite)
        {
            return WriteRegValue(horizonsRegKeyName, ValueOf, ThingToWrite);
        }

        protected bool WriteRegValue(string key, string ValueOf, string ThingToWrite)
        {
            try
            {
                RegistryKey HKLM = Registry.LocalMachine;
                using (RegistryKey HRKey = HKLM.CreateSubKey(key))
                    HRKey.SetValue(ValueOf, ThingToWrite);

                return true;
            }
            catch
            {
                // just returning is probably better than doing something with exception
            }

            return false;
        }

        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        protected bool GetFreeDiskSpace(out long availMegabytes)
        {
            availMegabytes = 0;
            UInt64 i64FreeBytesToCaller, i64TotalBytes, i64FreeBytes;
            if (GetDiskFreeSpaceEx(gamePathNoExe, out i64FreeBytesToCaller, out i64TotalBytes, out i64FreeBytes) != 0)
            {
                availMegabytes = Convert.ToInt64(i64FreeBytesToCaller) / 1048576; // div by 1024^2 to get megabytes
                return true;
            }

            return false;
        }

        public void SetLaunchType(string launchType_)
        {
            launchType = launchType_;
        }

        public void SetUsername(string username_)
        {
            username = username_;
        }

        public void DoMultiThread(Boolean doThreaded_)
        {
            doThreaded = doThreaded_;
        }

        public void SetPassword(string password_)
        {
            password = password_;
        }

        public void SetWorldName(string worldName_)
        {
            worldName = worldName_;
        }

        public void SetBioteID(string bioteID_)
        {
            bioteID = bioteID_;
        }

        public void SetPort(string port_)
        {
            port = port_;
        }

        public void SetAuthServerIP(string authServerIP_)
        {
            authServerIP = authServerIP_;
        }

        public void SetCharacterName(string characterName_)
        {
            characterName = characterName_;
        }

        public void SetPublicKey(string publicKey_)
        {
            publicKey = publicKey_;
        }

        public void LaunchDebugVersion(bool inValue)
        {
            launchDebugVersion = inValue;
        }

        public void SetSyncURL(string rootUrl)
        {
            string theUrl = rootUrl;
            if (!StringEmpty(theUrl))
            {
                // Replace any backslashes with forward slashes
                theUrl.Replace("/", "\\");

                // make sure there is an ftp:// at the beginning
                if (!theUrl.ToLower().StartsWith("ftp://"))
                {
                    theUrl.Insert(0, "ftp://");
                }

                // make sure the end doesn't have a forward slash
                if (theUrl.EndsWith(@"\"))
                {
                    theUrl.Remove(theUrl.Length - 1, 1);
                }

            }

            syncUrl = theUrl;
        }

        public void SetCustomerSupportEmail(string address)
        {
            customerSupportEmail = address;
        }

        public void SetHorizonsDirectory(string dir)
        {
            string theDir = dir;
            if (!StringEmpty(theDir))
            {
                // Replace any backslashes with forward slashes
                theDir = theDir.Replace(@"\", "/");

                // make sure there is a slash at the beginning
                if (!theDir.ToLower().StartsWith("/"))
                {
                    theDir = theDir.Insert(0, "/");
                }

                // make sure there is a slash at the end
                if (!theDir.EndsWith("/"))
                {
                    theDir += "/";
                }

                remoteHorizonsDirectory = theDir;
            }
        }

        public void SetHorizonsVersionDirectory(string dir)
        {
            string theDir = dir;
            if (!StringEmpty(theDir))
            {
                // Replace any forward slashes with backslashes
                theDir = theDir.Replace("/", @"\");

                // make sure there isn't a slash at the beginning
                if (theDir.ToLower().StartsWith(@"\"))
                {
                    theDir = theDir.Remove(0, 1);
                }

                // make sure there is a slash at the end
                if (!theDir.EndsWith(@"\"))
                {
                    theDir += @"\";
                }

                versionDirectory = theDir;
            }
        }

        public bool IsPatcherInstalled()
        {
            // This launcher should already be installed when it starts
            // See if we should do other checks here.
            return true;
        }

        public void LaunchGame(bool inValue)
        {
            launchGame = inValue;
        }

        public void DeleteZipFiles(bool inValue)
        {
            deleteZipFiles = inValue;
        }

        public void DoFullUpdate(bool inValue)
        {
            userWantsFullUpdate = inValue;
        }

        public void AllowPatchToNonHorizonsDir(bool inValue)
        {
            allowPatchToNonHorizonsDir = inValue;
        }

        public void SetMinDiskFreeSpace(int inValue)
        {
            try
            {
                minDiskSpaceToRun = inValue;
            }
            catch
            {
                minDiskSpaceToRun = 0;
            }
        }

        public void AdjustFileByTimeZone(bool inValue)
        {
            shouldAdjustTimeZone = inValue;
            patchingServers = !(inValue);
        }

        public void SetFacility(string facility_)
        {
            facility = facility_;
        }
        //This creates a new thread that is responsible for starting the game once all the patches/checks are done
        //We need all this junk because FTP is a file intensive application, and it's possible to be swamped by threads
        public string RunGame()
        {
            AllDone = false;
            if (IsGameInstalled())
            {
                oThread = StartThread(ThreadFunctions.StartGameInWorkerThread, "WorkerGameThread", ThreadPriority.Normal);
            }
            else
            {
                PostWindowMessage("Horizons is not currently installed.  Please install Horizons before running the updater.");
            }

            return string.Format("{0}", 0);
        }

        //This function is on it's own thread, it's entire reason for existance is to make sure only one game instance is running s a time.
        //It starts the TRUE game execution thread, which is almost always the game, but could be a crash/debug instance too.
        //Weirdly enough, for all the effort it puts into running correctly, it's function, StartGame() doesn't do much anymore.
        //It things get to hardcore badly, just come up the chain.
        protected void StartGameInWorkerThread()
        {
            string message;
            if (IsAlreadyRunning())
            {
                message = string.Format("Only one instance of {0} may be running at a time.\nPlease let the previous instance of {1} finish before trying to update again.", gTitleText, gTitleText);
                PostWindowMessage(message);

                ReleaseStartGameResources();
                return;
            }

            if (GameAlreadyRunning())
            {
                message = string.Format("Horizons cannot be updated while it is running.\nPlease exit Horizons if you wish to update.");
                PostWindowMessage(message);

                ReleaseStartGameResources();
                return;
            }

            Thread ourThread = StartThread(ThreadFunctions.StartGame, "RealGameThread", ThreadPriority.Normal);
            if (ourThread != null && ourThread.IsAlive)
            {
                ourThread.Join();
            }

            ReleaseStartGameResources();
        }

        protected void StartGame()
        {
            if (NeedToQuit())
            {
                ReleaseStartGameResources();
                return;
            }
            string message;
            long diskFree = 0;
            if (GetFreeDiskSpace(out diskFree))
            {
                if (diskFree < minDiskSpaceToRun)
                {
                    message = string.Format("There isn't enough free disk space to patch and/or run the game. \nPlease free up some disk space and try updating again.");
                    PostWindowMessage(message);
                    MessageBox.Show(message, "Horizons Launcher Error");
                    ReleaseStartGameResources();
                    return;
                }
            }
            patchingDone = false;
            DOWNLOAD_RESULT downloadResult = DOWNLOAD_RESULT.DOWNLOAD_FAILED;
            // First we test to see if automatic patching is enabled
            bool bNoPatch = false;
            string noPatch = ReadRegValue(versionRegKeyName, "NoPatch");
            string no_patch = ReadRegValue(versionRegKeyName, "no_patch");
            if (!StringEmpty(noPatch) || !StringEmpty(no_patch))
            {
                bNoPatch = true;
                patchingDone = true;
            }

            if (bNoPatch)
            {
                message = string.Format("Patching has been disabled by a NoPatch registry entry.");
                PostWindowMessage(message);
                BuildCommandLine();
            }
            else
            {
                BuildCommandLine();

                if (!IsValidInstallDir())
                {
                    ReleaseStartGameResources();
                    return;
                }

                if (NeedToQuit())
                {
                    ReleaseStartGameResources();
                    return;
                }
                message = string.Format("Downloading version information from the server...");
                PostWindowMessage(message);

                canDeleteFiles = false;

                
                if (GetFreeDiskSpace(out diskFree))
                {
                    if (diskFree < minDiskSpaceToRun)
                    {
                        message = string.Format("There isn't enough free disk space to run the game. You need at least {0} MB free space.\nPlease free up some disk space and try updating again.", minDiskSpaceToRun);
                        PostWindowMessage(message);
                        ReleaseStartGameResources();
                        return;
                    }
                }

                string totalDownSize;
                downloadResult = DownloadFiles(out totalDownSize);
                if (downloadResult == DOWNLOAD_RESULT.DOWNLOAD_SUCCESS)
                {
                    patchingDone = true;
                }
                else if (downloadResult == DOWNLOAD_RESULT.DOWNLOAD_FAILED)
                {
                    if (totalDownSize.Length <= 3)
                    {
                        totalDownSize.Insert(0, "\n\nThe reason:\n");
                    }

                    message = string.Format("Sorry, the game could not be started since necessary files could not be downloaded.{0}\n\nPlease try this once again and contact {1} if you continue to have problems.", totalDownSize, customerSupportEmail);
                    PostWindowMessage(message);
                }
                else if (downloadResult == DOWNLOAD_RESULT.DOWNLOAD_ABORTED)
                {
                    message = string.Format("Artifact Update was canceled by the user.");
                    PostWindowMessage(message);
                }
                else if (downloadResult == DOWNLOAD_RESULT.FILES_NOT_DELETED)
                {
                    message = string.Format("Horizons cannot be started since there are files that need to be deleted first.\nPlease move any files you want to save out of the installation folder and try updating again.");
                    PostWindowMessage(message);
                }
            }

           if (NeedToQuit())
            {
                ReleaseStartGameResources();
                return;
            }


            DialogResult DoStart;
            if (myDelete.ShowWindow())
            {
                DoStart = myDelete.ShowDialog();
            }
            else
            {
                myDelete.DoDelete();
                DoStart = DialogResult.OK;
            }

            if (GetFreeDiskSpace(out diskFree))
            {
                if (diskFree < minDiskSpaceToRun)
                {
                    message = string.Format("There isn't enough free disk space to patch and/or run the game. \nPlease free up some disk space and try updating again.");
                    PostWindowMessage(message);
                    MessageBox.Show(message, "Horizons Launcher Error");
                    NewLaunch.FileError = true;
                }
            }

            if (patchingDone && launchGame && DoStart == DialogResult.OK && !NewLaunch.FileError)
            {
                try
                {
                    runThread = StartThread(ThreadFunctions.myRunCreateAndRunBat, "RunBatFile", ThreadPriority.BelowNormal);
                }
                catch (Exception ev)
                {
                    message = string.Format("Failure: {0} could not be started. \n{1}\nPlease contact {2} for assistance.", gamePathWithExe, ev.Message, customerSupportEmail);
                    PostWindowMessage(message);

                    ReleaseStartGameResources();
                    return;
                }
                bool bMutexWasCreated = false;

                if (!bMutexWasCreated)
                {
                    message = string.Format("{0} has been started successfully.", gamePathWithExe);
                    PostWindowMessage(message);

                }
            }
            else
            {
                NewLaunch.NeedToQuit = true;
            }

            //	Close down our launcher if the game started or if we didn't need to launch it
            if (!launchGame)
            {
                message = string.Format("Patching complete.  Game will not be launched at this time.");
                MessageBox.Show(message, "Horizons Launcher Error");
            }

            if (NewLaunch.FileError)
            {
                WriteRegValue(versionRegKeyName, failedFullUpdateName, "Failed");
                message = string.Format("One or more files failed to patch.  Please run the Patcher again.");
                System.Windows.Forms.MessageBox.Show(message, "Horizons Launcher Error");
            }
            else
            {
                DeleteRegValue(versionRegKeyName, failedFullUpdateName);
            }

            NewLaunch.Close();
            ReleaseStartGameResources();
        }
        //Its a narrow window for game start except for this function
        //You can even write your own version of this function to make the game launch weird
        protected void myRunCreateAndRunBat()
        {
            // take the command line and turn it into a string for the bat file
            string params_ = " " + launchType + " " + username + " " + password + " " + worldName + " " + bioteID + " 80 " + authServerIP + " " + publicKey + " " + characterName + " " + facility;
            string aExe = gamePathWithExe;
            string aDir = gamePathNoExe;
            myDelete.Close();
            RunProcess myP = new RunProcess();
            myP.aDir = aDir;
            myP.aExe = aExe;
            myP.aParam = params_;
            myP.CreateAndRunBat();
        }

        protected void ReleaseStartGameResources()
        {
            while (!IsReadyToClose())
            {
                Application.DoEvents();
            }
            AllDone = true;

            // We're done. Shut everything down.
            // Cleanup resources and shutdown
            // ABORT THREADS
            if (Thread.CurrentThread.Name == "RealGameThread")
            {
                Thread.CurrentThread.Abort();
                return;
            }

            try
            {
                if (patcherMutex != null)
                {
                    patcherMutex.ReleaseMutex();
                    patcherMutex.Close();
                    patcherMutex = null;
                }
            }
            catch (Exception)
            {
                // Ignore all mutex exceptions since the software is closing
            }

            try
            {
                if (gameinstanceMutex != null)
                {
                    gameinstanceMutex = null;
                }
            }
            catch (Exception)
            {
                // Ignore all mutex exceptions since the software is closing
            }

            if (NewLaunch != null)
            {
                if (NewLaunch.myFTP != null)
                {
                    NewLaunch.myFTP.close();
                }

                NewLaunch.NeedToQuit = true;
            }

            if (dlWinThread != null && dlWinThread.IsAlive)
            {
                dlWinThread.Abort();
            }

            if (dlThread != null && dlThread.IsAlive)
            {
                dlThread.Abort();
            }

            if (oThread != null && oThread.IsAlive)
            {
                oThread.Abort();
            }

            if (runThread != null && runThread.IsAlive)
            {
                runThread.Abort();
            }

            if (aThread != null && aThread.IsAlive)
            {
                aThread.Abort();
            }
            // byebye
            Thread.CurrentThread.Abort();
        }

        protected bool IsAlreadyRunning()
        {
            // check for previously running instance
            bool e = true;
            try
            {
                patcherMutex = new System.Threading.Mutex(true, "Launcher-7B6F06A0-00D2-49a3-9D42-1201819A3FD3", out e);
            }
            catch
            {
                e = false;
            }
            return !e;
        }

        protected bool GameAlreadyRunning()
        {
            // check for game instance
            bool e = true;
            return !e;
        }

        protected void BuildCommandLine()
        {
            if (!StringEmpty(gamePathNoExe))
            {
                IsGameInstalled();
            }
        }

        protected bool IsValidInstallDir()
        {
            BuildCommandLine();

            string message;
            if (StringEmpty(gamePathNoExe))
            {
                message = string.Format("The game installation directory could not be found.\nPlease reinstall Horizons.");
                PostWindowMessage(message);
                return false;
            }

            if (!gamePathNoExe.ToLower().EndsWith(mandatoryHorizonsDir.ToLower())
                && !allowPatchToNonHorizonsDir)
            {
                message = string.Format("Horizons needs to be installed to a subfolder named {0} for the updating software to work correctly.\nPlease reinstall Horizons, preferably using the default installation location.", mandatoryHorizonsDir.Substring(0, mandatoryHorizonsDir.Length - 1));
                PostWindowMessage(message);
                return false;
            }

            return true;
        }

        protected bool NeedToQuit()
        {
            if (NewLaunch != null)
            {
                return NewLaunch.NeedToQuit;
            }

            return needToQuit;
        }

        protected bool StringEmpty(string inStr)
        {
            if (inStr == null || inStr.Trim().Length == 0)
            {
                return true;
            }

            return false;
        }

        protected void PostWindowMessage(string mes)
        {
            if (NewLaunch != null)
            {
                NewLaunch.DoActualStatusChanged(true, mes, false, "", "", 0, false, false, false);
            }
        }

        protected DOWNLOAD_RESULT DownloadFiles(out string resultText)
        {
            PostWindowMessage("Logging in, please wait...");
            Uri theUri;

            try
            {
                theUri = new Uri(syncUrl);
                mySite.m_bUseFirewall = false;
                mySite.m_bUsePASVMode = true;
                mySite.m_nPort = theUri.Port;

                mySite.m_strLocalPath = gamePathNoExe;
                mySite.m_nRetries = 4;
                mySite.m_nRetryDelay = 5;

                mySite.m_strAddress = theUri.Host;
                mySite.m_strLogin = "BasicUser";
                mySite.m_strPassword = "YOUR_FTP_PASSWORD";
                mySite.m_strRemotePath = remoteHorizonsDirectory;
                NewLaunch.DownloadSiteInfo = mySite;
            }
            catch (System.Exception ev)
            {
                string sets = string.Format("Problem establishing the ftp connection to {0} to download files.", syncUrl);
                sets += ev.Message;
                sets += ".";
                resultText = sets;
                return SafeReturn(DOWNLOAD_RESULT.DOWNLOAD_FAILED, out resultText);
            }

            PostWindowMessage("Initializing and downloading version information. Please Wait.");
            try
            {
                Directory.CreateDirectory(gamePathNoExe + versionDirectory);
            }

            catch
            {
                // If the directory already exists, it doesn't need to be created.
                // If it needs to be created, we'll throw an error downlaoding later on.
            }
            //Out "Constants" are the FIRST SET OF TEXT FILES DOWNLOADED. If they break, it can throw off the patcher, but 'll usually complete
            //later because we have a vitual "Whatever the old files in the folder were" list
            //This is the file that is used to decicde if a new file should be in the .EXE folder, or fear the fire breather in a cocoon

            //This is the no_updatelist that used to have to be manually updated.  It is unneeded now, but you still have to update a list that is virtually the same to
            //NOT have files deleted.  No_update_list prevents the party who is current from changing files, AND no_delete_list makes sure the files are never deleted.
            //Both contain lists that are EXACTLY the same.
            string noUpdateListPath = gamePathNoExe + versionDirectory + noUpdateListName;
            string noUpdateListRelativePath = versionDirectory + noUpdateListName;
            string bFailedFullUpdate = ReadRegValue(versionRegKeyName, failedFullUpdateName);
            bool doUpdate = !StringEmpty(bFailedFullUpdate);
            if (!doUpdate)
            {
                WriteRegValue(versionRegKeyName, failedFullUpdateName, "Failed");
            }

            //This is the master file list that is used to figure out what is in the current game.

            string masterFilePathAbs = gamePathNoExe + versionDirectory + masterFileListName;
            string srcMasterFileListChecksumRel = versionDirectory + masterFileListChecksumName;

            //Here we download the checksum of the master file list to compare with.
            if (NeedToQuit())
            {
                return SafeReturn(DOWNLOAD_RESULT.DOWNLOAD_ABORTED, out resultText);
            }
            NewLaunch.DownloadFile(srcMasterFileListChecksumRel);
            string masterFileChecksum = gamePathNoExe + versionDirectory + masterFileListChecksumName;

            string masterCheckSum = "0";
            try
            {
                StreamReader sourceCS = new StreamReader(masterFileChecksum);
                if (sourceCS != null)
                {
                    string sField = sourceCS.ReadLine();
                    masterCheckSum = sField;
                    sourceCS.Close();
                }
            }
            catch { }

            string masterListFile = versionDirectory + masterFileListName;
            if (NeedToQuit())
            {
                return SafeReturn(DOWNLOAD_RESULT.DOWNLOAD_ABORTED, out resultText);
            }
            if (NeedToDownload(masterListFile, NewLaunch.myFTP.getFileSize(masterListFile).ToString(), "0", masterCheckSum, true))
            {
                NewLaunch.DownloadFile(masterListFile);
                doUpdate = true;
            }

            //Main block for downloading and decideing what to download.
            //There's a lot of extraneous stuff here, like download where we're creating a list of files to download, and THEN downloading
            //But that's because we want to say "we need to download so and so" before we download it so the text looks like something is happening
            bool bFull = (userWantsFullUpdate ? true : doUpdate);
            if (bFull)
            {
                if (NeedToQuit())
                {
                    return SafeReturn(DOWNLOAD_RESULT.DOWNLOAD_ABORTED, out resultText);
                }


                NewLaunch.DownloadFile(noUpdateListRelativePath);

                // Everything gets filled in now
                noUpdateList.Clear();

                // if we are trying to SAVE space we don't want to add custom stuff to the list to save
                if (!patchingServers)
                {
                    // Try to read what files are in the no_update_file
                    try
                    {
                        StreamReader source = new StreamReader(noUpdateListPath);
                        if (source != null)
                        {
                            string sField = source.ReadLine();
                            while (sField != null && sField.Trim().Length > 0)
                            {
                                noUpdateList.Add(AddToList(sField));
                                sField = source.ReadLine();
                            }
                            source.Close();
                        }
                    }
                    catch { }


                    // No matter what came from the no_update_list, we have to add these
                    //Say "Hey, don't update these files, because you NEED them, or bad things could happen with your account, settings, or validity of your install
                    noUpdateList.Add(AddToList(@"\launcher\"));
                    noUpdateList.Add(AddToList(@"\stats\"));
                    noUpdateList.Add(AddToList(@"\resources_override\"));
                    noUpdateList.Add(AddToList(@"\logs_old\"));
                    noUpdateList.Add(AddToList(@"\logs\"));
                    noUpdateList.Add(AddToList(@"\prefs\"));
                    noUpdateList.Add(AddToList("ClientPrefs_Controls.def"));
                    noUpdateList.Add(AddToList("ClientPrefs_Graphic.def"));
                    noUpdateList.Add(AddToList("ClientPrefs_Main.def"));
                    noUpdateList.Add(AddToList("ClientPrefs.def"));
                    noUpdateList.Add(AddToList(@"resources\interface\UIPersonal.def"));
                    noUpdateList.Add(AddToList(@"resources\interface\UICommunicationPrefs.def"));
                }

                // No matter what came from the no_update_list, we have to add these
                noUpdateList.Add(AddToList(logName));
                noUpdateList.Add(AddToList(masterFileListName));
                noUpdateList.Add(AddToList(masterFileListChecksumName));
                noUpdateList.Add(AddToList(noUpdateListName));
                noUpdateList.Add(AddToList(noDeleteListName));

                //Preparing for download from server
                string noDeleteListPath = gamePathNoExe + versionDirectory + noDeleteListName;
                string noDeleteListRelativePath = versionDirectory + noDeleteListName;

                if (NeedToQuit())
                {
                    return SafeReturn(DOWNLOAD_RESULT.DOWNLOAD_ABORTED, out resultText);
                }


                NewLaunch.DownloadFile(noDeleteListRelativePath);

                // Everything gets filled in now
                noDeleteList.Clear();

                // if we are trying to SAVE space we don't want to add custom stuff to the list to delete
                if (!patchingServers)
                {
                    // Try to read what files are in the no_delete_file
                    try
                    {
                        StreamReader source = new StreamReader(noDeleteListPath);
                        if (source != null)
                        {
                            string sField = source.ReadLine();
                            while (sField != null && sField.Trim().Length > 0)
                            {
                                noDeleteList.Add(AddToList(sField));
                                sField = source.ReadLine();
                            }
                            source.Close();
                        }
                    }
                    catch { }

                    // No matter what came from the no_update_list, we have to add these!
                    noDeleteList.Add(AddToList(@"\version_info\"));
                    noDeleteList.Add(AddToList(@"\world_cache\"));
                    noDeleteList.Add(AddToList(@"\stats\"));
                    noDeleteList.Add(AddToList(@"\resources_override\"));
                    noDeleteList.Add(AddToList(@"\logs_old\"));
                    noDeleteList.Add(AddToList(@"\logs\"));
                    noDeleteList.Add(AddToList(@"\prefs\"));
                    noDeleteList.Add(AddToList("ClientPrefs_Controls.def"));
                    noDeleteList.Add(AddToList("ClientPrefs_Graphic.def"));
                    noDeleteList.Add(AddToList("ClientPrefs_Main.def"));
                    noDeleteList.Add(AddToList("ClientPrefs.def"));
                    noDeleteList.Add(AddToList(@"resources\interface\UIPersonal.def"));
                    noDeleteList.Add(AddToList(@"resources\interface\UICommunicationPrefs.def"));
                    noDeleteList.Add(AddToList(@"\screenshots\"));
                }

                // No matter what came from the no_delete_list, we have to add these
                noDeleteList.Add(AddToList(logName));
                noDeleteList.Add(AddToList(masterFileListName));
                noDeleteList.Add(AddToList(masterFileListChecksumName));
                noDeleteList.Add(AddToList(noUpdateListName));
                noDeleteList.Add(AddToList(noDeleteListName));

                NewLaunch.DoActualStatusChanged(false, "", true, "Finished retrieving file information.\nScanning for files to update...", "", 0, false, false, false);


                if (doThreaded)
                {
                    dlWinThread = StartThread(ThreadFunctions.LoaddeleteList, "DownloadWindowThread", ThreadPriority.Normal);
                    dlThread = StartThread(ThreadFunctions.NewLaunchStartDownloads, "DownloadThread", ThreadPriority.Normal);
                }
                StreamReader source1 = File.Exists(masterFilePathAbs) && new FileInfo(masterFilePathAbs).Length > 0 ? new StreamReader(masterFilePathAbs) : null;
                if (source1 != null)
                {
                    //Read and toss first line that is a checksum for the file.
                    string sField = source1.ReadLine();
                    sField = sField.Trim();

                    sField = source1.ReadLine();

                    for (; !StringEmpty(sField); )
                    {
                        sField = sField.Trim();
                        // Format is: [relative_file_path]<[file_size]<[file_time]<[file_checksum]
                        if (!StringEmpty(sField))
                        {
                            string[] cells = sField.Split('<');
                            if (cells != null && cells.Length >= 4)
                            {
                                NeedToDownload(cells[0].Trim(), cells[1].Trim(), cells[2].Trim(), cells[3].Trim());
                            }

                            if (NeedToQuit())
                            {
                                source1.Close();
                                return SafeReturn(DOWNLOAD_RESULT.DOWNLOAD_ABORTED, out resultText);
                            }
                            sField = source1.ReadLine();
                        }
                    }

                    source1.Close();
                    NewLaunch.FinishedFiles = true;

                    PostWindowMessage("Finished Queueing files.\nWaiting for downloads to finish.");
                }
                else
                {
                    PostWindowMessage("Couldn't open the master file list");
                    return SafeReturn(DOWNLOAD_RESULT.DOWNLOAD_FAILED, out resultText);
                }

                int oldOldCount = 0;
                int oldCount = 0;
                int countTime = 0;

                while (dlThread != null && dlThread.IsAlive)
                {
                    oldCount = NewLaunch.FileCount;
                    if (oldCount == oldOldCount)
                    {
                        countTime = countTime + 1;
                    }
                    else
                    {
                        countTime = 0;
                    }
                    oldOldCount = oldCount;
                    if (countTime >= 30 || (NewLaunch.myFTP != null && NewLaunch.myFTP.HadError))
                    {

                        // we've waited too long and threads are getting lost perhaps.
                        // Abort and restart the download thread and keep going until
                        // we get all the files or run out of timeouts.
                        try
                        {
                            try { dlThread.Abort(); }
                            catch { };
                        }
                        finally
                        {
                            dlThread = null;
                        }
                        NewLaunch.myFTP.close();
                        NewLaunch.myFTP = null;
                        countTime = 0;
                        dlThread = StartThread(ThreadFunctions.NewLaunchStartDownloads, "DownloadThread", ThreadPriority.Highest);


                    }
                    else
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                }
                PostWindowMessage("Updating old file list... Please wait.\n This could take a minute.");

                if (!doThreaded)
                {
                    dlThread = StartThread(ThreadFunctions.NewLaunchStartDownloads, "DownloadThread", ThreadPriority.Normal);
                    dlWinThread = StartThread(ThreadFunctions.LoaddeleteList, "DownloadWindowThread", ThreadPriority.Normal);
                }

                if (dlWinThread != null && dlWinThread.IsAlive)
                {
                    dlWinThread.Join();
                }
            }
            else
            {
                PostWindowMessage("Not performing an update.");
            }




            return SafeReturn(DOWNLOAD_RESULT.DOWNLOAD_SUCCESS, out resultText);
        }
        private DOWNLOAD_RESULT SafeReturn(DOWNLOAD_RESULT retValue, out string res)
        {
            res = retValue.ToString();
            if (NewLaunch != null)
            {
                NewLaunch.FinishedFiles = true;
            }

            return retValue;
        }

        private void LoaddeleteList()
        {
            //Oh look I'm doing something in another function when I should have done it here in the first place.  Sloppy!
            myDelete.masterFilePathAbs = gamePathNoExe;
            myDelete.MasterFileList = masterFileListName;
            myDelete.versionpath = versionDirectory;
            myDelete.LoadList(null, null);
        }
        //Method for deciding what does and dose not need to update
        private bool NeedToDownload(string relativeFilePath, string remoteFileSize, string remoteFileTime, string remoteChecksum)
        {
            return NeedToDownload(relativeFilePath, remoteFileSize, remoteFileTime, remoteChecksum, false);
        }
        //Method that actually does the comparing for relativeFilePath
        private bool NeedToDownload(string relativeFilePath, string remoteFileSize, string remoteFileTime, string remoteChecksum, bool JustCheck)
        {
            bool bAdded = false;
            long remSize = 0;
            try
            {
                if (!IsUnderGamePath(relativeFilePath))
                {
                    return false;
                }

                if (!IsInList(relativeFilePath) || JustCheck)
                {
                    SkipCount = SkipCount + 1;
                    if (SkipCount % 399 == 1)
                    {
                        NewLaunch.DoActualStatusChanged(true, "Checking File(#" + SkipCount.ToString() + "):\n" + shortName(relativeFilePath), false, "", "", 0, false, false, false);
                    }
                    bool isDefTime = true;
                    bool isDefChecksum = false;
                    bool isDefSize = true;
                    string localFilePath = gamePathNoExe + relativeFilePath;
                    DateTime rFileTime = DateTime.FromFileTimeUtc(Convert.ToInt64(remoteFileTime));
                    remSize = Convert.ToInt64(remoteFileSize);
                    if (System.IO.File.Exists(localFilePath))
                    {
                        FileInfo myRef = new FileInfo(localFilePath);
                        DateTime lFileTime = myRef.LastWriteTimeUtc;
                        long lSize = myRef.Length;
                        TimeSpan timeDiff = rFileTime.Subtract(lFileTime);
                        isDefTime = ((timeDiff.TotalMinutes > 5 || timeDiff.TotalMinutes < -5));
                        isDefSize = (lSize != remSize);

                        if (isDefTime && !isDefSize)
                        {
                            // perform checksum
                            uint srcChecksum = Convert.ToUInt32(remoteChecksum, 16);
                            uint locChecksum;
                            System.IO.FileStream fs = myRef.OpenRead();
                            byte[] data = new byte[fs.Length];
                            fs.Read(data, 0, data.Length);
                            fs.Close();
                            locChecksum = CRC32.DoCrc32(data);
                            isDefChecksum = (locChecksum == srcChecksum);

							// If they are same time-wise and checksum-wise, transfer the time
                            // locally because the ftp program has issues transferring it
                            if (isDefChecksum)
                            {
                                myRef.LastWriteTime = rFileTime;
                            }
                        }
                        else
                        {
                            // the file times match ok, don't calculate checksum
                            isDefChecksum = true;
                        }
                    }
                    if (!isDefChecksum || isDefSize)
                    {
                        //Here is where we just do a count of the number of files left to go
                        SkipCountDL++;

                        //If the count is less than 300, we queue the file for download.  It's just for build display reasons.
                        if (SkipCountDL < 300)
                        {
                            bAdded = true;
                        }

                        //This resets the count so that we never stress out the thread allocation elephant
                        if (SkipCountDL > 600)
                        {
                            SkipCountDL = 298;
                        }

                        //This is set to TRUE in every Just Check run that goes through, because otherwise it was really slow.
                        //It allows us to get through the "OldFiles" check at the end without having to recheck a fresh list of the same number of files.
                        if (!JustCheck)
                        {
                            NewLaunch.DoActualStatusChanged(bAdded, "Adding to the download Queue:\n" + shortName(relativeFilePath), false, "", relativeFilePath, remSize, false, false, true);
                        }

                        return true;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        private bool IsUnderGamePath(string relativeFilePath)
        {
            string basePath = Path.GetFullPath(gamePathNoExe);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(gamePathNoExe + relativeFilePath);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        public string shortName(string longName)
        {
            int i = longName.LastIndexOf(@"\", longName.Length - 1, longName.Length);
            if (i > 0)
            {
                return "..." + longName.Substring(i, longName.Length - i);
            }
            return longName;
        }

        public bool IsReadyToClose()
        {
            bool rv = NewLaunch == null || NewLaunch.NeedToQuit;
            if (!rv)
            {
                return patchingDone;
            }
            return rv;
        }

        public void Setup()
        {
            NewLaunch = new update();
            myDelete = new DeleteWindow();
            noUpdateList = new StringCollection();
            noDeleteList = new StringCollection();
            mySite = new FtpSite();
            CRC32 = new SimpleCRC32();
            try
            {
                string theX = ReadRegValue("AltDisplayX");
                string theY = ReadRegValue("AltDisplayY");
                NewLaunch.SetRegion(Convert.ToInt32(theX), Convert.ToInt32(theY));
            }
            catch
            {
                WriteRegValue("AltDisplayX", "0");
                WriteRegValue("AltDisplayY", "0");
            }
            NewLaunch.Show();
        }

        public void NewLaunchStartDownloads()
        {
            NewLaunch.StartDownloads();
        }

        public void GetDNS()
        {
        }

        private bool IsInList(string aName)
        {
            bool found = false;
            foreach (string aString in noUpdateList)
            {
                found = aName.StartsWith(aString) || aName.EndsWith(aString);
                if (found)
                {
                    break;
                }
            }
            return found;
        }

        private string AddToList(string badStr)
        {
            // We have to make sure we lower case it because
            // all the .dll's are lower case
            string goodStr = badStr.ToLower();
            if (badStr.StartsWith(@"\") || badStr.StartsWith("/"))
            {
                goodStr = goodStr.Substring(1, goodStr.Length - 1);
            }
            return goodStr;
        }

        public void ThreadSleep()
        {
        }

        public Thread StartThread(ThreadFunctions myFunction, string aThreadName, ThreadPriority aPriority)
        {
            ThreadStart myStart;
            bool isStartGame = false;
            bool isRunBat = false;
            bool isDownloader = false;
            switch (myFunction)
            {
                case ThreadFunctions.StartGameInWorkerThread:
                    myStart = new ThreadStart(StartGameInWorkerThread);
                    isStartGame = true;
                    break;
                case ThreadFunctions.GetDNS:
                    myStart = new ThreadStart(GetDNS);
                    break;
                case ThreadFunctions.LoaddeleteList:
                    myStart = new ThreadStart(LoaddeleteList);
                    break;
                case ThreadFunctions.myRunCreateAndRunBat:
                    myStart = new ThreadStart(myRunCreateAndRunBat);
                    isRunBat = true;
                    isStartGame = true;
                    break;
                case ThreadFunctions.NewLaunchStartDownloads:
                    myStart = new ThreadStart(NewLaunchStartDownloads);
                    isDownloader = true;
                    break;
                case ThreadFunctions.StartGame:
                    myStart = new ThreadStart(StartGame);
                    break;
                default:
                    myStart = new ThreadStart(ThreadSleep);
                    break;
            }
            aThread = new Thread(myStart);

            aThread.Name = aThreadName;
            aThread.Priority = aPriority;
            aThread.Start();
            if (!doThreaded && !(isStartGame || isRunBat))
            {
                if (isDownloader)
                {
                    int oldOldCount = 0;
                    int oldCount = 0;
                    int countTime = 0;
                    while (aThread != null && aThread.IsAlive)
                    {

                        oldCount = NewLaunch.FileCount;
                        if (oldCount == oldOldCount)
                        {
                            countTime = countTime + 1;
                        }
                        else
                        {
                            countTime = 0;
                        }
                        oldOldCount = oldCount;
                        if (countTime >= 30 || (NewLaunch.myFTP != null && NewLaunch.myFTP.HadError))
                        {
                            try
                            {
                                try { aThread.Abort(); }
                                catch { ; };
                            }
                            finally
                            {
                                aThread = null;
                            }
                            NewLaunch.myFTP.close();
                            countTime = 0;
                            myStart = new ThreadStart(NewLaunchStartDownloads);
                            aThread = new Thread(myStart);
                            aThread.Name = "DownloadThread";
                            aThread.Priority = ThreadPriority.Highest;
                            aThread.Start();
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                }
                else
                {
                    aThread.Join();
                }
            }
            return aThread;
        }
    }
}
