/*
 * Finds the files under a game folder that no list accounts for, shows them to the user and
 * deletes them once confirmed. LoadList reads two text lists from masterFilePathAbs + versionpath
 * into dictionaries and adds built-in protected entries. It then calls ProcessDir, which walks the
 * folder tree and adds to ListOfFiles each file whose lowercased relative path matches neither
 * dictionary. The caller sets masterFilePathAbs, versionpath and MasterFileList before LoadList
 * runs, and calls ShowWindow after it to decide whether to show the dialog. The Delete button or
 * DoDelete removes every listed file and can store a registry flag that ShowWindow reads later.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using Tst;
using System.Resources;

namespace SymeDor {
	public class DeleteWindow : System.Windows.Forms.Form
	{
		/// <summary>
		/// Keys are relative paths from the master list, lowercased and without a leading
		/// separator; a file is kept only on an exact key match.
		/// </summary>
		private Tst.TstDictionary dicMasterFileList;
		/// <summary>
		/// Keys protect a file when its relative path starts or ends with one of them, so "logs\"
		/// keeps "logs\a.txt" and "clientprefs.def" keeps any path ending in that name.
		/// </summary>
		private Tst.TstDictionary dicNoChangeFileList;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnDelete;
		/// <summary>
		/// Must end with a separator, because ProcessDir cuts this many characters off each full
		/// path to get the relative path.
		/// </summary>
		public string masterFilePathAbs;
		public string versionpath;
		private System.Windows.Forms.ListBox ListOfFiles;
        /// <summary>
        /// Paths are built by plain concatenation, so versionpath must end with a separator too, or
        /// the file name runs into it.
        /// </summary>
        public string MasterFileList;
		private System.ComponentModel.Container components = null;
		string noDeleteFileList = "no_delete_list";
		/// <summary>
		/// Subkey under HKEY_LOCAL_MACHINE that holds the ALWAYSDELETE value.
		/// </summary>
		string horizonsRegKeyName = @"Software\PrireLio\Horizons";
		private System.Windows.Forms.CheckBox chkboxSave;


		public DeleteWindow() {

			InitializeComponent();
		}

		protected override void Dispose( bool disposing ) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DeleteWindow));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.chkboxSave = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.ListOfFiles = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnCancel.BackgroundImage")));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.ForeColor = System.Drawing.SystemColors.ControlLightLight;
			this.btnCancel.Location = new System.Drawing.Point(516, 320);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(60, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnDelete.BackgroundImage")));
			this.btnDelete.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnDelete.ForeColor = System.Drawing.SystemColors.ControlLightLight;
			this.btnDelete.Location = new System.Drawing.Point(456, 320);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(60, 23);
			this.btnDelete.TabIndex = 1;
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// chkboxSave
			// 
			this.chkboxSave.BackColor = System.Drawing.Color.Transparent;
			this.chkboxSave.ForeColor = System.Drawing.SystemColors.ControlLightLight;
			this.chkboxSave.Location = new System.Drawing.Point(8, 320);
			this.chkboxSave.Name = "chkboxSave";
			this.chkboxSave.Size = new System.Drawing.Size(344, 24);
			this.chkboxSave.TabIndex = 3;
			this.chkboxSave.Text = "Always delete and don\'t show me this again.";
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label1.ForeColor = System.Drawing.SystemColors.ControlLightLight;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(568, 80);
			this.label1.TabIndex = 4;
			this.label1.Text = "Zephyr Update needs to remove the following files to ensure the game runs proper" +
				"ly.  Please make sure there are no personal files that you would like to preserve" +
				" in this list.  If there are files you\'d like to preserve, press Cancel and copy" +
				" the files to another folder.  Otherwise, press the Delete button to remove thes" +
				"e files and launch the game.";
			this.label1.UseMnemonic = false;
			// 
			// ListOfFiles
			// 
			this.ListOfFiles.HorizontalScrollbar = true;
			this.ListOfFiles.Location = new System.Drawing.Point(8, 96);
			this.ListOfFiles.Name = "ListOfFiles";
			this.ListOfFiles.Size = new System.Drawing.Size(568, 212);
			this.ListOfFiles.TabIndex = 5;
			this.ListOfFiles.TabStop = false;
			// 
			// DeleteWindow
			// 
			this.AcceptButton = this.btnDelete;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(584, 350);
			this.Controls.Add(this.ListOfFiles);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.chkboxSave);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnCancel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DeleteWindow";
			this.ShowInTaskbar = false;
			this.Text = "Delete Old Files";
			this.TopMost = true;
			this.ResumeLayout(false);

		}

        /// <summary>
        /// DoDelete calls this with null arguments, which is fine because neither argument is read.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e) {
            if (chkboxSave.Checked) {
                // write a bool to the registry that says to save it.
                WriteRegValue("ALWAYSDELETE", "YES");
            }

            // Each delete error is swallowed, so a locked or vanished file does not stop the
            // remaining deletions.
            foreach (string f in ListOfFiles.Items) {
                try {
                    if (File.Exists(f))
                    File.Delete(f);
                }
                catch {
                }

            }
            Close();
        }

	    private void btnCancel_Click(object sender, System.EventArgs e) {
			Close();
		}

		/// <summary>
		/// Has the EventHandler signature, so it can be attached to a form event as well as called
		/// directly.
		/// </summary>
		public void LoadList(Object sender, System.EventArgs e) {
            try {
                dicMasterFileList = new TstDictionary();
                dicNoChangeFileList = new TstDictionary();

                StreamReader sRead = new StreamReader(masterFilePathAbs + versionpath + noDeleteFileList);
                if (sRead != null) {
                    //load normal files
                    string s = sRead.ReadLine();
                    // Reading stops at the first blank line, so any entries after a blank line are
                    // ignored.
                    while ((s != null) && (s.Trim().Length > 0)) {
                        dicNoChangeFileList.Add(AddToList(s), null);
                        s = sRead.ReadLine();
                    }
                    sRead.Close();
                }

                // Built-in protections are added after the file's entries and pass through
                // AddToList, so they share its lowercase key form.
                dicNoChangeFileList.Add(AddToList(@"launcher\"), null);
                dicNoChangeFileList.Add(AddToList(@"version_info\"), null);
                dicNoChangeFileList.Add(AddToList(@"world_cache\"), null);
                dicNoChangeFileList.Add(AddToList(@"stats\"), null);
                dicNoChangeFileList.Add(AddToList(@"resources_override\"), null);
                dicNoChangeFileList.Add(AddToList(@"logs_old\"), null);
                dicNoChangeFileList.Add(AddToList(@"logs\"), null);
                dicNoChangeFileList.Add(AddToList(@"prefs\"), null);
                dicNoChangeFileList.Add(AddToList(@"screenshots\"), null);

                dicNoChangeFileList.Add(AddToList("artifact_update_log"), null);
                dicNoChangeFileList.Add(AddToList("master_file_list"), null);
                dicNoChangeFileList.Add(AddToList("master_file_list_checksum"), null);
                dicNoChangeFileList.Add(AddToList("no_update_list"), null);
                dicNoChangeFileList.Add(AddToList("no_delete_list"), null);
                dicNoChangeFileList.Add(AddToList("ClientPrefs_Controls.def"), null);
                dicNoChangeFileList.Add(AddToList("ClientPrefs_Graphic.def"), null);
                dicNoChangeFileList.Add(AddToList("ClientPrefs_Main.def"), null);
                dicNoChangeFileList.Add(AddToList("ClientPrefs.def"), null);
                dicNoChangeFileList.Add(AddToList(@"resources\interface\UIPersonal.def"), null);
                dicNoChangeFileList.Add(AddToList(@"resources\interface\UICommunicationPrefs.def"), null);
                // In the master list, the first line is skipped. Each later line keeps only the
                // text before its first '<'. For example, "Data\A.bin<x" becomes the key
                // "data\a.bin".
                StreamReader fstreamReadedMast = new StreamReader(masterFilePathAbs + versionpath + MasterFileList);
                if (fstreamReadedMast != null) {
                    //Read Master VERSION line (should always be first line)
                    string s = fstreamReadedMast.ReadLine();
                    // If the master file is empty, s is null here, and the throw lands in the
                    // catch below, so no scan happens.
                    s = s.Trim();

                    //load normal files
                    s = fstreamReadedMast.ReadLine();
                    // Like the no-delete list, this stops at the first blank line; the inner check
                    // only repeats the loop test.
                    while (!StringEmpty(s)) {
                        s = s.Trim();
                        if (!StringEmpty(s)) {
                            string[] ss = s.Split(new char[] { '<' });
                            dicMasterFileList.Add(AddToList(ss[0]), null);
                            s = fstreamReadedMast.ReadLine();
                        }
                    }
                    fstreamReadedMast.Close();
                }
            }
            catch (Exception) {
                // Without both lists every file would be offered, so none is.
                return;
            }
            // Runs only when both lists loaded, since any failure above returns first.
            ProcessDir(masterFilePathAbs);
        }

        public void ProcessDir(string sourceDir) {
            // Process the list of files found in the directory. 
            string[] fileEntries = Directory.GetFiles(sourceDir);
            string s;
            foreach (string fileName in fileEntries) {
                // The relative path is found by cutting masterFilePathAbs off the front, so that
                // path must end with a separator. For example "C:\Game\" and "C:\Game\Logs\a.txt"
                // give "logs\a.txt". A '/' (as Mono joins names) is read as '\' and leading ones
                // dropped. It is lowercased to match the keys made by AddToList.
                s = (fileName.Substring(masterFilePathAbs.Length, fileName.Length - masterFilePathAbs.Length)).Replace('/', '\\').TrimStart('\\').ToLower();
                // A file is offered for deletion only when it is neither an exact master entry nor
                // protected by a prefix or suffix.
                if (!Contains(s) && !IsInList(s)) {
                    ListOfFiles.Items.Add(fileName);
                }
            }         
            // Recurse into subdirectories of this directory.
            string[] subdirEntries = Directory.GetDirectories(sourceDir);
            foreach (string subdir in subdirEntries)
                // Do not iterate through reparse points
                if ((File.GetAttributes(subdir) & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
                    ProcessDir(subdir);
        }

		/// <summary>
		/// Walks FileSystemInfo entries recursively with the same filter as ProcessDir. Unlike
		/// ProcessDir, it does not turn '/' into '\' or strip leading separators. A failure on one
		/// entry skips just that entry, and false comes back only if the outer loop itself throws.
		/// </summary>
		private bool ListFilesInDirectory(FileSystemInfo[] objectsToCheck) {
			try {
                string s;
				for (int i = 0;i < objectsToCheck.Length; i++) {
					try {
						s = objectsToCheck[i].FullName;
						if (Directory.Exists(s)) {
							DirectoryInfo deleteSubDirectoryInfo = new DirectoryInfo(s);

							FileSystemInfo[] subDirectoryInfos = deleteSubDirectoryInfo.GetFileSystemInfos();
									
							ListFilesInDirectory(subDirectoryInfos);
						}
						else if (File.Exists(s)) {
                            string relative = (s.Substring(masterFilePathAbs.Length, s.Length - masterFilePathAbs.Length)).ToLower();
                            if (!Contains(relative) && !IsInList(relative)) {
                                ListOfFiles.Items.Add(s);
                            }
						}
					}
					catch {
					}
				}
			}
			catch {
				return false;
			}
			return true;
		}

        private bool Contains(string aName) {
            return dicMasterFileList.Contains(aName);
        }

        /// <summary>
        /// Scans every key linearly until the first prefix or suffix hit, so the cost grows with
        /// the size of the protected list.
        /// </summary>
        private bool IsInList(string aName) {
            DictionaryEntry de;
            bool found = false;
            TstDictionaryEnumerator ie = dicNoChangeFileList.GetEnumerator();
            while (ie.MoveNext()) {
                de = ie.Current;
                found = aName.StartsWith((string)de.Key) || aName.EndsWith((string)de.Key);
                if (found) break;
            }
            return found;
        }

        /// <summary>
        /// Lowercases the string, drops one leading '\' or '/', then trims whitespace. For example,
        /// "\Launcher\" gives "launcher\". Leading spaces block the separator check, because the
        /// string is only trimmed afterward.
        /// </summary>
        private string AddToList(string badStr) {
            string goodStr = badStr.ToLower();
            if (badStr.StartsWith("\\") || badStr.StartsWith("/")) {
                goodStr = goodStr.Substring(1, goodStr.Length - 1);
            }
            return goodStr.Trim();
        }

        protected bool StringEmpty(string inStr) {
            return (inStr == null ) || inStr.Trim().Length == 0;
        }

        /// <summary>
        /// Call after LoadList. The dialog is shown only when something is listed and the stored
        /// flag does not start with "YES".
        /// </summary>
        public bool ShowWindow() {
            // see if this dialog should be shown to the user
            string alwaysDelete = this.ReadRegValue("ALWAYSDELETE");
            // A missing value gives null and a missing key gives "" through ReadRegValue's catch;
            // both count as not set.
            bool alwaysDeleteFiles = ((alwaysDelete != null) && (alwaysDelete.StartsWith("YES")));
            return (ListOfFiles.Items.Count != 0) && !alwaysDeleteFiles ;
		}

        /// <summary>
        /// Deletes without showing the dialog, along the same path as the button. That includes
        /// storing the flag if the box happens to be ticked.
        /// </summary>
        public void DoDelete() {
            btnDelete_Click(null, null);
        }

        /// <summary>
        /// Creates the subkey if needed. Writing under HKEY_LOCAL_MACHINE can fail without enough
        /// rights; then the message goes to WriteStatus and false is returned.
        /// </summary>
        protected bool WriteRegValue( string ValueOf, string ThingToWrite) {
            try {
                RegistryKey pLocalMachine = Registry.LocalMachine;
                using (RegistryKey pHorizonsReg = pLocalMachine.CreateSubKey(horizonsRegKeyName))
                    pHorizonsReg.SetValue(ValueOf, ThingToWrite);
                return true;
            }
            catch (Exception ex) {
                WriteStatus(ex.Message);
                return false;
            }
        }

        protected string ReadRegValue(string ValueOf) {
            try {
                RegistryKey pLocalMachine = Registry.LocalMachine;
                // If the subkey is absent, OpenSubKey yields null, the GetValue call throws, and
                // the catch returns "".
                using (RegistryKey pHorizonsReg = pLocalMachine.OpenSubKey(horizonsRegKeyName))
                    return (string)pHorizonsReg.GetValue(ValueOf);
            }
            catch {
                return "";
            }
        }


        void WriteStatus( string temp ) {
        }
    }
}
