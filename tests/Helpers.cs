/*
 * Helpers shared by the tests. Ui pumps Windows Forms messages and reaches non-public members by
 * reflection, and Answerer closes modal boxes from a pool thread. Files makes temp folders and
 * executable scripts, RegistryGuard saves the launcher's registry values and puts them back, and
 * FtpServer runs pyftpdlib as a child process. Tests wait by pumping messages rather than
 * sleeping, so forms owned by the test thread keep working while it waits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// The tests share the registry and the window system.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HorizonsTests
{
    static class Ui
    {
        // Pumps this thread's messages until the condition holds; false after the timeout.
        public static bool PumpUntil(Func<bool> condition, int seconds = 60)
        {
            // The deadline is checked only between calls, so one slow condition can run past it.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                // DoEvents lets forms owned by this thread paint and handle input while the test
                // waits.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public static Form FindForm(string title)
        {
            // Copies OpenForms first, because a form opening or closing during the loop would
            // change the collection while it is being enumerated.
            foreach (Form form in new System.Collections.ArrayList(Application.OpenForms))
            {
                // The first form whose title matches exactly is returned; null when there is none.
                if (form.Text == title)
                {
                    return form;
                }
            }
            return null;
        }

        // Pumps until a window with this title is open and shown.
        public static Form WaitForForm(string title, int seconds = 60)
        {
            Form form = null;
            Assert.True(PumpUntil(delegate
            {
                form = FindForm(title);
                // A form must be visible and have a handle before it can take the Invoke calls
                // that Answer makes.
                return form != null && form.IsHandleCreated && form.Visible;
            }, seconds), "no window \"" + title + "\" showed");
            return form;
        }

        // Answers a (modal) window on the thread that runs it.
        public static void Answer(Form form, DialogResult answer)
        {
            // Setting DialogResult on a modal form closes it and makes ShowDialog return that
            // value.
            form.Invoke((MethodInvoker)delegate { form.DialogResult = answer; });
        }

        public static object Get(object target, string field)
        {
            // Looks only at the runtime type, so a private field declared on a base class is not
            // found; GetField then returns null and the call throws.
            return target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
        }

        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(target, value);
        }

        public static object Call(object target, string method, params object[] args)
        {
            // Finds the method by name alone, so an overloaded name throws
            // AmbiguousMatchException.
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(target, args);
        }
    }

    // Answers each window with this title as it shows, from another thread, for modal boxes that
    // block the test's own thread; counts them until disposed.
    class Answerer : IDisposable
    {
        /// <summary>
        /// Incremented on the pool thread; it tells how many windows were answered.
        /// </summary>
        public int Count;
        /// <summary>
        /// Volatile, so the pool thread sees the write that Dispose makes.
        /// </summary>
        private volatile bool stopped;

        public Answerer(string title, DialogResult answer)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                while (!stopped)
                {
                    Form form = Ui.FindForm(title);
                    // A DialogResult of None marks a form not yet answered, so a window the loop
                    // sees again before it closes is counted once.
                    if (form != null && form.IsHandleCreated && form.Visible && form.DialogResult == DialogResult.None)
                    {
                        Ui.Answer(form, answer);
                        Count++;
                    }
                    // Polls every 50 ms, so the thread stops within one poll after Dispose.
                    Thread.Sleep(50);
                }
            });
        }

        public void Dispose()
        {
            stopped = true;
        }
    }

    static class Files
    {
        public static string TempDir()
        {
            // A GUID in the name keeps each folder apart from every other one.
            string dir = Path.Combine(Path.GetTempPath(), "horizons-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // The checkout's stubs/ folder, found above the test's output folder.
        public static string StubsDir()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the output folder until a folder that contains stubs is found.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "stubs");
        }

        public static void WriteScript(string path, string body)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            // The script has to be executable to be started directly as a program.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }
    }

    // Saves the values of HKLM\Software\PrireLio\Horizons and of its version key, and puts them
    // back when disposed.
    class RegistryGuard : IDisposable
    {
        public const string Key = @"Software\PrireLio\Horizons";
        private Dictionary<string, Dictionary<string, object>> saved = new Dictionary<string, Dictionary<string, object>>();

        public RegistryGuard()
        {
            // Saves both the main key and its version subkey; a key that does not exist is saved
            // as an empty set of values.
            foreach (string key in new[] { Key, Key + @"\version" })
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(key))
                {
                    if (rk != null)
                    {
                        foreach (string name in rk.GetValueNames())
                        {
                            values[name] = rk.GetValue(name);
                        }
                    }
                }
                saved[key] = values;
            }
        }

        public void Set(string name, string value, string key = Key)
        {
            // CreateSubKey opens the key or creates it, so Set also works when the key does not
            // exist yet.
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(key))
            {
                rk.SetValue(name, value);
            }
        }

        public object Read(string key, string name)
        {
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(key))
            {
                // Null when either the key or the value is missing.
                return rk == null ? null : rk.GetValue(name);
            }
        }

        public void Dispose()
        {
            foreach (KeyValuePair<string, Dictionary<string, object>> key in saved)
            {
                using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(key.Key))
                {
                    // Deletes every value, including ones a test added, before writing back the
                    // saved ones; false keeps a missing value from throwing.
                    foreach (string name in rk.GetValueNames())
                    {
                        rk.DeleteValue(name, false);
                    }
                    foreach (KeyValuePair<string, object> value in key.Value)
                    {
                        rk.SetValue(value.Key, value.Value);
                    }
                }
            }
        }
    }

    // A real FTP server (pyftpdlib) on a free loopback port, serving Root with the patcher's login.
    class FtpServer : IDisposable
    {
        public readonly string Root = Files.TempDir();
        public readonly string Url;
        private Process process;

        public FtpServer()
        {
            // Binding to port 0 makes the system pick a free port, which is then released for the
            // server to use.
            TcpListener probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // exec replaces the shell with Python, so the process that Kill stops is the server
            // itself.
            process = Process.Start(new ProcessStartInfo("/bin/sh", "-c 'exec /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p " + port
                + " -d \"" + Root + "\" -u BasicUser -P YOUR_FTP_PASSWORD 2>/dev/null'") { UseShellExecute = false });
            Url = "ftp://127.0.0.1:" + port;
            // Waits up to 20 seconds for the port to accept a TCP connection, so no test sends
            // commands before the server listens.
            Assert.True(Ui.PumpUntil(delegate
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }, 20), "the FTP server did not start");
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                // Waiting for the exit frees the port before the next test starts.
                process.Kill();
                process.WaitForExit();
            }
        }
    }
}
