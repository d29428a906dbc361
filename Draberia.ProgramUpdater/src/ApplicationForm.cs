using System;
using System.IO;
using System.Windows.Forms;

namespace Draberia.ProgramUpdater
{
    /// <summary>
    /// Picks one folder at each level of the release tree
    /// Path/&lt;hardware&gt;/&lt;type&gt;/&lt;application&gt;/&lt;version&gt;/. In Application mode Path already
    /// names &lt;release&gt;/&lt;hardware&gt;/&lt;type&gt;, so only applications and versions are offered.
    /// An application folder may redirect its versions through Redirect.txt. A level with
    /// nothing selected reads as an empty string.
    /// </summary>
    public partial class ApplicationForm : Form
    {
        public enum DisplayMode
        {
            Hardware,
            Application
        }

        private DisplayMode mMode = DisplayMode.Hardware;
        private string mPath = string.Empty;

        public ApplicationForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set before the dialog is shown.
        /// </summary>
        public DisplayMode Mode
        {
            get { return mMode; }
            set { mMode = value; }
        }

        /// <summary>
        /// The folder the lists start from; set before the dialog is shown.
        /// </summary>
        public string Path
        {
            get { return mPath; }
            set { mPath = value; }
        }

        public string HardwareSelection
        {
            get { return Selection(this.hardwareList); }
        }

        public string DeviceSelection
        {
            get { return Selection(this.deviceList); }
        }

        public string ApplicationSelection
        {
            get { return Selection(this.applicationList); }
        }

        public string VersionSelection
        {
            get { return Selection(this.versionList); }
        }

        private static string Selection(ListBox list)
        {
            return (list.SelectedItem != null) ? (string)list.SelectedItem : string.Empty;
        }

        /// <summary>
        /// Lists the names of the folders in directory, sorted; an empty directory name or a
        /// missing folder leaves the list empty.
        /// </summary>
        private static void FillList(ListBox list, string directory)
        {
            list.BeginUpdate();
            list.Items.Clear();
            if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
            {
                string[] names = Array.ConvertAll(new DirectoryInfo(directory).GetDirectories(), d => d.Name);
                Array.Sort(names, StringComparer.OrdinalIgnoreCase);
                list.Items.AddRange(names);
            }
            list.EndUpdate();
        }

        /// <summary>
        /// The selected application's folder, or null while no application is selected.
        /// </summary>
        private string ApplicationDirectory()
        {
            if (this.applicationList.SelectedItem == null)
            {
                return null;
            }
            if (mMode == DisplayMode.Application)
            {
                return System.IO.Path.Combine(mPath, ApplicationSelection);
            }
            return System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(mPath, HardwareSelection), DeviceSelection), ApplicationSelection);
        }

        private void ApplicationForm_Load(object sender, EventArgs e)
        {
            if (mMode == DisplayMode.Application)
            {
                // Hardware and type are fixed by Path: their lists are hidden, the other two
                // move into their place and the dialog narrows by the same amount.
                int shift = this.applicationList.Left - this.hardwareList.Left;
                this.hardwareLabel.Visible = this.hardwareList.Visible = false;
                this.deviceLabel.Visible = this.deviceList.Visible = false;
                this.applicationLabel.Left = this.applicationList.Left = this.hardwareList.Left;
                this.versionLabel.Left = this.versionList.Left = this.deviceList.Left;
                this.ClientSize = new System.Drawing.Size(this.ClientSize.Width - shift, this.ClientSize.Height);
                FillList(this.applicationList, mPath);
            }
            else
            {
                FillList(this.hardwareList, mPath);
            }
        }

        private void hardwareList_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillList(this.deviceList, (this.hardwareList.SelectedItem != null) ? System.IO.Path.Combine(mPath, HardwareSelection) : null);
            FillList(this.applicationList, null);
            FillList(this.versionList, null);
        }

        private void deviceList_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillList(this.applicationList, (this.deviceList.SelectedItem != null) ? System.IO.Path.Combine(System.IO.Path.Combine(mPath, HardwareSelection), DeviceSelection) : null);
            FillList(this.versionList, null);
        }

        private void applicationList_SelectedIndexChanged(object sender, EventArgs e)
        {
            string directory = ApplicationDirectory();
            FillList(this.versionList, (directory != null) ? Form1.GetRedirectPath(directory) : null);
        }
    }
}
