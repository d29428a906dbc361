using System;
using System.Net;
using System.Windows.Forms;

namespace Draberia.ProgramUpdater
{
    /// <summary>
    /// Takes the address and port of a telnet debug session. OK closes the dialog with
    /// DialogResult.Yes only when both parse; otherwise a message says what is wrong and the
    /// dialog stays open.
    /// </summary>
    public partial class IpAndPortEntryForm : Form
    {
        private string mIpAddress = string.Empty;
        private int mPort;

        public IpAndPortEntryForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The address as typed, once OK has accepted it.
        /// </summary>
        public string IpAddress
        {
            get { return mIpAddress; }
        }

        /// <summary>
        /// The port, once OK has accepted it.
        /// </summary>
        public int Port
        {
            get { return mPort; }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            IPAddress address;
            ushort port;

            string addressText = this.ipAddressTextBox.Text.Trim();
            string portText = this.portTextBox.Text.Trim();

            if (!IPAddress.TryParse(addressText, out address))
            {
                MessageBox.Show(this, "Please enter a valid IP address", "Debug");
                this.ipAddressTextBox.Focus();
                return;
            }
            if (!ushort.TryParse(portText, out port))
            {
                MessageBox.Show(this, "Please enter a port number from 0 to 65535", "Debug");
                this.portTextBox.Focus();
                return;
            }
            mIpAddress = addressText;
            mPort = port;
            this.DialogResult = DialogResult.Yes;
        }
    }
}
