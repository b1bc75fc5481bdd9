using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace SymeDor
{
	/// <summary>
	/// The patch progress window: two status lines, the download queue, a bar for the whole patch
	/// and one for the current file, Cancel and Minimize. It has no border and moves by dragging.
	/// </summary>
	public partial class update : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.ProgressBar progressBar2;
		private System.Windows.Forms.ListBox lbDownload;
		private System.Windows.Forms.Label lblStatus1;
		private System.Windows.Forms.Label lblStatus2;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnMinimize;
		private System.ComponentModel.Container components = null;

		private ArrayList aDownloaded = new ArrayList();
		private int lastCount;
		public int FileCount;
		private bool startStats;
		private bool endStats;
		private bool doThread;
		// Odd retry counts fetch the zipped form, so the first try is the .auc.
		private int doAucFirst = 1;
		private string compressedExt = ".auc";
		private Point mouse_offset;

		public FTPClient myFTP;
		public FtpSite DownloadSiteInfo;
		public bool NeedToQuit;
		public bool FinishedFiles;
		public bool FileError;

		public update()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblStatus1 = new System.Windows.Forms.Label();
			this.lblStatus2 = new System.Windows.Forms.Label();
			this.lbDownload = new System.Windows.Forms.ListBox();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.progressBar2 = new System.Windows.Forms.ProgressBar();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnMinimize = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblStatus1
			// 
			this.lblStatus1.ForeColor = System.Drawing.Color.White;
			this.lblStatus1.Location = new System.Drawing.Point(8, 8);
			this.lblStatus1.Name = "lblStatus1";
			this.lblStatus1.Size = new System.Drawing.Size(424, 48);
			this.lblStatus1.TabIndex = 0;
			this.lblStatus1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.update_MouseDown);
			this.lblStatus1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.update_MouseMove);
			// 
			// lblStatus2
			// 
			this.lblStatus2.ForeColor = System.Drawing.Color.White;
			this.lblStatus2.Location = new System.Drawing.Point(8, 56);
			this.lblStatus2.Name = "lblStatus2";
			this.lblStatus2.Size = new System.Drawing.Size(424, 48);
			this.lblStatus2.TabIndex = 1;
			this.lblStatus2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.update_MouseDown);
			this.lblStatus2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.update_MouseMove);
			// 
			// lbDownload
			// 
			this.lbDownload.ForeColor = System.Drawing.Color.White;
			this.lbDownload.HorizontalScrollbar = true;
			this.lbDownload.Location = new System.Drawing.Point(8, 112);
			this.lbDownload.Name = "lbDownload";
			this.lbDownload.Size = new System.Drawing.Size(424, 95);
			this.lbDownload.TabIndex = 2;
			this.lbDownload.TabStop = false;
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(8, 216);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(424, 16);
			this.progressBar1.TabIndex = 3;
			this.progressBar1.Visible = false;
			// 
			// progressBar2
			// 
			this.progressBar2.Location = new System.Drawing.Point(8, 240);
			this.progressBar2.Name = "progressBar2";
			this.progressBar2.Size = new System.Drawing.Size(424, 16);
			this.progressBar2.TabIndex = 4;
			this.progressBar2.Visible = false;
			this.progressBar2.Click += new System.EventHandler(this.progressBar2_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.ForeColor = System.Drawing.Color.White;
			this.btnCancel.Location = new System.Drawing.Point(372, 264);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(60, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnMinimize
			// 
			this.btnMinimize.ForeColor = System.Drawing.Color.White;
			this.btnMinimize.Location = new System.Drawing.Point(304, 264);
			this.btnMinimize.Name = "btnMinimize";
			this.btnMinimize.Size = new System.Drawing.Size(64, 23);
			this.btnMinimize.TabIndex = 6;
			this.btnMinimize.Text = "Minimize";
			this.btnMinimize.Click += new System.EventHandler(this.btnMinimize_Click);
			// 
			// update
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(440, 296);
			this.Controls.Add(this.lblStatus1);
			this.Controls.Add(this.lblStatus2);
			this.Controls.Add(this.lbDownload);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.progressBar2);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnMinimize);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "update";
			this.Text = "Horizons Patcher";
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.update_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.update_MouseMove);
			this.ResumeLayout(false);

		}

		private void update_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			mouse_offset = new Point(-e.X, -e.Y);
		}

		public void SetRegion(int x, int y)
		{
			this.StartPosition = FormStartPosition.Manual;
			this.Location = new Point(x, y);
		}

		// Applies a status change on the window's thread before it returns: the two status lines,
		// and the queue (lbDownload) and the list of files done (aDownloaded).
		public void DoActualStatusChanged(bool updateStatus, string status1, bool updateStatus2, string status2, string relPath, long fileSize, bool addToaDownloaded, bool delFromlbDownload, bool addTolbDownload)
		{
			StatusArgs args = new StatusArgs(updateStatus, status1, updateStatus2, status2, relPath, addToaDownloaded, delFromlbDownload, addTolbDownload);
			if (InvokeRequired)
			{
				try
				{
					Invoke((MethodInvoker)delegate { StatusChanged(args); });
				}
				catch (InvalidOperationException)
				{
					// The window was closed (quitLauncher) while a download went on.
				}
			}
			else
			{
				StatusChanged(args);
			}
		}

		private void StatusChanged(StatusArgs args)
		{
			if (args.updateStatus)
			{
				lblStatus1.Text = args.Status1;
			}
			if (args.updateStatus2)
			{
				lblStatus2.Text = args.Status2;
			}
			using (TimedLock.Lock(this))
			{
				if (args.AddTolbDownload)
				{
					lbDownload.Items.Add(args.relPathToUpdate);
				}
				if (args.DelFromlbDownload)
				{
					lbDownload.Items.Remove(args.relPathToUpdate);
				}
				if (args.AddToaDownloaded)
				{
					aDownloaded.Add(args.relPathToUpdate);
				}
			}
		}
	}
}
