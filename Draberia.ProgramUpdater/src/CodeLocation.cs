using System.IO;
using Microsoft.Win32;

namespace Draberia.ProgramUpdater
{
    /// <summary>
    /// The release folder that versions are taken from: UpdateDir/&lt;hardware&gt;/&lt;type&gt;/&lt;application&gt;/&lt;version&gt;/.
    /// It starts as the LastUsedDirectory that the File menu saves, else the current directory.
    /// </summary>
    public class CodeLocation
    {
        private static readonly CodeLocation mInstance = new CodeLocation();

        private string mUpdateDir;

        private CodeLocation()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@".DEFAULT\Software\Draberia\Custer"))
            {
                if (key != null)
                {
                    mUpdateDir = key.GetValue("LastUsedDirectory") as string;
                }
            }

            if (mUpdateDir == null)
            {
                mUpdateDir = Directory.GetCurrentDirectory();
            }
        }

        public static CodeLocation Instance
        {
            get { return mInstance; }
        }

        public string UpdateDir
        {
            get { return mUpdateDir; }
            set { mUpdateDir = value; }
        }
    }
}
