using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Draberia.Tests
{
    /// <summary>
    /// Runs stubs/device/device.py on the given addresses for the life of the object, serving each
    /// address from RootDir/&lt;address&gt;/. The constructor returns once every socket is bound;
    /// Dispose stops the process.
    /// </summary>
    public sealed class DeviceStandIn : IDisposable
    {
        private readonly Process mProcess;
        private readonly ManualResetEvent mReady = new ManualResetEvent(false);

        /// <summary>TFTP on the ports ProgramUpdater uses (69, then 6900).</summary>
        public DeviceStandIn(string rootDir, params string[] addresses) : this(rootDir, 0, addresses)
        {
        }

        /// <summary>TFTP on tftpPort only (0: the stand-in's default ports 69 and 6900).</summary>
        public DeviceStandIn(string rootDir, int tftpPort, params string[] addresses)
        {
            RootDir = Path.GetFullPath(rootDir);
            LogPath = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N") + ".log");
            string args = string.Format("\"{0}\" --root \"{1}\" --log \"{2}\"", RepoFile("stubs/device/device.py"), RootDir, LogPath);
            if (tftpPort != 0)
            {
                args += " --tftp-port " + tftpPort;
            }
            foreach (string address in addresses)
            {
                args += " --addr " + address;
            }
            ProcessStartInfo info = new ProcessStartInfo("python3", args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            mProcess = Process.Start(info);
            // Stdout is drained all the time, so the stand-in never blocks on a full pipe.
            mProcess.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("ready")) mReady.Set(); };
            mProcess.BeginOutputReadLine();
            if (!mReady.WaitOne(10000))
            {
                Dispose();
                throw new InvalidOperationException("device.py did not get ready");
            }
        }

        /// <summary>Folder holding one folder per device address.</summary>
        public string RootDir { get; private set; }

        /// <summary>The stand-in's log file.</summary>
        public string LogPath { get; private set; }

        /// <summary>Everything logged so far.</summary>
        public string LogText
        {
            get
            {
                using (FileStream stream = new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>Waits until the log holds text; true when it does within timeoutMs.</summary>
        public bool WaitForLog(string text, int timeoutMs = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!LogText.Contains(text))
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>Full path of a file of this repository, given relative to its root.</summary>
        public static string RepoFile(string relativePath)
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, relativePath);
                if (File.Exists(path) || Directory.Exists(path))
                {
                    return path;
                }
            }
            throw new FileNotFoundException(relativePath);
        }

        public void Dispose()
        {
            if (!mProcess.HasExited)
            {
                mProcess.Kill();
            }
            mProcess.WaitForExit();
            File.Delete(LogPath);
        }
    }
}
