using System;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace Draberia
{
    /// <summary>
    /// Tells which process started this one, so that a service knows whether the Service Control Manager
    /// ("services") runs it.
    /// </summary>
    public static class ParentProcess
    {
        /// <summary>
        /// Gets the parent process's name without extension, read through WMI's Win32_Process.
        /// </summary>
        public static string ProcessName
        {
            get
            {
                string parentId = Query("ProcessId=" + Process.GetCurrentProcess().Id, "ParentProcessId");
                string name = parentId == null ? null : Query("ProcessId=" + parentId, "Name");
                return name == null ? String.Empty : Path.GetFileNameWithoutExtension(name);
            }
        }

        private static string Query(string condition, string property)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_Process Where " + condition))
            {
                foreach (ManagementBaseObject process in searcher.Get())
                {
                    return Convert.ToString(process[property]);
                }
            }
            return null;
        }
    }
}
