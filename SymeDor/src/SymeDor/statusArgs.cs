/*
 * Declares one enumeration naming thread tasks and one naming download outcomes, plus StatusArgs,
 * a plain holder for status-update values.
 */
namespace SymeDor
{
    public enum ThreadFunctions {
        StartGameInWorkerThread,
        GetDNS,
        StartGame,
        LoaddeleteList,
        myRunCreateAndRunBat,
        NewLaunchStartDownloads,
    }
    public enum DOWNLOAD_RESULT
    {
        DOWNLOAD_FAILED,
        FILE_UP_TO_DATE,
        DOWNLOAD_SUCCESS,
        DOWNLOAD_ABORTED,
        FILES_NOT_DELETED
    }

	public class StatusArgs
	{
		public bool updateStatus;
		public string Status1;
		public bool updateStatus2;
		public string Status2;
		public string relPathToUpdate;
		public bool AddToaDownloaded;
		public bool DelFromlbDownload;
		public bool AddTolbDownload;
		/// <summary>
		/// Each parameter is copied to the field with the same name minus its leading a; nothing is
		/// validated, so null strings are stored as given.
		/// </summary>
		public StatusArgs(bool aupdateStatus, string aStatus1,bool aupdateStatus2, string aStatus2, 
			string arelPathToUpdate,bool aAddToaDownloaded,bool aDelFromlbDownload,bool aAddTolbDownload)
		{
			updateStatus=aupdateStatus;
			Status1=aStatus1;
			updateStatus2=aupdateStatus2;
			Status2=aStatus2;
			relPathToUpdate=arelPathToUpdate;
			AddToaDownloaded=aAddToaDownloaded;
			DelFromlbDownload=aDelFromlbDownload;
			AddTolbDownload=aAddTolbDownload;
		}
	}
}
