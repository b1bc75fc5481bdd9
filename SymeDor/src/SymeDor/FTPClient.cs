/*
 * Speaks FTP to the patch server over one control connection and opens a separate data connection
 * for each file. login connects, reads the greeting and steps through USER, PASS and TYPE I; every
 * later exchange goes through Command, which writes at most one line and reads one reply. A
 * download is three calls in a fixed order: predownload opens the data connection and sends RETR,
 * IsDonegrapBuffer is called until it returns true, and postdownload closes the file and reads the
 * server's closing reply. The transferStarted and transferFailed flags carry the outcome of the
 * first two calls to the third.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SymeDor
{
    // The patcher's FTP client: logs in to the patch server, asks for a file's size and time, and
    // downloads a file one block at a time (predownload, IsDonegrapBuffer, postdownload).
    public class FTPClient
    {
        /// <summary>
        /// The most bytes that one IsDonegrapBuffer call reads and writes, and the size of buffer.
        /// </summary>
        public const int BLOCK_SIZE = 8192;
        public int cSocketTimer;
        /// <summary>
        /// Set by a failed connect or a failed command; needToLogin then reports true, so the next
        /// login starts over.
        /// </summary>
        public bool HadError;
        private FtpSite site;
        private TcpClient control;
        private StreamReader reader;
        /// <summary>
        /// True only after the server accepted the password and TYPE I; close clears it.
        /// </summary>
        private bool loggedIn;
        private TcpClient data;
        private Stream dataStream;
        private FileStream localFile;
        /// <summary>
        /// Set once the server accepts RETR; postdownload reads a closing reply only while it is
        /// set.
        /// </summary>
        private bool transferStarted;
        /// <summary>
        /// Set when the connect or a read fails during the transfer; it makes postdownload return
        /// false even when the server replies 226.
        /// </summary>
        private bool transferFailed;
        private byte[] buffer = new byte[BLOCK_SIZE];

        public FTPClient(FtpSite site)
        {
            this.site = site;
        }

        public bool needToLogin()
        {
            return !loggedIn || HadError;
        }

        public bool login()
        {
            if (!needToLogin())
            {
                return true;
            }
            // close drops any earlier control and data sockets, so a login after an error starts
            // from a fresh connection.
            close();
            HadError = false;
            try
            {
                control = new TcpClient(site.m_strAddress, site.m_nPort);
                // After 30 seconds with no reply line, ReadLine throws and Command turns that into
                // code 0 instead of hanging.
                control.ReceiveTimeout = 30000;
                reader = new StreamReader(control.GetStream(), Encoding.UTF8);
            }
            catch (Exception)
            {
                HadError = true;
                return false;
            }
            string reply;
            int code = Command(null, out reply);
            // Each step runs only when the one before got its expected code. A server that answers
            // USER with 230 skips PASS and still logs in, while any other reply leaves code short
            // of 230 and the login fails.
            if (code == 220)
            {
                code = Command("USER " + site.m_strLogin, out reply);
            }
            if (code == 331)
            {
                code = Command("PASS " + site.m_strPassword, out reply);
            }
            loggedIn = code == 230 && Command("TYPE I", out reply) == 200;
            HadError = !loggedIn;
            return loggedIn;
        }

        public void close()
        {
            closeData();
            if (control != null)
            {
                control.Close();
                control = null;
            }
            loggedIn = false;
        }

        public long getFileSize(string relPath)
        {
            string reply;
            if (Command("SIZE " + RemoteName(relPath), out reply) == 213)
            {
                // The reply reads "213 <size>", so the text from index 4 on is the size in bytes.
                return Convert.ToInt64(reply.Substring(4).Trim());
            }
            return -1;
        }

        public DateTime getFileModifiedDateTime(string relPath)
        {
            string reply;
            if (Command("MDTM " + RemoteName(relPath), out reply) == 213)
            {
                // The 14 digits after "213 " are a UTC timestamp, and the DateTime that comes back
                // stays in UTC.
                return DateTime.ParseExact(reply.Substring(4, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            }
            // Any other reply gives the current local time instead.
            return DateTime.Now;
        }

        // Opens the data connection and asks for the file; false when the server refuses it.
        public bool predownload(string relPath, string localPath, bool unused)
        {
            // Cleared so that a failure on an earlier file does not carry over to this one.
            transferFailed = false;
            TcpListener listener = null;
            string reply;
            try
            {
                if (site.m_bUsePASVMode)
                {
                    if (Command("PASV", out reply) != 227)
                    {
                        return false;
                    }
                    // 227 Entering Passive Mode (h1,h2,h3,h4,p1,p2)
                    string[] numbers = reply.Split('(', ')')[1].Split(',');
                    // The port is p1*256+p2: the reply "(127,0,0,1,19,137)" gives 19*256+137 =
                    // 5001. The host numbers are not used; the connection goes to the control
                    // connection's address.
                    data = new TcpClient(site.m_strAddress, Convert.ToInt32(numbers[4]) * 256 + Convert.ToInt32(numbers[5]));
                }
                else
                {
                    // Active mode listens on the control connection's local address, on a port the
                    // system picks, and tells the server to connect there.
                    IPAddress address = ((IPEndPoint)control.Client.LocalEndPoint).Address;
                    listener = new TcpListener(address, 0);
                    listener.Start();
                    int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                    // PORT sends the address with commas in place of dots and splits the port into
                    // two bytes, so port 5001 goes out as 19,137.
                    if (Command("PORT " + address.ToString().Replace('.', ',') + "," + port / 256 + "," + port % 256, out reply) != 200)
                    {
                        return false;
                    }
                }
                int code = Command("RETR " + RemoteName(relPath), out reply);
                // 150 and 125 both mean the server opened, or is opening, the data connection.
                if (code != 150 && code != 125)
                {
                    closeData();
                    return false;
                }
                transferStarted = true;
                if (listener != null)
                {
                    // In active mode the server connects only after RETR, so the accept has to
                    // follow the command.
                    data = listener.AcceptTcpClient();
                }
                data.ReceiveTimeout = 30000;
                dataStream = data.GetStream();
                // Creates the local folders that the relative path needs; FileMode.Create then
                // replaces any existing file.
                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                localFile = new FileStream(localPath, FileMode.Create, FileAccess.Write);
                return true;
            }
            catch (Exception)
            {
                transferFailed = true;
                closeData();
                return false;
            }
            finally
            {
                // The listener serves only the one accept, and stopping it leaves the accepted
                // connection open.
                if (listener != null)
                {
                    listener.Stop();
                }
            }
        }

        // Moves one block to the local file; true once the file is done or the transfer failed.
        public bool IsDonegrapBuffer()
        {
            try
            {
                // Read blocks until data arrives, the stream ends or 30 seconds pass. A count of 0
                // means the server closed the data connection and the file is complete.
                int count = dataStream.Read(buffer, 0, BLOCK_SIZE);
                if (count > 0)
                {
                    localFile.Write(buffer, 0, count);
                    return false;
                }
            }
            catch (Exception)
            {
                // A timeout or a reset also returns true, which ends the caller's loop;
                // postdownload then reports the failure.
                transferFailed = true;
            }
            return true;
        }

        // Ends the transfer; true only when the whole file arrived.
        public bool postdownload(string relPath, string localPath, bool unused)
        {
            // Closing the local file flushes it before the result is decided.
            closeData();
            if (!transferStarted)
            {
                return false;
            }
            transferStarted = false;
            string reply;
            // Reads the reply the transfer left on the control connection; 226 means the server
            // finished sending.
            return Command(null, out reply) == 226 && !transferFailed;
        }

        private string RemoteName(string relPath)
        {
            // The remote path is joined without a separator, so it must end in '/'. With "/live/",
            // data\Map.dat becomes /live/data/Map.dat.
            return site.m_strRemotePath + relPath.Replace('\\', '/');
        }

        // Sends a command (none to read the greeting or a transfer's end) and returns the reply's
        // code; a lost connection gives 0 and sets HadError.
        private int Command(string command, out string reply)
        {
            reply = "";
            try
            {
                if (command != null)
                {
                    // Each FTP command line ends with CR LF.
                    byte[] line = Encoding.UTF8.GetBytes(command + "\r\n");
                    control.GetStream().Write(line, 0, line.Length);
                }
                reply = reader.ReadLine();
                // A reply of several lines starts with "NNN-" and ends with "NNN ".
                if (reply.Length > 3 && reply[3] == '-')
                {
                    // Drops every line up to the one that starts with the same code and a space,
                    // so reply keeps the first line.
                    while (!reader.ReadLine().StartsWith(reply.Substring(0, 3) + " "))
                    {
                    }
                }
                // The code is the first three characters, so "226 Transfer complete" gives 226. A
                // closed stream makes reply null, and the throw that follows lands in the catch.
                return Convert.ToInt32(reply.Substring(0, 3));
            }
            catch (Exception)
            {
                HadError = true;
                return 0;
            }
        }

        /// <summary>
        /// Leaves the control connection open, so the next file reuses the same login.
        /// </summary>
        private void closeData()
        {
            if (localFile != null)
            {
                localFile.Close();
                localFile = null;
            }
            if (data != null)
            {
                data.Close();
                data = null;
            }
        }
    }
}
