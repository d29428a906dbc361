/*
 * Finds the newest version folder of each application in a release folder tree and answers lookups
 * by hardware, type and application name. ComparableVersion parses a folder name as two or three
 * dot-separated integers and compares those parts as numbers; any other name is kept and compared
 * as case-insensitive text. Discover fills three nested dictionaries (hardware, then type, then
 * application), keeping the greatest version per application. GetApplications and
 * FindApplicationVersion read that tree afterwards, so Discover must run first or they return
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Draberia.ProgramUpdater
{
    class ComparableVersion : IComparable
    {
        /// <summary>
        /// Normalized form used for comparison and hashing: "02.10" becomes "2.10", while text that
        /// did not parse is kept as given.
        /// </summary>
        string version;
        /// <summary>
        /// The string exactly as assigned to Value, so a caller can rebuild the folder path.
        /// </summary>
        string rawversion;
        /// <summary>
        /// The parts are meaningful only while isNumeric is true; a failed parse can leave partial
        /// values here, which comparison then ignores.
        /// </summary>
        int major;
        int minor;
        int build;
        bool isNumeric;

        public override int GetHashCode()
        {
            // Equal versions must hash alike: text compares without regard to case, and an unset
            // or empty version has no first character.
            if (string.IsNullOrEmpty(version))
            {
                return 0;
            }
            return char.ToUpperInvariant(version[0]);
        }

        public static bool operator ==(ComparableVersion left, ComparableVersion right)
        {
            // Null equals only null.
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return ReferenceEquals(left, right);
            }
            return left.Equals(right);
        }

        public static bool operator !=(ComparableVersion left, ComparableVersion right)
        {
            return !(left == right);
        }

        public static bool operator <(ComparableVersion left, ComparableVersion right)
        {
            return left.CompareTo(right) < 0;
        }

        public static bool operator >(ComparableVersion left, ComparableVersion right)
        {
            return left.CompareTo(right) > 0;
        }


        public int CompareTo(object obj)
        {
            ComparableVersion other = (ComparableVersion)obj;
            // Numbers beat text ordering: "2.10" against "2.9" compares 10 with 9 and is greater,
            // where text would put it first. "2.1" and "2.1.0" are equal because a two-part
            // version has build 0.
            if (isNumeric && other.isNumeric)
            {
                int retval = major.CompareTo(other.major);
                if (retval == 0)
                {
                    retval = minor.CompareTo(other.minor);
                }
                if (retval == 0)
                {
                    retval = build.CompareTo(other.build);
                }
                return retval;
            }
            else if (other.version != null)
            {
                // Reached when either side is text, so "1.2.x" against "1.2.3" compares
                // characters. An unset version on this side sorts before any set one, since
                // string.Compare orders null first.
                return string.Compare(version, other.version, true);
            }
            else
            {
                // A version that holds a value sorts after one whose value was never set; two unset
                // versions are equal.
                return version == null ? 0 : 1;
            }
        }

        public override bool Equals(object obj)
        {
            return CompareTo(obj) == 0;
        }

        public string RawValue
        {
            get { return rawversion; }
        }

        public string Value
        {
            get { return version; }
            // Example: "03.4.7" gives 3, 4 and 7 with Value "3.4.7" and RawValue "03.4.7". Four
            // parts, one part, or a part too large for int (OverflowException) all leave the
            // version as plain text.
            set
            {
                rawversion = value;
                isNumeric = false;
                string[] data = value.Split('.');
                if (data.Length == 3)
                {
                    try
                    {
                        major = int.Parse(data[0]);
                        minor = int.Parse(data[1]);
                        build = int.Parse(data[2]);
                        isNumeric = true;
                        version = string.Format("{0}.{1}.{2}", major, minor, build);
                    }
                    catch (FormatException)
                    {
                        version = value;
                    }
                    catch (OverflowException)
                    {
                        version = value;
                    }
                }
                else if (data.Length == 2)
                {
                    try
                    {
                        major = int.Parse(data[0]);
                        minor = int.Parse(data[1]);
                        build = 0;
                        isNumeric = true;
                        version = string.Format("{0}.{1}", major, minor);
                    }
                    catch (FormatException)
                    {
                        version = value;
                    }
                    catch (OverflowException)
                    {
                        version = value;
                    }
                }
                else
                {
                    version = value;
                }
            }
        }

    }

    class ApplicationVersionItem
    {
        private ComparableVersion version;

        public ComparableVersion Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// The item starts with an unset version so that the first version folder Discover finds
        /// replaces it.
        /// </summary>
        public ApplicationVersionItem()
        {
            Version = new ComparableVersion();
        }
    }

    class DeviceItemDictionary : Dictionary<string, ApplicationVersionItem>
    {
        /// <summary>
        /// Returns the item already stored under this name, or stores and returns a new one; names
        /// are matched with the dictionary's default case-sensitive comparer.
        /// </summary>
        public ApplicationVersionItem AddOrFind(string name)
        {
            ApplicationVersionItem item;
            if (!this.TryGetValue(name, out item))
            {
                item = new ApplicationVersionItem();
                Add(name, item);
            }
            return item;
        }


    }

    class HardwareItemDictionary : Dictionary<string, DeviceItemDictionary>
    {
        /// <summary>
        /// Dictionary.Add throws ArgumentException if the name is already present.
        /// </summary>
        public DeviceItemDictionary Add(string name)
        {
            DeviceItemDictionary item = new DeviceItemDictionary();
            Add(name, item);
            return item;
        }
    }

    class HardwareListDictionary : Dictionary<string, HardwareItemDictionary>
    {
        public HardwareItemDictionary Add(string name)
        {
            HardwareItemDictionary item = new HardwareItemDictionary();
            Add(name, item);
            return item;
        }

    }

    /// <summary>
    /// The newest version of each application found under a release folder laid out as
    /// root/&lt;hardware&gt;/&lt;type&gt;/&lt;application&gt;/&lt;version&gt;/. An application folder holding a
    /// Redirect.txt takes its versions from the folder named there (see Form1.GetRedirectPath).
    /// </summary>
    public class DiscoverApplicationVersions
    {
        private HardwareListDictionary mHardwareList = new HardwareListDictionary();

        public void Discover(string root)
        {
            // Only subfolders are walked at every level; files are ignored. Calling Discover again
            // on the same instance throws when a hardware folder name repeats, because the
            // hardware and type levels use Add, not AddOrFind.
            foreach (DirectoryInfo hardwareDir in new DirectoryInfo(root).GetDirectories())
            {
                HardwareItemDictionary hardware = mHardwareList.Add(hardwareDir.Name);
                foreach (DirectoryInfo typeDir in hardwareDir.GetDirectories())
                {
                    DeviceItemDictionary device = hardware.Add(typeDir.Name);
                    foreach (DirectoryInfo applicationDir in typeDir.GetDirectories())
                    {
                        ApplicationVersionItem item = device.AddOrFind(applicationDir.Name);
                        // The version folders are read from the path Form1.GetRedirectPath returns
                        // for the application folder, not necessarily from the application folder
                        // itself.
                        DirectoryInfo versionsDir = new DirectoryInfo(Form1.GetRedirectPath(applicationDir.FullName));
                        foreach (DirectoryInfo versionDir in versionsDir.GetDirectories())
                        {
                            ComparableVersion version = new ComparableVersion();
                            version.Value = versionDir.Name;
                            // Any version sorts after the unset one an item starts with.
                            if (version > item.Version)
                            {
                                // The comparison is strict, so among equal versions (say "1.2" and
                                // "1.2.0") the first one enumerated is kept.
                                item.Version = version;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The application names found for this hardware and type, in a new list each call; null
        /// when the release folder has nothing for them.
        /// </summary>
        public List<string> GetApplications(string hardware, string type)
        {
            DeviceItemDictionary device = FindDevice(hardware, type);
            if (device == null)
            {
                return null;
            }
            return new List<string>(device.Keys);
        }

        /// <summary>
        /// The newest version's folder name as it is on disk, or null when the application is
        /// unknown or has no version folders.
        /// </summary>
        public string FindApplicationVersion(string hardware, string type, string application)
        {
            DeviceItemDictionary device = FindDevice(hardware, type);
            ApplicationVersionItem item;
            if (device == null || !device.TryGetValue(application, out item))
            {
                return null;
            }
            // RawValue stays null while no version folder replaced the starting version, so an
            // application with no subfolders also yields null.
            return item.Version.RawValue;
        }

        private DeviceItemDictionary FindDevice(string hardware, string type)
        {
            HardwareItemDictionary hardwareItem;
            DeviceItemDictionary device;
            // Both levels must exist; a missing hardware or type name gives null rather than
            // throwing.
            if (mHardwareList.TryGetValue(hardware, out hardwareItem) && hardwareItem.TryGetValue(type, out device))
            {
                return device;
            }
            return null;
        }
    }

}
