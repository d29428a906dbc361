/*
 * Dialog that sends diagnostic messages to console devices whose IPv4 addresses are built from the
 * console prefix of the adapter in the application settings. Each send first adds a static ARP
 * entry that pairs the address with the MAC derived from it by
 * ConsoleInformation.ConvertIPToPhysical, then sends the message to that address. The four old-MAC
 * check boxes mirror flags kept on the parent Form1: the constructor copies the flags into the
 * boxes and each click writes back. Retry, Timeout and TftpHoldOff expose the numeric boxes as
 * ints.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace Draberia.ProgramUpdater.Diagnostics
{
    public partial class DiagnosticsForm : Form
    {
        private Form1 mParent;

        /// <summary>
        /// NumericUpDown rejects values outside its range with ArgumentOutOfRangeException: 1 to 10
        /// here, 2000 to 10000 for Timeout and 50 to 1000 for TftpHoldOff.
        /// </summary>
        public int Retry
        {
            get { return Convert.ToInt32(this.retry.Value); }
            set { this.retry.Value = Convert.ToDecimal(value); }
        }

        public int Timeout
        {
            get { return Convert.ToInt32(this.connecttimeout.Value); }
            set { this.connecttimeout.Value = Convert.ToDecimal(value); }
        }

        public int TftpHoldOff
        {
            get { return Convert.ToInt32(this.tftpholdoff.Value); }
            set { this.tftpholdoff.Value = Convert.ToDecimal(value); }
        }

        /// <summary>
        /// A field initializer, so it runs before the constructor body and reads the adapter
        /// setting once, when the form is created.
        /// </summary>
        private ConsoleInformation consoleInfo = ConsoleInformation.GetConsoleInformation(Properties.Settings.Default.Adapter);

        public DiagnosticsForm(Form1 Parent)
        {
            InitializeComponent();
            mParent = Parent;

            // The designer leaves every box unchecked, so only flags that are true need setting.
            if (mParent.mOldMAC_Router1)
            {
                Router1_OldMAC.CheckState = CheckState.Checked;
            }
            if (mParent.mOldMAC_Router2)
            {
                Router2_OldMAC.CheckState = CheckState.Checked;
            }
            if (mParent.mOldMAC_Expansion1)
            {
                Expansion1_OldMAC.CheckState = CheckState.Checked;
            }
            if (mParent.mOldMAC_Expansion2)
            {
                Expansion2_OldMAC.CheckState = CheckState.Checked;
            }

            targetIpAddressTextBox.Text = string.Format("{0}1.0", consoleInfo.Prefix);
            ipAddressTextBox.Text = targetIpAddressTextBox.Text;
        }

        private void GoButtonClick(object sender, EventArgs e)
        {
            string[] prefixParts = consoleInfo.Prefix.Split('.');
            // The first two prefix parts become integers, so "10.20." passes 10 and 20.
            Draberia.Diagnostics.GoMessage goMessage = new Draberia.Diagnostics.GoMessage(int.Parse(prefixParts[0]), int.Parse(prefixParts[1]), Draberia.Diagnostics.GoMessage.RouteMode.Normal);
            IPAddress address = IPAddress.Parse(string.Format("{0}0.1", consoleInfo.Prefix));
            PhysicalAddress physical = ConsoleInformation.ConvertIPToPhysical(address, 0);
            // With a static entry the message goes to the derived MAC instead of waiting on ARP
            // resolution.
            Win32.IPHelper.CreateIPNetEntry(address, physical, Win32.IPNetRowType.Static);
            goMessage.SendMessage(address);
        }

        private void SetArpButtonClick(object sender, EventArgs e)
        {
            try
            {
                PhysicalAddress mac = Win32.IPHelper.ParsePhysicalAddress(macAddressTextBox.Text);
                IPAddress ip = IPAddress.Parse(ipAddressTextBox.Text);
                // The message carries the IP and MAC typed in the boxes and is sent to the
                // separate target address.
                Draberia.Diagnostics.SetArpMessage arpMessage = new Draberia.Diagnostics.SetArpMessage(ip, mac);
                IPAddress target = IPAddress.Parse(targetIpAddressTextBox.Text);
                PhysicalAddress targetPhysical = ConsoleInformation.ConvertIPToPhysical(target, 0);
                Win32.IPHelper.CreateIPNetEntry(target, targetPhysical, Win32.IPNetRowType.Static);
                arpMessage.SendMessage(target);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void IPAddressTextBoxValidating(object sender, CancelEventArgs e)
        {
            try
            {
                PhysicalAddress mac = ConsoleInformation.ConvertIPToPhysical(IPAddress.Parse(ipAddressTextBox.Text), 0);
                // PhysicalAddress.ToString gives twelve hex digits without separators, which fits
                // the box's mask.
                macAddressTextBox.Text = mac.ToString();
            }
            catch (FormatException ex)
            {
                MessageBox.Show(ex.Message);
                // Keeps the focus in the box; Focus may not be called while validating.
                e.Cancel = true;
            }
        }

        private void pbDspGoOverrideOn_Click(object sender, EventArgs e)
        {
            // Sends to the primary device (prefix plus "1.254") first, then the secondary (prefix
            // plus "2.254").
            SendGoOverrideMsg(true, true);
            SendGoOverrideMsg(false, true);
        }

        private void pbDspGoOverrideOff_Click(object sender, EventArgs e)
        {
            SendGoOverrideMsg(true, false);
            SendGoOverrideMsg(false, false);
        }

        private void SendGoOverrideMsg(bool Primary, bool OnOff)
        {
            Draberia.Diagnostics.DspGoOverride overrideMessage = new Draberia.Diagnostics.DspGoOverride(OnOff);
            IPAddress address = IPAddress.Parse(string.Format("{0}{1}", consoleInfo.Prefix, Primary ? "1.254" : "2.254"));
            PhysicalAddress physical = ConsoleInformation.ConvertIPToPhysical(address, 0);
            Win32.IPHelper.CreateIPNetEntry(address, physical, Win32.IPNetRowType.Static);
            overrideMessage.SendMessage(address);
        }

        private void Router1_OldMAC_Click(object sender, EventArgs e)
        {
            // A CheckBox toggles its state before raising Click, so this reads the new state.
            mParent.mOldMAC_Router1 = Router1_OldMAC.CheckState == CheckState.Checked;
        }

        private void Router2_OldMAC_Click(object sender, EventArgs e)
        {
            mParent.mOldMAC_Router2 = Router2_OldMAC.CheckState == CheckState.Checked;
        }

        private void Expansion1_OldMAC_Click(object sender, EventArgs e)
        {
            mParent.mOldMAC_Expansion1 = Expansion1_OldMAC.CheckState == CheckState.Checked;
        }

        private void Expansion2_OldMAC_Click(object sender, EventArgs e)
        {
            mParent.mOldMAC_Expansion2 = Expansion2_OldMAC.CheckState == CheckState.Checked;
        }

        private void ClearAllButton_Click(object sender, EventArgs e)
        {
            // Setting CheckState in code raises no Click, so the parent flags are written here
            // directly.
            Router1_OldMAC.CheckState = CheckState.Unchecked;
            Router2_OldMAC.CheckState = CheckState.Unchecked;
            Expansion1_OldMAC.CheckState = CheckState.Unchecked;
            Expansion2_OldMAC.CheckState = CheckState.Unchecked;
            mParent.mOldMAC_Router1 = false;
            mParent.mOldMAC_Router2 = false;
            mParent.mOldMAC_Expansion1 = false;
            mParent.mOldMAC_Expansion2 = false;
            this.Refresh();
        }

        private void SetAllButton_Click(object sender, EventArgs e)
        {
            Router1_OldMAC.CheckState = CheckState.Checked;
            Router2_OldMAC.CheckState = CheckState.Checked;
            Expansion1_OldMAC.CheckState = CheckState.Checked;
            Expansion2_OldMAC.CheckState = CheckState.Checked;
            mParent.mOldMAC_Router1 = true;
            mParent.mOldMAC_Router2 = true;
            mParent.mOldMAC_Expansion1 = true;
            mParent.mOldMAC_Expansion2 = true;
            this.Refresh();
        }
    }
}
