/*
 * Menu and toolbar handlers for the updater's main form, plus a set of address tests and helpers
 * that they and the rest of the form share. Most handlers take the first two octets of the console
 * address in mConsoleInformation and add fixed third and fourth octets to reach a device. Many
 * then send an ARP message that pairs the console address with a hardware address before opening a
 * telnet or UDP debug window. Other handlers run external programs: a log-gathering batch file,
 * the putty executable, or the route command. One current-user registry subkey holds both the last
 * update directory and the putty path, so setPuttyLocationToolStripMenuItem_Click must run before
 * LaunchPutty can start anything.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using TFTPClient;
using System.Diagnostics;
using System.Text;
using Draberia.Diagnostics;
using System.Collections.Generic;
using Win32;
using System.Text.RegularExpressions;
using System.Collections;

using System.Data; // for DataRow
using System.Windows.Forms;

namespace Draberia.ProgramUpdater
{
    public partial class Form1 : Form
    {
        private void openReleaseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog opens on the current update directory, so cancelling leaves CodeLocation,
            // the status label and the registry unchanged.
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.SelectedPath = CodeLocation.Instance.UpdateDir;
            if (DialogResult.OK == dlg.ShowDialog())
            {
                CodeLocation.Instance.UpdateDir = dlg.SelectedPath;
                currentCodeDirStatusLabel.Text = "Software Location To Use : " + CodeLocation.Instance.UpdateDir;
                Microsoft.Win32.RegistryKey key;
                // CreateSubKey opens the subkey, or creates it if it is missing. This is the same
                // subkey that setPuttyLocationToolStripMenuItem_Click and LaunchPutty use, so the
                // directory is kept between runs.
                key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@".DEFAULT\Software\Draberia\Custer");
                key.SetValue("LastUsedDirectory", CodeLocation.Instance.UpdateDir);
                key.Close();
            }

        }
        private void rebootDSPCardsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            IPAddress SwitchAddress = IPAddress.Parse(String.Format("{0}.{1}.{2}.254", BaseAddressArray[0], BaseAddressArray[1],
                BaseAddressArray[2]));
            Draberia.Diagnostics.DspCardReset CardReset = new Draberia.Diagnostics.DspCardReset();
            CardReset.SendMessage(SwitchAddress);
        }
        private void editDefaultGatewayToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The gateway is read from and written to the same Adapter. It changes only when the
            // dialog returns Yes, not OK.
            string CurrentGateway = Win32.IPHelper.GetDefaultGateway(Adapter);
            DefaultGateway Form = new DefaultGateway();
            Form.CurrentGateWay = CurrentGateway;
            DialogResult Response = Form.ShowDialog();
            if (DialogResult.Yes == Response)
            {
                // ProposedGateway goes through IPAddress.Parse, so it must be valid dotted address
                // text by the time the dialog returns Yes.
                Win32.IPHelper.SetDefaultGateway(IPAddress.Parse(Form.ProposedGateway), Adapter);
            }
        }
        private void primaryAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }
        private void secondaryAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // This runs the four secondary handlers in turn. Each builds its own address, sends
            // its own ARP message and opens its own telnet window, so four windows appear.
            secondaryBussToolStripMenuItem_Click(sender, e);
            secondaryChannel0ToolStripMenuItem_Click(sender, e);
            secondaryChannel1ToolStripMenuItem_Click(sender, e);
            secondaryChannel2ToolStripMenuItem_Click(sender, e);
            
        }
        private void primaryBussProcessorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TelnetDebugForm TelnetForm = new TelnetDebugForm();
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            TelnetForm.ConnectAddress = string.Format("{0}.{1}.3.0", BaseAddressArray[0], BaseAddressArray[1]);
            IPAddress myAddress = mConsoleInformation.IPAddress;
            // The ARP message pairs this console's IP with the MAC of the local Adapter. It is
            // sent to the target before the window opens, so it goes out before any telnet traffic
            // from that window.
            PhysicalAddress phyAddress = Win32.IPHelper.GetPhysicalAddress(Adapter);
            SetArpMessage ArpSetter = new SetArpMessage(myAddress, phyAddress);
            ArpSetter.SendMessage(IPAddress.Parse(TelnetForm.ConnectAddress));
            // ConnectPort is not set here, so the window uses whatever port TelnetDebugForm has by
            // default.
            TelnetForm.Show();
        }
        private void primaryChannel0ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TelnetDebugForm TelnetForm = new TelnetDebugForm();
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            // This is the same sequence as the primary bus handler, with suffix 3.1.
            TelnetForm.ConnectAddress = string.Format("{0}.{1}.3.1", BaseAddressArray[0], BaseAddressArray[1]);
            IPAddress myAddress = mConsoleInformation.IPAddress;
            PhysicalAddress phyAddress = Win32.IPHelper.GetPhysicalAddress(Adapter);
            SetArpMessage ArpSetter = new SetArpMessage(myAddress, phyAddress);
            ArpSetter.SendMessage(IPAddress.Parse(TelnetForm.ConnectAddress));
            TelnetForm.Show();
        }
        private void primaryChannel1ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TelnetDebugForm TelnetForm = new TelnetDebugForm();
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            // This is the same sequence, with suffix 3.2.
            TelnetForm.ConnectAddress = string.Format("{0}.{1}.3.2", BaseAddressArray[0], BaseAddressArray[1]);
            IPAddress myAddress = mConsoleInformation.IPAddress;
            PhysicalAddress phyAddress = Win32.IPHelper.GetPhysicalAddress(Adapter);
            SetArpMessage ArpSetter = new SetArpMessage(myAddress, phyAddress);
            ArpSetter.SendMessage(IPAddress.Parse(TelnetForm.ConnectAddress));
            TelnetForm.Show();
        }
        private void primaryChannel2ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TelnetDebugForm TelnetForm = new TelnetDebugForm();
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            // This is the same sequence, with suffix 3.3.
            TelnetForm.ConnectAddress = string.Format("{0}.{1}.3.3", BaseAddressArray[0], BaseAddressArray[1]);
            IPAddress myAddress = mConsoleInformation.IPAddress;
            PhysicalAddress phyAddress = Win32.IPHelper.GetPhysicalAddress(Adapter);
            SetArpMessage ArpSetter = new SetArpMessage(myAddress, phyAddress);
            ArpSetter.SendMessage(IPAddress.Parse(TelnetForm.ConnectAddress));
            TelnetForm.Show();
        }
        private void secondaryBussToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TelnetDebugForm TelnetForm = new TelnetDebugForm();
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            // Secondary targets use third octet 4 where the primary ones use 3. This one uses
            // suffix 4.0 and otherwise matches the primary bus handler.
            TelnetForm.ConnectAddress = string.Format("{0}.{1}.4.0", BaseAddressArray[0], BaseAddressArray[1]);
            IPAddress myAddress = mConsoleInformation.IPAddress;
            PhysicalAddress phyAddress = Win32.IPHelper.GetPhysicalAddress(Adapter);
            SetArpMessage ArpSetter = new SetArpMessage(myAddress, phyAddress);
            ArpSetter.SendMessage(IPAddress.Parse(TelnetForm.ConnectAddress));
            TelnetForm.Show();
        }
        private void secondaryChannel0ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TelnetDebugForm TelnetForm = new TelnetDebugForm();
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            // This is the same sequence, with suffix 4.1.
            TelnetForm.ConnectAddress = string.Format("{0}.{1}.4.1", BaseAddressArray[0], BaseAddressArray[1]);
            IPAddress myAddress = mConsoleInformation.IPAddress;
            PhysicalAddress phyAddress = Win32.IPHelper.GetPhysicalAddress(Adapter);
            SetArpMessage ArpSetter = new SetArpMessage(myAddress, phyAddress);
            ArpSetter.SendMessage(IPAddress.Parse(TelnetForm.ConnectAddress));
            TelnetForm.Show();
        }
        private void secondaryChannel1ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TelnetDebugForm TelnetForm = new TelnetDebugForm();
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            // This is the same sequence, with suffix 4.2.
            TelnetForm.ConnectAddress = string.Format("{0}.{1}.4.2", BaseAddressArray[0], BaseAddressArray[1]);
            IPAddress myAddress = mConsoleInformation.IPAddress;
            PhysicalAddress phyAddress = Win32.IPHelper.GetPhysicalAddress(Adapter);
            SetArpMessage ArpSetter = new SetArpMessage(myAddress, phyAddress);
            ArpSetter.SendMessage(IPAddress.Parse(TelnetForm.ConnectAddress));
            TelnetForm.Show();
        }
        private void secondaryChannel2ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TelnetDebugForm TelnetForm = new TelnetDebugForm();
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            // This is the same sequence, with suffix 4.3.
            TelnetForm.ConnectAddress = string.Format("{0}.{1}.4.3", BaseAddressArray[0], BaseAddressArray[1]);
            IPAddress myAddress = mConsoleInformation.IPAddress;
            PhysicalAddress phyAddress = Win32.IPHelper.GetPhysicalAddress(Adapter);
            SetArpMessage ArpSetter = new SetArpMessage(myAddress, phyAddress);
            ArpSetter.SendMessage(IPAddress.Parse(TelnetForm.ConnectAddress));
            TelnetForm.Show();

        }
        private void primaryCalSFdToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Unlike the bus and channel handlers, this one sends no ARP message. It sets an
            // explicit port, 49160, and connects to suffix 1.0.
            TelnetDebugForm TelnetForm = new TelnetDebugForm();
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            TelnetForm.ConnectAddress = string.Format("{0}.{1}.1.0", BaseAddressArray[0], BaseAddressArray[1]);
            TelnetForm.ConnectPort = 49160;
            TelnetForm.Show();

        }
        private void secondaryCalSFdToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TelnetDebugForm TelnetForm = new TelnetDebugForm();
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            // This is the same as the primary handler above, but with suffix 2.0.
            TelnetForm.ConnectAddress = string.Format("{0}.{1}.2.0", BaseAddressArray[0], BaseAddressArray[1]);
            TelnetForm.ConnectPort = 49160;
            TelnetForm.Show();

        }
        private void panSFdToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TelnetDebugForm TelnetForm = new TelnetDebugForm();
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            // This uses suffix 128.0 on port 49160, again with no ARP message.
            TelnetForm.ConnectAddress = string.Format("{0}.{1}.128.0", BaseAddressArray[0], BaseAddressArray[1]);
            TelnetForm.ConnectPort = 49160;
            TelnetForm.Show();

        }
        private void nIOSToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TelnetDebugForm TelnetForm = new TelnetDebugForm();
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            // This targets host 128.1. The hardware address in the ARP message comes from
            // ConvertIPToPhysical with argument 0, not from the Adapter.
            TelnetForm.ConnectAddress = string.Format("{0}.{1}.128.1", BaseAddressArray[0], BaseAddressArray[1]);
            IPAddress myAddress = mConsoleInformation.IPAddress;
            // Need to calculate HW address because this is a control surface and it has a lose address
            PhysicalAddress phyAddress = ConsoleInformation.ConvertIPToPhysical(myAddress, 0);
            SetArpMessage ArpSetter = new SetArpMessage(myAddress, phyAddress);
            ArpSetter.SendMessage(IPAddress.Parse(TelnetForm.ConnectAddress));
            TelnetForm.Show();
        }
        private void panSfdToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            TelnetDebugForm TelnetForm = new TelnetDebugForm();
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            // This uses suffix 128.8 on port 49160, with no ARP message.
            TelnetForm.ConnectAddress = string.Format("{0}.{1}.128.8", BaseAddressArray[0], BaseAddressArray[1]);
            TelnetForm.ConnectPort = 49160;
            TelnetForm.Show();

        }
        private void nIOSToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            TelnetDebugForm TelnetForm = new TelnetDebugForm();
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            // This targets host 128.9. Unlike the handler for 128.1, it takes the hardware address
            // from the local Adapter.
            TelnetForm.ConnectAddress = string.Format("{0}.{1}.128.9", BaseAddressArray[0], BaseAddressArray[1]);
            IPAddress myAddress = mConsoleInformation.IPAddress;
            PhysicalAddress phyAddress = Win32.IPHelper.GetPhysicalAddress(Adapter);
            SetArpMessage ArpSetter = new SetArpMessage(myAddress, phyAddress);
            ArpSetter.SendMessage(IPAddress.Parse(TelnetForm.ConnectAddress));
            TelnetForm.Show();
        }
        private void debugToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // The entered address and port are used exactly as typed, with no ARP message. Nothing
            // opens unless the dialog returns Yes.
            IpAndPortEntryForm Form = new IpAndPortEntryForm();
            DialogResult Response = Form.ShowDialog();
            if (DialogResult.Yes == Response)
            {
                TelnetDebugForm TelnetForm = new TelnetDebugForm();
                TelnetForm.ConnectAddress = Form.IpAddress;
                TelnetForm.ConnectPort = Form.Port;
                TelnetForm.Show();
            }
        }
        private void localDebugToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The console is shown first so that the banner line lands in a visible window.
            DebugConsole.Instance.Show(true);
            DebugConsole.Instance.WriteLine("Local Debug Console");
        }
        private void showRouteInfoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UdpDebugForm udpDebug = new UdpDebugForm();
            // Port 49163 is fixed; the address is the application setting RouteInfoAddress, not
            // derived from the console's address.
            udpDebug.ConnectPort = 49163;
            // The form gets a new one-element list each time, so separate windows never share an
            // address list.
            udpDebug.AddressList = new List<string>();
            udpDebug.AddressList.Add(Properties.Settings.Default.RouteInfoAddress);
            udpDebug.Show();
        }
        private void debugDSPsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }
        private void debugDSPsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // This builds eight targets: suffixes 3.0 to 3.3 and 4.0 to 4.3, all on the
            // TelnetServer port. That is the same set the single bus and channel handlers reach
            // one by one.
            List<KeyValuePair<string, int>> AddressList = new List<KeyValuePair<string, int>>();
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            AddressList.Add(new KeyValuePair<string, int>(BaseAddressArray[0] + "." + BaseAddressArray[1] + ".3.0", (int)Ports.TelnetServer));
            AddressList.Add(new KeyValuePair<string, int>(BaseAddressArray[0] + "." + BaseAddressArray[1] + ".3.1", (int)Ports.TelnetServer));
            AddressList.Add(new KeyValuePair<string, int>(BaseAddressArray[0] + "." + BaseAddressArray[1] + ".3.2", (int)Ports.TelnetServer));
            AddressList.Add(new KeyValuePair<string, int>(BaseAddressArray[0] + "." + BaseAddressArray[1] + ".3.3", (int)Ports.TelnetServer));
            AddressList.Add(new KeyValuePair<string, int>(BaseAddressArray[0] + "." + BaseAddressArray[1] + ".4.0", (int)Ports.TelnetServer));
            AddressList.Add(new KeyValuePair<string, int>(BaseAddressArray[0] + "." + BaseAddressArray[1] + ".4.1", (int)Ports.TelnetServer));
            AddressList.Add(new KeyValuePair<string, int>(BaseAddressArray[0] + "." + BaseAddressArray[1] + ".4.2", (int)Ports.TelnetServer));
            AddressList.Add(new KeyValuePair<string, int>(BaseAddressArray[0] + "." + BaseAddressArray[1] + ".4.3", (int)Ports.TelnetServer));
            IPAddress myAddress = mConsoleInformation.IPAddress;
            PhysicalAddress phyAddress = Win32.IPHelper.GetPhysicalAddress(Adapter);
            // One ARP setter is reused for every target. All eight messages are sent before the
            // multi-window opens, and the window gets the same list.
            SetArpMessage ArpSetter = new SetArpMessage(myAddress, phyAddress);
            foreach (KeyValuePair<string, int> TargetAddress in AddressList)
            {
                ArpSetter.SendMessage(IPAddress.Parse(TargetAddress.Key));
            }

            MultiTelnetDebug telnetDebug = new MultiTelnetDebug();
            telnetDebug.AddressList = AddressList;
            telnetDebug.Show();
        }

        private void debugSBCsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // This builds two targets, suffixes 1.0 and 2.0, on port 49160. No ARP message is
            // sent.
            List<KeyValuePair<string, int>> AddressList = new List<KeyValuePair<string, int>>();
            string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
            AddressList.Add(new KeyValuePair<string, int>(BaseAddressArray[0] + "." + BaseAddressArray[1] + ".1.0", 49160));
            AddressList.Add(new KeyValuePair<string, int>(BaseAddressArray[0] + "." + BaseAddressArray[1] + ".2.0", 49160));
            MultiTelnetDebug telnetDebug = new MultiTelnetDebug();
            telnetDebug.AddressList = AddressList;
            // ShowDialog makes this window modal, unlike the other debug windows, so the form is
            // blocked until it closes.
            telnetDebug.ShowDialog();
        }

        private void debugPanelsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in deviceList.Items)
            {
                // Items whose Tag is not an ApplicationRow give null from the as-cast and are
                // skipped. The device address of each remaining item is written to the telnet
                // debug server.
                DevicesSet.ApplicationRow row = item.Tag as DevicesSet.ApplicationRow;

                if (row != null)
                {
                    TelnetDebugServer.Instance.WriteLine(row.ApplicationsRow.DeviceRow.Address);
                }
            }
        }
        private void debugPanelGuardiansToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }
        private void debugSwitchesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UdpDebugForm udpDebug = new UdpDebugForm();
            udpDebug.ConnectPort = 49163;
            udpDebug.AddressList = new List<string>();
            // The port is fixed at 49163, as in showRouteInfoToolStripMenuItem_Click, but the
            // addresses come from the device list instead of a setting.
            foreach (ListViewItem item in deviceList.Items)
            {
                DevicesSet.ApplicationRow row = item.Tag as DevicesSet.ApplicationRow;

                if (row != null)
                {
                    TelnetDebugServer.Instance.WriteLine(row.ApplicationsRow.DeviceRow.Address);
                    // Both tests are plain substring matches on the address text, not host-byte
                    // comparisons. An address that contains both ".254" and ".224" is added twice.
                    if (row.ApplicationsRow.DeviceRow.Address.Contains(".254"))
                    {
                        udpDebug.AddressList.Add(row.ApplicationsRow.DeviceRow.Address);
                    }

                    if (row.ApplicationsRow.DeviceRow.Address.Contains(".224"))
                    {
                        udpDebug.AddressList.Add(row.ApplicationsRow.DeviceRow.Address);
                    }
                }
            }
            udpDebug.Show();
        }

        private void RunGather(string BatchName, System.Collections.ArrayList FileNames)
        {
            using (Process process = new Process())
            {
                process.StartInfo.CreateNoWindow = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                process.StartInfo.FileName = BatchName;
                try
                {
                    // If the log folder is new there is nothing to delete. Otherwise each listed
                    // name is removed from it before the batch runs.
                    if (!System.IO.Directory.Exists(@"c:\draberia\logs"))
                    {
                        System.IO.Directory.CreateDirectory(@"c:\draberia\logs");
                    }
                    else
                    {
                        foreach (string OldFile in FileNames)
                        {
                            FileInfo LogFile = new FileInfo(@"c:\draberia\logs\" + OldFile);
                            if (LogFile.Exists)
                            {
                                // The read-only flag is cleared first, because FileInfo.Delete
                                // fails on a read-only file.
                                LogFile.IsReadOnly = false;
                                LogFile.Delete();
                            }
                        }
                    }
                    process.Start();
                    // WaitForExit blocks the UI thread until the batch ends. GatherLogs instead
                    // pumps messages while it waits.
                    process.WaitForExit();
                    MessageBox.Show("System logs gathered to C:\\Draberia\\logs", "Admin", MessageBoxButtons.OK);
                }
                catch (System.ComponentModel.Win32Exception win32Ex)
                {
                    string Message = "";
                    // Only native error codes 5 and 2 build a message text. For any other
                    // Win32Exception code the message box shows an empty string.
                    if (win32Ex.NativeErrorCode == 5)
                    {
                        Message = string.Format(win32Ex.Message + ". You do not have permission to print this file.");
                    }
                    else if (win32Ex.NativeErrorCode == 2)
                    {
                        Message = string.Format(win32Ex.Message);
                    }
                    MessageBox.Show(Message, "Admin", MessageBoxButtons.OK);
                }
            }
        }
        private void gatherLogsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GatherLogs();
        }

        private void GatherLogs()
        {
            using (Process process = new Process())
            {
                process.StartInfo.CreateNoWindow = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                // The batch file name has no path, so it is looked up the way Process.Start
                // resolves a bare file name.
                process.StartInfo.FileName = "RETRIEVE_LOGS.bat";
                if (mConsoleInformation == null)
                {
                    MessageBox.Show("Unable to gather logs - console address unavailable", "Admin",
                        MessageBoxButtons.OK);
                }
                else
                {
                    string[] BaseAddressArray = mConsoleInformation.IPAddressString.Split('.');
                    process.StartInfo.Arguments = BaseAddressArray[0] + " " + BaseAddressArray[1] + " <LOG_PASSWORD> ProgramUpdater";
                    try
                    {
                        process.Start();
                        while (!process.HasExited)
                        {
                            // So the parent form will not lock up because of the bat file.
                            Application.DoEvents();
                        }
                        // Bring to the front since batch file button press will have covered it
                        this.BringToFront();
                        // A non-zero exit code shows no message at all. On exit code 0, whether
                        // ConsoleLogs.zip exists on the desktop decides which of the two messages
                        // appears.
                        if (process.ExitCode == 0)
                        {
                            // Only say that the logs are retrieved if they are and the script hasn't terminated early
                            FileInfo ZipExists = new FileInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                                + @"\ConsoleLogs.zip");
                            if (ZipExists.Exists)
                            {
                                MessageBox.Show("The system logs have been gathered and compressed into the file 'ConsoleLogs.zip' on your Desktop", 
                                    "Admin", MessageBoxButtons.OK);
                            }
                            else
                            {
                                MessageBox.Show("The system logs have been gathered to the directory 'DraberiaLogs' on your Desktop",
                                    "Admin", MessageBoxButtons.OK);
                            }
                        }
                    }
                    catch (System.ComponentModel.Win32Exception win32Ex)
                    {
                        string Message = "";
                        // The error handling matches RunGather: codes 5 and 2 build a text, and
                        // any other code shows an empty message.
                        if (win32Ex.NativeErrorCode == 5)
                        {
                            Message = string.Format(win32Ex.Message + ". You do not have permission to print this file.");
                        }
                        else if (win32Ex.NativeErrorCode == 2)
                        {
                            Message = string.Format(win32Ex.Message);
                        }
                        MessageBox.Show(Message, "Admin", MessageBoxButtons.OK);
                    }
                }
            }
        }

        private void puttyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The selected item must not be null; its Tag decides whether anything is launched.
            ListViewItem item = mSelectedDeviceItem;
            System.Windows.Forms.ListViewItem.ListViewSubItem DeviceType = item.SubItems[4];

            // Only items tagged with a DevicesSetDeviceRowPair open a session. For any other Tag
            // the click does nothing.
            DevicesSetDeviceRowPair devRow = item.Tag as DevicesSetDeviceRowPair;
            if (devRow != null)
            {
                // No product check - it'll happen if not found in the launched app
                string HardwareAddress = devRow.DeviceRow.Address;
                using (Process process = new Process())
                {
                    process.StartInfo.CreateNoWindow = false;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    // This opens a telnet session to port 23 of the device address. The program is
                    // started by the bare name putty, not by the path saved in the registry.
                    process.StartInfo.Arguments = "-telnet " + HardwareAddress + " 23";
                    process.StartInfo.FileName = "putty";
                    try
                    {
                        process.Start();
                    }
                    catch (System.ComponentModel.Win32Exception win32Ex)
                    {
                        string Message = "";
                        if (win32Ex.NativeErrorCode == 5)
                        {
                            Message = string.Format(win32Ex.Message + ". You do not have permission to print this file.");
                        }
                        else if (win32Ex.NativeErrorCode == 2)
                        {
                            Message = string.Format(win32Ex.Message);
                        }
                        MessageBox.Show(Message, "Admin", MessageBoxButtons.OK);
                    }
                }
            }
        }
        private bool DifferentSubNet(IPAddress TestAddress)
        {
            bool SubNet = true;
            if (0 == (TestAddress.GetAddressBytes()[0] - mConsoleInformation.IPAddress.GetAddressBytes()[0]) &&
                0 == (TestAddress.GetAddressBytes()[1] - mConsoleInformation.IPAddress.GetAddressBytes()[1]))
            {
                SubNet = false;
            }
            else
            {
                TelnetDebugServer.Instance.WriteLine("Different Sub Net");
            }
            return SubNet;
        }
        /// <summary>
        /// The target must be on the console's first-two-octet network, have third octet
        /// RouterFirst or RouterSecond, and have host byte 0.
        /// </summary>
        private bool IsTargetRouter(IPAddress Router)
        {
            bool IsRouter = false;
            if (!DifferentSubNet(Router))
            {
                if ((int)Media.RouterFirst == Router.GetAddressBytes()[2] || (int)Media.RouterSecond == Router.GetAddressBytes()[2])
                {
                    if (0 == Router.GetAddressBytes()[3])
                    {
                        IsRouter = true;
                    }
                }
            }
            return IsRouter;
        }
        /// <summary>
        /// Only the third octet is checked, against Bus and Channel. There is no network or
        /// host-byte test.
        /// </summary>
        private bool IsTargetDSP(IPAddress DSP)
        {
            bool IsDSP = false;
            byte dspPos = DSP.GetAddressBytes()[2];
            if ((byte)Media.Bus == dspPos || (byte)Media.Channel == dspPos)
            {
                IsDSP = true;
            }
            return IsDSP;
        }
        /// <summary>
        /// Only the host byte is compared with Machines.Switch. Any network and third octet match.
        /// </summary>
        private bool IsTargetSwitch(IPAddress Switch)
        {
            bool IsSwitch = false;
            if ((byte)Machines.Switch == Switch.GetAddressBytes()[3])
            {
                IsSwitch = true;
            }
            return IsSwitch;
        }
        /// <summary>
        /// This is the same host-byte test as IsTargetSwitch, but against Machines.RCLSwitch.
        /// </summary>
        private bool IsTargetRCLSwitch(IPAddress Switch)
        {
            bool IsSwitch = false;
            if ((byte)Machines.RCLSwitch == Switch.GetAddressBytes()[3])
            {
                IsSwitch = true;
            }
            return IsSwitch;
        }
        /// <summary>
        /// The third octet must lie in the inclusive range Control to Local, and the host byte must
        /// be odd. For example, host byte 9 (binary 1001) has its low bit set and passes, while 8
        /// fails.
        /// </summary>
        private bool IsTargetPanelNIOS(IPAddress target)
        {
            bool targetIsNIOS = false;
            byte targetBytePos = target.GetAddressBytes()[2];
            byte hostIdPos = target.GetAddressBytes()[3];
            if (targetBytePos >= (byte)Media.Control && targetBytePos <= (byte)Media.Local && ((hostIdPos & 1) != 0))
            {
                targetIsNIOS = true;
            }
            return targetIsNIOS;
        }
        /// <summary>
        /// This needs both the Switch host byte and a third octet in the inclusive Control to Local
        /// range that IsTargetPanelNIOS uses.
        /// </summary>
        private bool IsTargetPoeSwitch(IPAddress Switch)
        {
            bool IsSwitch = false;
            if ((byte)Machines.Switch == Switch.GetAddressBytes()[3])
            {
                if (Switch.GetAddressBytes()[2] >= (byte)Media.Control && Switch.GetAddressBytes()[2] <= (byte)Media.Local)
                {
                    IsSwitch = true;
                }
            }
            return IsSwitch;
        }
        /// <summary>
        /// The third octet must run from RouterFirst up to SecExp inclusive, with host byte 0. Unlike
        /// IsTargetRouter, the first two octets are not compared.
        /// </summary>
        private bool IsRouterOrExpansionCard(IPAddress Router)
        {
            bool IsRouter = false;
            if ((int)Media.RouterFirst <= Router.GetAddressBytes()[2]
                && (int)SwitchFabricDevices.SecExp >= Router.GetAddressBytes()[2])
            {
                if (0 == Router.GetAddressBytes()[3])
                {
                    IsRouter = true;
                }
            }
            return IsRouter;
        }
        /// <summary>
        /// The host byte must be 0, and the third octet must be PriSBC or SecSBC.
        /// </summary>
        private bool IsTargetSBC(IPAddress SBC)
        {
            bool IsSbc = false;
            if (SBC.GetAddressBytes()[3] == 0)
            {
                if (SBC.GetAddressBytes()[2] == (byte)SwitchFabricDevices.PriSBC
                    || SBC.GetAddressBytes()[2] == (byte)SwitchFabricDevices.SecSBC)
                {
                    IsSbc = true;
                }
            }
            return IsSbc;
        }
        /// <summary>
        /// This returns true without adding a route when the gateway fails IsTargetRouter. It
        /// returns false only when starting the route process throws a Win32Exception.
        /// </summary>
        private bool AddRoute(IPAddress RouteAddress, IPAddress GateWay)
        {
            if (IsTargetRouter(GateWay))
            {
                byte[] thirdByteZero = RouteAddress.GetAddressBytes();
                thirdByteZero[3] = 0;
                string NetAddress = new IPAddress(thirdByteZero).ToString();
                string GateWayString = GateWay.ToString();
                using (Process process = new Process())
                {
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.FileName = "route";
                    process.StartInfo.Arguments = "add " + NetAddress + " mask 255.255.255.0 " + GateWayString;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.StandardOutputEncoding = System.Text.Encoding.ASCII;
                    try
                    {
                        process.Start();
                        process.WaitForExit();
                        // The network is recorded in mRouteList once the process exits, whatever
                        // its exit code. The captured output goes only to the console.
                        mRouteList.Add(NetAddress);
                        System.IO.StreamReader reader = process.StandardOutput;
                        string output = reader.ReadToEnd();
                        Console.WriteLine(output);
                    }
                    catch (System.ComponentModel.Win32Exception win32Ex)
                    {
                        if (win32Ex.NativeErrorCode == 5)
                        {
                            string Message = string.Format(win32Ex.Message + ". You do not have permission to print this file.");
                            MessageBox.Show(Message);
                            return false;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        private void EnableToolStripButtons(bool Enable)
        {
            // The chained assignment gives all seven toolbar buttons the same Enabled value in one
            // statement.
            refreshToolButton.Enabled = applyToolButton.Enabled = multipleSelectToolStripButton.Enabled =
                selectLatestToolStripButton.Enabled = selectdifferentToolStripButton.Enabled =
                updateConsoleToolStripButton.Enabled = updateHydraNetworkToolStripButton.Enabled = Enable;
        }

        private void setPuttyLocationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog FileBrowser = new OpenFileDialog();
            // Only the chosen file's full path is stored, as PuttyLocation in the same subkey as
            // LastUsedDirectory. LaunchPutty reads it back from there.
            FileBrowser.DefaultExt = "putty.exe";
            DialogResult Result = FileBrowser.ShowDialog();
            if (Result == DialogResult.OK)
            {
                FileInfo TestFile = new FileInfo(FileBrowser.FileName);
                string puttyFile = TestFile.FullName;
                Microsoft.Win32.RegistryKey key;
                key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@".DEFAULT\Software\Draberia\Custer");
                key.SetValue("PuttyLocation", puttyFile);
                key.Close();
            }
        }
        private void LaunchPutty(List<string> LaunchCommands)
        {
            string puttyLocation = "";
            Microsoft.Win32.RegistryKey key;
            // OpenSubKey returns null if the subkey was never created. In that case, or when
            // PuttyLocation is unset, no command is launched and no message is shown.
            key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@".DEFAULT\Software\Draberia\Custer");
            if (null != key)
            {
                if (null != key.GetValue("PuttyLocation"))
                {
                    puttyLocation = key.GetValue("PuttyLocation") as string;
                    foreach (string command in LaunchCommands)
                    {
                        using (Process process = new Process())
                        {
                            process.StartInfo.CreateNoWindow = false;
                            process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                            process.StartInfo.FileName = puttyLocation;
                            process.StartInfo.Arguments = command;
                            Regex ipAdrPattern = new Regex(@"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b");
                            MatchCollection mtchCol = ipAdrPattern.Matches(command);
                            string targetAddress = (mtchCol.Count > 0) ? mtchCol[0].ToString() : "";
                            // Add a Arp entry into the MCS tables so requests going to it both ways are handled correctly.
                            IPHelper.CreateIPNetEntry(IPAddress.Parse(targetAddress),
                                                      ConsoleInformation.ConvertIPToPhysical(IPAddress.Parse(targetAddress),
                                                                                             0), IPNetRowType.Static);
                            try
                            {
                                // Each command starts its own process, and any Win32Exception is
                                // ignored. A bad PuttyLocation therefore fails silently for every
                                // command in the list.
                                process.Start();
                            }
                            catch (System.ComponentModel.Win32Exception)
                            {
                                // Ignore the error. Its down to the user to select a putty prgram
                                // then run the command again.
                            }
                        }
                    }
                }
                // The key is closed only on the path where it was opened.
                key.Close();
            }
        }
        private void debugRoutersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<string> routerList = new List<string>();
            // Every interface that passes the checks below adds its own commands. If none match,
            // routerList stays empty and LaunchPutty starts nothing.
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in interfaces)
            {
                if (ni.Supports(NetworkInterfaceComponent.IPv4))
                {
                    if (ni.GetIPProperties().GetIPv4Properties() == null)
                    {
                        Console.WriteLine("No IPv4 information is available for this interface.");
                        Console.WriteLine();
                        continue;
                    }
                    PhysicalAddress adaptorPhysAddr = ni.GetPhysicalAddress();

                    byte[] byteArray = adaptorPhysAddr.GetAddressBytes();

                    // Only adapters whose first four MAC bytes match DRABERIA_MAC_HI are used.
                    // BitConverter.ToUInt32 reads bytes 0 to 3 in the machine's byte order, which
                    // is little-endian on x86 Windows, and that value goes through ReverseBytes
                    // before the compare.
                    if (byteArray.Length >= 4 && DRABERIA_MAC_HI == ReverseBytes(BitConverter.ToUInt32(byteArray, 0)))
                    {
                        List<string> addressList = new List<string>();
                        IPInterfaceProperties adapterProperties = ni.GetIPProperties();
                        // The last unicast address on the adapter is taken as the local address.
                        // Its first two octets become the base for every target built below.
                        string address = adapterProperties.UnicastAddresses[adapterProperties.UnicastAddresses.Count - 1].Address.ToString();
                        string[] baseAddressArray = address.Split('.');
                        // The static ARP entries and ARP messages go to hosts 1.254 and 2.254,
                        // while the telnet commands target 5.0 and 6.0 on port 55555. The two
                        // lists are separate.
                        addressList.Add(baseAddressArray[0] + "." + baseAddressArray[1] + ".1.254");
                        addressList.Add(baseAddressArray[0] + "." + baseAddressArray[1] + ".2.254");
                        routerList.Add(@" -telnet " + baseAddressArray[0] + "." + baseAddressArray[1] + ".5.0 55555");
                        routerList.Add(@" -telnet " + baseAddressArray[0] + "." + baseAddressArray[1] + ".6.0 55555");
                        SetArpMessage ArpSetter = new SetArpMessage(IPAddress.Parse(address), adaptorPhysAddr);
                        foreach (string TargetAddress in addressList)
                        {
                            // Each target gets a static ARP entry whose MAC comes from
                            // ConvertIPToPhysical with argument 0. An ARP message from this
                            // adapter's address and MAC follows it.
                            IPHelper.CreateIPNetEntry(IPAddress.Parse(TargetAddress),
                                                      ConsoleInformation.ConvertIPToPhysical(IPAddress.Parse(TargetAddress),
                                                                                             0), IPNetRowType.Static);
                            ArpSetter.SendMessage(IPAddress.Parse(TargetAddress));
                        }
                    }
                }
            }
            // Putty is launched once, after all interfaces are scanned, with the commands from
            // every matching adapter.
            LaunchPutty(routerList);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Components are released only on the explicit dispose path. The base call still runs
            // in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
