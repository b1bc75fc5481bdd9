/*
 * Drives the download window. StartDownloads works through the lbDownload queue one path at a
 * time, DoDownload fetches a path over an FTPClient and retries by calling itself, and
 * DownloadFile fetches a single path outside the queue. These methods share the connection in
 * myFTP, which is rebuilt whenever it reports an error or needs a login. Queue reads go through
 * TimedLock on the form, and NeedToQuit, set by the cancel button, ends the loop.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using ICSharpCode.SharpZipLib.Zip;
namespace SymeDor
{
	public partial class update : System.Windows.Forms.Form
	{
		public void StartDownloads()
		{
         	progressBar1.Visible=true;
         	progressBar2.Visible=true;
			endStats=false;
			startStats=true;
			FileCount=0;

			// Runs until FinishedFiles is set and the queue is empty; each check refreshes
			// lastCount.
			while(ContinueLoopWithMutex())
			{
                if (myFTP != null && myFTP.HadError)
                {
                    myFTP.close();
                    myFTP = null;
                }
                if (myFTP == null || myFTP.needToLogin())
                {
                    myFTP = new FTPClient(DownloadSiteInfo);
                    // Ten failed logins set FileError and end the whole loop.
                    int retry = 0;
                    while (retry < 10 && !myFTP.login())
                    {
                        retry++;
                    }
                    if (retry == 10)
                    {
                        FileError = true;
                        break;
                    }

                }
                if (NeedToQuit)
                    break;
				string PatchThis;
				// Nothing is queued yet but more may arrive, so the loop waits a second and checks
				// again.
				if (this.lastCount <= 0)
				{
					Thread.Sleep(1000); 
					continue;
				}
				FileCount++;
				// Keeps the counter bounded by wrapping it back to 99 once it passes 300.
				if (FileCount>300)
				{
					FileCount=99;
				}
				using (TimedLock.Lock(this))
				{
                    // Reads the head item under the lock without removing it here.
                    PatchThis = (string)lbDownload.Items[0];
				}
				DoDownload(PatchThis,doAucFirst,0);
				DoActualStatusChanged(false,"",false,"",PatchThis,myFTP.getFileSize(PatchThis),true,true,false);
			}
			if (myFTP != null)
				myFTP.close();
			endStats=true;
			startStats=false;
			progressBar1.Visible=false;
			progressBar2.Visible=false;
			progressBar1.Maximum=100;
			progressBar1.Value=99;
         	progressBar2.Maximum=100;
         	progressBar2.Value=99;
			DoActualStatusChanged(false,"",true,"","",0,false,false,false);

		}
		private bool ContinueLoopWithMutex()
		{
			using(TimedLock.Lock(this))
			{
				lastCount = lbDownload.Items.Count;
				return !FinishedFiles || lastCount>0;
			}
		}
		private bool DoDownload(string RelPath, int retryCount, int offset)
		{
			bool DidWork =false;
			string tempRelPath = RelPath;
			// Odd retry counts fetch the compressed variant and even counts fetch the plain file,
			// so successive attempts alternate between the two.
			if (retryCount % 2 == 1)
			{
				tempRelPath+=compressedExt;
			}
			string LocPath = DownloadSiteInfo.m_strLocalPath+tempRelPath;
		
			DoActualStatusChanged(false,"",true,"Now Downloading\n"+ "" + shortName(tempRelPath) + " ",
				"",0,false,false,false);
						
            progressBar1.Maximum = aDownloaded.Count + lbDownload.Items.Count;
			progressBar1.Value = aDownloaded.Count;
			progressBar2.Value =0;
			if (myFTP != null && myFTP.HadError)
			{
				myFTP.close();
				myFTP = null;
			}
			if (myFTP == null || myFTP.needToLogin())
			{
				myFTP = new FTPClient(DownloadSiteInfo);
				int retry =0;
				while(retry < 10 && !myFTP.login())
				{
					retry++;
				}
				if (retry==10)
				{
					DoActualStatusChanged(false,"",true,
						"Can't Download:"+ "\n"
						+ shortName(tempRelPath) + " ",
						"",0,false,false,false);
					DidWork = false;
					this.FileError=true;
					return DidWork;
				}

			}
			long fileSize= myFTP.getFileSize(tempRelPath);
			try
			{
                // Convert.ToInt32 throws for sizes too large for an int, and the catch then falls
                // back to Int32.MaxValue.
                progressBar2.Maximum = Convert.ToInt32(fileSize * 6 / FTPClient.BLOCK_SIZE) + 1;
			}
			catch
			{
				progressBar2.Maximum = Int32.MaxValue;
			}
			
			bool didStart = false;
            didStart = myFTP.predownload(tempRelPath, LocPath, false);

            if (didStart)
			{
                Random generator = new Random();
                myFTP.cSocketTimer = generator.Next(100000);
                // Busy-waits on the transfer; once Value would pass Maximum the setter throws, and
                // the catch resets the bar to half.
                while (!myFTP.IsDonegrapBuffer())
                {
					try
					{
						myFTP.cSocketTimer++;
						progressBar2.Value++;
                        this.FileCount++;
					}
					catch
					{
						progressBar2.Value = progressBar2.Maximum / 2;
					}

                }
				myFTP.cSocketTimer=0;
			}
            // postdownload runs even when predownload failed, and both must succeed for the
            // attempt to count.
            didStart = myFTP.postdownload(tempRelPath, LocPath, false) && didStart;
            if (didStart)
			{
				if (retryCount % 2 == 1)
				{
					threadUnzip onetUnzip = new threadUnzip(tempRelPath,LocPath,myFTP.getFileModifiedDateTime(tempRelPath));
					DidWork= onetUnzip.UncompressAndDelete();
					didStart = DidWork;
					this.FileError = (!DidWork || this.FileError);
				}
				else 
				{
					DidWork=true;
				}
			}
			progressBar2.Value = progressBar2.Maximum;
			if (!didStart)
			{
				int newRetryCount = retryCount+1;
				// The limit adds doAucFirst so the number of attempts stays the same: with
				// m_nRetries 3, counts 0 to 3 or counts 1 to 4 both give four attempts.
				if (newRetryCount<= DownloadSiteInfo.m_nRetries+doAucFirst)
				{
					DidWork=DoDownload(RelPath, newRetryCount, offset);
				}
				else
				{
					DoActualStatusChanged(false,"",true,
						"Can't Download:"+ "\n"
						+ shortName(tempRelPath) + " ",
						"",0,false,false,false);
					DidWork= false;
					this.FileError=true;
				}
			}
			return DidWork;
		}
		
		public void DownloadFile(string relPath)
		{
			progressBar1.Visible=true;
			progressBar2.Visible=true;
			doThread=false;
			if (myFTP == null)
			{
				myFTP = new FTPClient(DownloadSiteInfo);
			}
			// Stops at the first successful login or after ten failures, and the download goes
			// ahead either way.
			for(int retry=0;!myFTP.login() && retry<10;retry++)
			{
			}

			DoDownload(relPath,doAucFirst, 1) ;
			DoActualStatusChanged(false,"",false,"",relPath,myFTP.getFileSize(relPath),true,false,false);
			progressBar1.Visible=false;
			progressBar2.Visible=false;

		}

		
		public string shortName(string longName)
		{
			// Searches backward over the whole string; dir\sub\a.txt gives ...\a.txt, while a path
			// with no backslash, or with one only at index 0, is returned unchanged.
			int startShortName =longName.LastIndexOf("\\",longName.Length-1,longName.Length);
			if (startShortName>0)
			{
				return "..."+longName.Substring(startShortName,longName.Length-startShortName);
			}
			else
			{
				return longName;
			}

		}
		
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
            // This only sets the flag; StartDownloads sees it on its next pass and stops.
            NeedToQuit = true;
            DoActualStatusChanged(false, "", true, "Closing Window, Please Wait.", "", 0, false, false, false);
		}

		private void btnMinimize_Click(object sender, System.EventArgs e)
		{
            this.WindowState = FormWindowState.Minimized;
		}

		private void progressBar2_Click(object sender, System.EventArgs e)
		{
		
		}

		private void update_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Left) 
			{
				System.Drawing.Point mousePos = System.Windows.Forms.Control.MousePosition;
				// Adding mouse_offset keeps the grab point fixed, so the form follows the cursor
				// in screen coordinates.
				mousePos.Offset(mouse_offset.X, mouse_offset.Y);
				Location = mousePos;
			}
		}
	}
}
