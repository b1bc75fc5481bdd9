namespace SymeDor
{
    // Where and how FTPClient connects: the patch server, its login and the folders on both ends.
    public class FtpSite
    {
        public bool m_bUseFirewall;
        public bool m_bUsePASVMode;
        public int m_nPort;
        public string m_strLocalPath;
        public int m_nRetries;
        public int m_nRetryDelay;
        public string m_strAddress;
        public string m_strLogin;
        public string m_strPassword;
        public string m_strRemotePath;
    }
}
