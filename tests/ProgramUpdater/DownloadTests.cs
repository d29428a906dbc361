/*
 * Builds a temporary tree in the constructor: device folders that DeviceStandIn serves, and a
 * release folder holding several versions of each application, where only DspCore 1.10.0 has a
 * download script. UI tests call Start first; it writes base.xml, shows Form1 on "lo", and starts
 * a timer that reads and closes message boxes and hands other modal dialogs to mDriveDialog. Each
 * test then clicks the form's buttons and menu items by field name and waits on the list, the
 * device log or events. The last tests skip the window and build DownloadingInfo,
 * StartSendInstruction, SendFile and ReceiveFile through reflection, answering raw UDP packets
 * themselves. Dispose waits briefly for transfers, closes the SSH connection and removes every
 * file written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Draberia.ProgramUpdater;
using TFTPClient;
using Xunit;

using static Draberia.Tests.FormReflection;

namespace Draberia.Tests
{
    /// <summary>
    /// Selecting versions from a release folder and downloading them over TFTP (device stand-in)
    /// and SCP (the sshd of stubs/Tamir.SharpSsh/test-sshd.sh on 127.0.0.1, montana/montana). Jobs
    /// run on Form1 shown on adapter "lo", through its own buttons and menu items; the rules after
    /// them call the pieces directly. Needs Xvfb, MONO_IOMAP=all and the native stand-ins.
    /// </summary>
    public class DownloadTests : IDisposable
    {
        /// <summary>
        /// Each loopback address is served by DeviceStandIn as one device; Pc is the address
        /// base.xml gives the Config PC.
        /// </summary>
        private const string Sbc1 = "127.0.1.0";
        private const string Sbc2 = "127.0.2.0";
        private const string Dsp1 = "127.0.3.1";
        private const string Dsp2 = "127.0.3.2";
        private const string Pc = "127.0.0.1";
        /// <summary>
        /// Of the seven instructions, DownloadingInfo takes out the REBOOT and keeps 6. The two
        /// TRANSMIT sources total 5009 bytes: dspcore.bin has 5000 and dsp.cfg has 9
        /// ("mode=bus\n").
        /// </summary>
        private const string DspScript = "<Instruction><Type>TIMEOUT</Type><Timeout>2000</Timeout></Instruction>" +
            "<Instruction><Type>KILL</Type><Process>dspcore</Process></Instruction>" +
            "<Instruction><Type>TRANSMIT</Type><Source>dspcore.bin</Source><Destination>bin/dspcore.bin</Destination></Instruction>" +
            "<Instruction><Type>TRANSMIT</Type><Source>dsp.cfg</Source><Destination>dsp.cfg</Destination></Instruction>" +
            "<Instruction><Type>EXECUTE</Type><Destination>install.sh</Destination></Instruction>" +
            "<Instruction><Type>RECEIVE LOG</Type><Source>install.log</Source><Destination>install.log</Destination></Instruction>" +
            "<Instruction><Type>REBOOT</Type></Instruction>";

        /// <summary>
        /// The root for the devices, release and run folders; Dispose deletes all of it.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string mRelease;
        /// <summary>
        /// Captured before Start changes the working folder, so that Dispose can restore it.
        /// </summary>
        private readonly string mOldDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// A fresh name for each test instance, so files written to the SSH user's home folder
        /// don't clash between runs.
        /// </summary>
        private readonly string mScpName = "jdeskpanel-" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// The text of each message box the dialog timer has closed, in the order they appeared.
        /// </summary>
        private readonly List<string> mMessages = new List<string>();
        /// <summary>
        /// Set only by tests that expect a modal dialog other than a message box; the timer passes
        /// that dialog to it.
        /// </summary>
        private Action<Form> mDriveDialog;
        private DeviceStandIn mStandIn;
        private Form1 mForm;

        public DownloadTests()
        {
            // SBC 1 lists both DSP cards. The release has several versions of each application:
            // DspCore's newest is 1.10.0; SbcCore's is 2.0.3, older than SBC 1's 2.1.0.
            Device(Sbc1, "SBC 1", "SB5701-R1", "SBC", App("SbcCore", "2.1.0") + App("Bootloader", "1.0.0"), Dsp1, Dsp2);
            Device(Sbc2, "SBC 2", "SB5701-R1", "SBC", App("SbcCore", "2.0.3"));
            Device(Dsp1, "DSP Card", "DS5703-R1", "NIOS", App("DspBoot", "0.9.0") + App("DspCore", "1.2.0"));
            Device(Dsp2, "DSP Card", "DS5703-R1", "NIOS", App("DspCore", "1.2.0"));
            mRelease = Path.Combine(mDir, "release");
            // A null script leaves only image.bin in a version folder. Having both 1.9.0 and
            // 1.10.0 shows versions are compared by number, because as text "1.9.0" sorts after
            // "1.10.0".
            foreach (string version in new[] { "SB5701-R1/SBC/SbcCore/2.0.1", "SB5701-R1/SBC/SbcCore/2.0.3", "DS5703-R1/NIOS/DspCore/1.2.0", "DS5703-R1/NIOS/DspCore/1.9.0" })
            {
                File.WriteAllBytes(Path.Combine(Release(version, null), "image.bin"), Bytes(700));
            }
            Release("DS5703-R1/NIOS/DspCore/1.10.0", DspScript);
            File.WriteAllBytes(ReleaseFile("dspcore.bin"), Bytes(5000));
            File.WriteAllText(ReleaseFile("dsp.cfg"), "mode=bus\n");
            // This points the form's version lookups at this test's release folder.
            CodeLocation.Instance.UpdateDir = mRelease;
        }

        public void Dispose()
        {
            if (mForm != null)
            {
                // Transfers still running after a failure end before the window goes.
                DateTime end = DateTime.Now.AddSeconds(3);
                while (((int)Get(mForm, "mSendingCount") > 0 || (int)Get(mForm, "mOutstandingReadCount") > 0) && DateTime.Now < end)
                {
                    Application.DoEvents();
                }
                // Invoke finds CloseSSHConnection by name and argument count, and closes any SCP
                // connection to the Config PC.
                Invoke(Get(mForm, "mSSHClient"), "CloseSSHConnection", Pc);
                mForm.Dispose();
            }
            if (mStandIn != null)
            {
                mStandIn.Dispose();
            }
            Directory.SetCurrentDirectory(mOldDirectory);
            // File.Delete does nothing for a missing file, so these lines also run for tests that
            // never used SCP.
            File.Delete("/home/montana/" + mScpName);
            File.Delete("/home/montana/" + mScpName + ".cfg");
            Directory.Delete(mDir, true);
        }

        private static string App(string name, string version)
        {
            // Only an application named Bootloader is written with ReadOnly set to true.
            return "<Application><Name>" + name + "</Name><Version>" + version + "</Version>" + (name == "Bootloader" ? "<ReadOnly>true</ReadOnly>" : "") + "</Application>";
        }

        /// <summary>
        /// The folder name is the address that DeviceStandIn serves this device's files from.
        /// </summary>
        private void Device(string address, string name, string hardware, string type, string applications, params string[] listed)
        {
            string folder = Path.Combine(mDir, "devices", address);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "config.xml"), "<DevicesSet><Device><Name>" + name + "</Name><Type>" + type + "</Type><Address>" + address +
                "</Address><Description>" + name + "</Description><Hardware><Version>" + hardware + "</Version></Hardware><Applications>" + applications + "</Applications></Device></DevicesSet>");
            File.WriteAllText(Path.Combine(folder, "SBCDevices.xml"), "<SBCDevicesSet><Devices>" + string.Concat(new[] { address }.Concat(listed).Select(ip =>
                "<Device><IpAddress>" + ip + "</IpAddress><MacAddress>00-0D-07-00-03-01</MacAddress></Device>")) + "</Devices></SBCDevicesSet>");
        }

        /// <summary>A version folder, holding the script made of instructions if there are any.</summary>
        private string Release(string versionPath, string instructions)
        {
            // versionPath reads hardware/type/application/version, for example
            // DS5703-R1/NIOS/DspCore/1.10.0.
            string folder = Path.Combine(mRelease, versionPath);
            Directory.CreateDirectory(folder);
            if (instructions != null)
            {
                File.WriteAllText(Path.Combine(folder, "DownloadInstructions.xml"),
                    "<DownloadSet><Information><RemoteBasePath /></Information><Instructions>" + instructions + "</Instructions></DownloadSet>");
            }
            return folder;
        }

        private string ReleaseFile(string name)
        {
            // These are the files beside the DspCore 1.10.0 script, named by its TRANSMIT sources.
            return Path.Combine(mRelease, "DS5703-R1/NIOS/DspCore/1.10.0", name);
        }

        private string DeviceFile(string address, string name)
        {
            // A file in the device's served folder; the tests read files here that a download
            // stored, such as bin/dspcore.bin.
            return Path.Combine(mDir, "devices", address, name);
        }

        private static byte[] Bytes(int count)
        {
            byte[] data = new byte[count];
            // The generator is seeded with count, so equal counts give equal bytes; the SendFile
            // test compares the data received with a second Bytes(100).
            new Random(count).NextBytes(data);
            return data;
        }

        private static object Invoke(object target, string method, params object[] args)
        {
            // Methods are found by name and argument count; Single throws if no method matches, or
            // if more than one does.
            return target.GetType().GetMethods(Private).Single(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);
        }

        /// <summary>
        /// Serves the device folders, then shows Form1 on adapter "lo", with this test's base.xml in
        /// the working folder as beside the exe, and waits until every device has answered. Message
        /// boxes are read and closed, other dialogs driven by mDriveDialog, so no test hangs on one.
        /// </summary>
        private void Start(string baseExtras = "")
        {
            // base.xml is written to its own run folder, which Start then makes the working
            // folder, as the exe's folder would be.
            string run = Path.Combine(mDir, "run");
            Directory.CreateDirectory(run);
            File.WriteAllText(Path.Combine(run, "base.xml"), "<DevicesSet><Device><Name>Config PC</Name><Type>ConfigPC</Type><Address>127.0.0.1</Address>" +
                "<Description>This PC</Description><Hardware><Version>PC</Version></Hardware><Children /></Device>" + baseExtras + "<SendBySSH><Name>JDeskPanel</Name></SendBySSH></DevicesSet>");
            Directory.SetCurrentDirectory(run);
            Settings["Adapter"] = "lo";
            mStandIn = new DeviceStandIn(Path.Combine(mDir, "devices"), Sbc1, Sbc2, Dsp1, Dsp2);
            // A Windows Forms timer ticks on the UI thread, including while a modal dialog runs
            // its own message loop, so dialogs can be answered without a second thread.
            System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer();
            dialogs.Interval = 100;
            dialogs.Tick += delegate
            {
                // ToArray takes a snapshot, because closing a dialog changes OpenForms while the
                // loop is going over it.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToArray())
                {
                    // A message box's form is a type nested in MessageBox; its text is read from
                    // the private msgbox_text field before it is closed.
                    if (dialog.GetType().DeclaringType == typeof(MessageBox))
                    {
                        mMessages.Add((string)Get(dialog, "msgbox_text"));
                        dialog.Close();
                    }
                    else
                    {
                        mDriveDialog(dialog);
                    }
                }
            };
            dialogs.Start();
            mForm = new Form1();
            // The timer is disposed with the form, so it stops ticking once the window is gone.
            mForm.Disposed += delegate { dialogs.Dispose(); };
            mForm.Show();
            // Dsp2 is named only in SBC 1's list, so its line shows that discovery through the SBC
            // has finished, not just that the SBCs answered.
            WaitFor(() => Status == "Ready" && (int)Get(mForm, "mTotalExpectedDevices") > 0 && DeviceLine(Dsp2) != null, "the device list", 30);
        }

        private string Status
        {
            get { return ((ToolStripStatusLabel)Get(mForm, "statusLabel")).Text; }
        }

        private ListView List
        {
            get { return (ListView)Get(mForm, "deviceList"); }
        }

        private ListViewItem DeviceLine(string address)
        {
            // Device lines have a non-empty first column and the address in column 2; application
            // lines are skipped because their first column is empty. Returns null when no line
            // matches.
            return List.Items.Cast<ListViewItem>().FirstOrDefault(item => item.Text != "" && item.SubItems[2].Text == address);
        }

        /// <summary>The line of application name below the line of the device at address.</summary>
        private ListViewItem AppLine(string address, string name)
        {
            // The application lines are the run of empty-text lines below the device line. The
            // result is null when no line has that name, for example once a download has removed
            // it. If the device line is missing, this throws.
            return List.Items.Cast<ListViewItem>().Skip(DeviceLine(address).Index + 1).TakeWhile(item => item.Text == "").FirstOrDefault(item => item.SubItems[3].Text == name);
        }

        private static string NewVersion(ListViewItem line)
        {
            // The form tags each application line with its ApplicationRow, and NewVersion is the
            // version chosen for download.
            return ((DevicesSet.ApplicationRow)line.Tag).NewVersion;
        }

        private void Click(string item)
        {
            ((ToolStripItem)Get(mForm, item)).PerformClick();
        }

        /// <summary>Runs a context-menu item on line, as a right-click on that line does.</summary>
        private void ContextClick(ListViewItem line, string item)
        {
            // The menu handlers work on the line held in the private mSelectedDeviceItem, so
            // setting it here copies what a right-click would select.
            typeof(Form1).GetField("mSelectedDeviceItem", Private).SetValue(mForm, line);
            Click(item);
        }

        private void WaitForReboots(params string[] addresses)
        {
            // Column 5 of a device line reads "Rebooted" once that device has been rebooted; the
            // wait lasts up to 30 seconds.
            WaitFor(() => addresses.All(address => DeviceLine(address).SubItems[5].Text == "Rebooted"), "the reboots", 30);
        }

        [Fact]
        public void SelectNewerThanCurrentMarksOnlyNewerVersions()
        {
            Start();

            // This button chooses, for each application, the newest release version only when it
            // is newer than the version the device has.
            Click("selectLatestToolStripButton");

            // By number 1.10.0 is newest; 2.0.3 is not newer than 2.1.0 or 2.0.3.
            foreach (string dsp in new[] { Dsp1, Dsp2 })
            {
                // A chosen version is shown with a leading "*" on a red background. Lines with no
                // newer version keep the current version as text and have an empty NewVersion.
                Assert.Equal("*1.10.0", AppLine(dsp, "DspCore").SubItems[4].Text);
                Assert.Equal(Color.Red, AppLine(dsp, "DspCore").SubItems[4].BackColor);
                Assert.Equal("1.10.0", NewVersion(AppLine(dsp, "DspCore")));
            }
            Assert.Equal("2.1.0", AppLine(Sbc1, "SbcCore").SubItems[4].Text);
            Assert.Equal("", NewVersion(AppLine(Sbc1, "SbcCore")));
            Assert.Equal("2.0.3", AppLine(Sbc2, "SbcCore").SubItems[4].Text);
            Assert.Equal("0.9.0", AppLine(Dsp1, "DspBoot").SubItems[4].Text);
        }

        [Fact]
        public void SelectLatestFromVersionMarksEveryVersionThatDiffers()
        {
            Start();

            // This button chooses the newest release version whenever it differs from the device's
            // version, even when it is older.
            Click("selectdifferentToolStripButton");

            // SBC 1 gets the release's 2.0.3 in place of its newer 2.1.0; SBC 2 has it already.
            Assert.Equal("*2.0.3", AppLine(Sbc1, "SbcCore").SubItems[4].Text);
            Assert.Equal("2.0.3", NewVersion(AppLine(Sbc1, "SbcCore")));
            Assert.Equal("2.0.3", AppLine(Sbc2, "SbcCore").SubItems[4].Text);
            // Dsp2's DspCore 1.2.0 differs from the newest 1.10.0, so it is chosen here as well.
            Assert.Equal("*1.10.0", AppLine(Dsp2, "DspCore").SubItems[4].Text);
        }

        [Fact]
        public void UpdateApplicationBrowsesToTheChosenVersionFolder()
        {
            Start();
            string shownPath = null;
            // The modal form holds the FolderBrowserDialog in its private owner field; the handler
            // records the starting path, picks the 1.9.0 folder and presses OK.
            mDriveDialog = dialog =>
            {
                FolderBrowserDialog browser = (FolderBrowserDialog)Get(dialog, "owner");
                shownPath = browser.SelectedPath;
                browser.SelectedPath = Path.Combine(mRelease, "DS5703-R1/NIOS/DspCore/1.9.0");
                ((Button)Get(browser, "okButton")).PerformClick();
            };

            ContextClick(AppLine(Dsp1, "DspCore"), "updateApplicationContextMenuItem");

            // The dialog opened on the application's version folders.
            Assert.Equal(Path.Combine(mRelease, "DS5703-R1/NIOS/DspCore"), shownPath.TrimEnd('/'));
            Assert.Equal("*1.9.0", AppLine(Dsp1, "DspCore").SubItems[4].Text);
            Assert.Equal(Color.Red, AppLine(Dsp1, "DspCore").SubItems[4].BackColor);
            Assert.Equal("1.9.0", NewVersion(AppLine(Dsp1, "DspCore")));
        }

        [Fact]
        public void IgnoreUpdateClearsOneApplicationOrAWholeDevice()
        {
            Start();
            Click("selectdifferentToolStripButton");

            // On an application line, ignoring clears only that application.
            ContextClick(AppLine(Sbc1, "SbcCore"), "ignoreUpdateToolStripMenuItem");
            // On a device line, ignoring clears every application listed below it.
            ContextClick(DeviceLine(Dsp1), "ignoreUpdateToolStripMenuItem");

            foreach (ListViewItem line in new[] { AppLine(Sbc1, "SbcCore"), AppLine(Dsp1, "DspBoot"), AppLine(Dsp1, "DspCore") })
            {
                Assert.Equal("Skip", line.SubItems[4].Text);
                Assert.Equal("", NewVersion(line));
            }
            // Dsp2 was never ignored, so its choice from the select step stays.
            Assert.Equal("*1.10.0", AppLine(Dsp2, "DspCore").SubItems[4].Text);
        }

        [Fact]
        public void DownloadRunsTheScriptOnEachDeviceInTurnAndRebootsIt()
        {
            Start();
            Click("selectLatestToolStripButton");
            ListViewItem first = AppLine(Dsp1, "DspCore");

            // Apply starts the download queue; each DSP card's DspCore runs the 1.10.0 script.
            Click("applyToolButton");

            // One device at a time: the first card's transfer is tracked, the second waits.
            object progress = first.SubItems[5].Tag;
            Assert.NotNull(progress);
            Assert.Null(AppLine(Dsp2, "DspCore").SubItems[5].Tag);
            WaitForReboots(Dsp1, Dsp2);
            // The bar went from empty to full over both files.
            Assert.Equal(5009m, (decimal)Get(progress, "Maximum"));
            Assert.Equal(5009m, (decimal)Get(progress, "Value"));
            foreach (string dsp in new[] { Dsp1, Dsp2 })
            {
                Assert.Equal(File.ReadAllBytes(ReleaseFile("dspcore.bin")), File.ReadAllBytes(DeviceFile(dsp, "bin/dspcore.bin")));
                Assert.Equal(File.ReadAllBytes(ReleaseFile("dsp.cfg")), File.ReadAllBytes(DeviceFile(dsp, "dsp.cfg")));
                // Once an application has downloaded, its line is removed from under the device.
                Assert.Null(AppLine(dsp, "DspCore"));
            }
            // The script's steps, each once and in order, in 512-byte blocks to a DSP card.
            string log = string.Join("\n", mStandIn.LogText.Split('\n').Where(line => line.Contains(" " + Dsp1 + " ")));
            int at = 0;
            foreach (string step in new[] { "KILL dspcore", "WRQ bin/dspcore.bin from 127.0.0.1", "blksize=512", "stored 5000 bytes",
                "WRQ dsp.cfg: stored 9 bytes", "EXECUTE install.sh", "RRQ install.log", "REBOOT" })
            {
                // Each search starts where the previous step was found, so the steps must appear
                // in this order.
                at = log.IndexOf(step, at);
                Assert.True(at >= 0, step);
            }
            // Splitting on a text gives one piece more than it occurs, so this checks that exactly
            // one KILL command was logged.
            Assert.Equal(1, log.Split(new[] { "COMMAND: KILL" }, StringSplitOptions.None).Length - 1);
            // The log the card sent back is kept in the temp folder.
            Assert.Contains("EXECUTE install.sh", File.ReadAllText(Path.Combine(Path.GetTempPath(), "ProgramUpdater", Dsp1 + ".install.log")));
        }

        [Fact]
        public void DevicesAllowedParallelUpdatesDownloadAtOnce()
        {
            // The extra base.xml element allows two devices named DSP Card to download at the same
            // time.
            Start("<AllowParallelUpdates><Name>DSP Card</Name><Count>2</Count></AllowParallelUpdates>");
            Click("selectLatestToolStripButton");

            Click("applyToolButton");

            // Both cards started before either finished.
            Assert.Equal(2, (int)Get(mForm, "mTotalParallelDownloads"));
            Assert.NotNull(AppLine(Dsp1, "DspCore").SubItems[5].Tag);
            Assert.NotNull(AppLine(Dsp2, "DspCore").SubItems[5].Tag);
            WaitForReboots(Dsp1, Dsp2);
            Assert.Equal(File.ReadAllBytes(ReleaseFile("dspcore.bin")), File.ReadAllBytes(DeviceFile(Dsp2, "bin/dspcore.bin")));
        }

        [Theory]
        [InlineData("<Instruction><Type>TRANSMIT</Type><Source>missing.bin</Source><Destination>missing.bin</Destination></Instruction>",
            "missing.bin not found", "ABORTED :- Incomplete Download Set")]
        [InlineData("<Instruction><Type>TRANSMIT</Type", "Is Not Correctly Formatted", "ABORTED :- XmlException")]
        public void AScriptNamingAMissingFileOrNotParsingAbortsThatApplicationOnlyAndIsKept(string instruction, string message, string aborted)
        {
            // DspBoot 1.0.0 is newer than Dsp1's 0.9.0, and Dsp2 has no DspBoot at all. Its script
            // puts the failing instruction before a valid TRANSMIT of dspboot.bin.
            string boot = Release("DS5703-R1/NIOS/DspBoot/1.0.0", instruction +
                "<Instruction><Type>TRANSMIT</Type><Source>dspboot.bin</Source><Destination>dspboot.bin</Destination></Instruction>");
            // The script text is kept so the test can show that aborting didn't rewrite it.
            string script = File.ReadAllText(Path.Combine(boot, "DownloadInstructions.xml"));
            File.WriteAllText(Path.Combine(boot, "dspboot.bin"), "boot");
            Start();
            Click("selectLatestToolStripButton");
            ListViewItem bootLine = AppLine(Dsp1, "DspBoot");

            Click("applyToolButton");

            // Selecting added DspBoot to the second card too. Each card's DspBoot is aborted with a
            // message naming the file, and nothing of it is sent; DspCore still is. The script stays.
            WaitForReboots(Dsp1, Dsp2);
            // One message is raised for each card's aborted DspBoot.
            Assert.Equal(2, mMessages.Count(text => text.Contains(message)));
            // An aborted application line stays, and its first column gives the reason.
            Assert.Equal(aborted, bootLine.Text);
            Assert.Equal(script, File.ReadAllText(Path.Combine(boot, "DownloadInstructions.xml")));
            // The aborted line remains directly below Dsp1's device line.
            Assert.Same(bootLine, List.Items[DeviceLine(Dsp1).Index + 1]);
            foreach (string dsp in new[] { Dsp1, Dsp2 })
            {
                Assert.False(File.Exists(DeviceFile(dsp, "dspboot.bin")));
                Assert.True(File.Exists(DeviceFile(dsp, "bin/dspcore.bin")));
            }
        }

        [Fact]
        public void AnErrorLogWithTextFailsTheDownloadBeforeTheRestOfItsScript()
        {
            // This replaces the 1.10.0 script so that the error log is received before EXECUTE
            // would run.
            Release("DS5703-R1/NIOS/DspCore/1.10.0",
                "<Instruction><Type>TRANSMIT</Type><Source>dsp.cfg</Source><Destination>dsp.cfg</Destination></Instruction>" +
                "<Instruction><Type>RECEIVE LOG</Type><Source>install.err</Source><Destination>install.err</Destination></Instruction>" +
                "<Instruction><Type>EXECUTE</Type><Destination>install.sh</Destination></Instruction>");
            // Only Dsp1 has a non-empty install.err, so only its download fails.
            File.WriteAllText(DeviceFile(Dsp1, "install.err"), "disk full\n");
            Start();
            Click("selectLatestToolStripButton");
            ListViewItem line = AppLine(Dsp1, "DspCore");
            bool completed = false;
            // DownloadingCompleted is raised when the queue ends, including when it stops early.
            mForm.DownloadingCompleted += delegate { completed = true; };

            Click("applyToolButton");

            // The queue stops there: the second card is not started.
            WaitFor(() => completed, "the end of the download", 30);
            Assert.Equal("Error log not empty", line.SubItems[5].Text);
            // EXECUTE appears nowhere in the log, not even for Dsp2, which the queue never
            // started.
            Assert.DoesNotContain("EXECUTE", mStandIn.LogText);
        }

        [Fact]
        public void RebootFromTheContextMenuRebootsTheDevice()
        {
            Start();

            ContextClick(DeviceLine(Dsp2), "rebootContextMenuItem");

            WaitForReboots(Dsp2);
            Assert.True(mStandIn.WaitForLog(Dsp2 + " COMMAND: REBOOT"));
            // Before rebooting, the device is told to set an ARP entry for the PC's address.
            Assert.Contains(Dsp2 + " SWITCH: SetArp ip=127.0.0.1", mStandIn.LogText);
            Assert.Null(AppLine(Dsp2, "DspCore"));
            // The reboot is sent only to the chosen device.
            Assert.DoesNotContain(Dsp1 + " COMMAND", mStandIn.LogText);
        }

        [Fact]
        public void ADeviceRebootedBeforeIsRebootedAgainAfterItsDownloadAndTheNextOneStarts()
        {
            Start();
            // Dsp1 is rebooted once before the download; the download must reboot it a second
            // time.
            ContextClick(DeviceLine(Dsp1), "rebootContextMenuItem");
            WaitForReboots(Dsp1);
            Click("selectLatestToolStripButton");

            Click("applyToolButton");

            // This counts the REBOOT commands logged for one address.
            Func<string, int> reboots = address => mStandIn.LogText.Split('\n').Count(line => line.Contains(address + " COMMAND: REBOOT"));
            WaitFor(() => reboots(Dsp1) == 2 && reboots(Dsp2) == 1, "a reboot of each card after its download", 30);
        }

        /// <summary>
        /// The Config PC (127.0.0.1) gets JDeskPanel, which base.xml names in SendBySSH, with "No
        /// SSH" unticked; "../" in a destination is montana's home. Waits for the download.
        /// </summary>
        private void DownloadByScp(Action started)
        {
            using (TcpClient probe = new TcpClient())
            {
                // If nothing accepts a connection on port 22 within 2 seconds, the sshd script is
                // started and waited for.
                if (!probe.ConnectAsync(Pc, 22).Wait(2000))
                {
                    Process.Start("bash", DeviceStandIn.RepoFile("stubs/Tamir.SharpSsh/test-sshd.sh")).WaitForExit();
                }
            }
            string version = Release("PC/ConfigPC/JDeskPanel/1.0.0",
                "<Instruction><Type>TRANSMIT</Type><Source>panel.cfg</Source><Destination>../" + mScpName + ".cfg</Destination></Instruction>" +
                "<Instruction><Type>TRANSMIT</Type><Source>jdeskpanel.jar</Source><Destination>../" + mScpName + "</Destination></Instruction>");
            File.WriteAllText(Path.Combine(version, "panel.cfg"), "desk=1\n");
            File.WriteAllBytes(Path.Combine(version, "jdeskpanel.jar"), Bytes(100000));
            // With the DSP release removed, the only application that selecting can choose is
            // JDeskPanel.
            Directory.Delete(Path.Combine(mRelease, "DS5703-R1"), true);
            // The SCP connection logs in with these settings.
            Settings["SSHUser"] = "montana";
            Settings["SSHPassword"] = "montana";
            Start();
            // Clicking the item unticks "No SSH", so TRANSMIT instructions for the Config PC go by
            // SCP.
            Click("noSSHToolStripMenuItem");
            Click("selectLatestToolStripButton");
            bool completed = false;
            mForm.DownloadingCompleted += delegate { completed = true; };

            Click("applyToolButton");

            // started runs right after Apply, while the SCP connection and progress object exist.
            started();
            WaitFor(() => completed, "the download", 30);
            Assert.Null(AppLine(Pc, "JDeskPanel"));
            Assert.Equal("Complete", DeviceLine(Pc).SubItems[5].Text);
            Assert.Equal(File.ReadAllBytes(Path.Combine(version, "jdeskpanel.jar")), File.ReadAllBytes("/home/montana/" + mScpName));
            Assert.Equal("desk=1\n", File.ReadAllText("/home/montana/" + mScpName + ".cfg"));
            // Nothing about JDeskPanel reached DeviceStandIn, so TFTP was not used.
            Assert.DoesNotContain("jdeskpanel", mStandIn.LogText);
        }

        private Tamir.SharpSsh.Scp Connection
        {
            // The SSH client keeps one Scp connection for each address in its private mConnections
            // dictionary.
            get { return (Tamir.SharpSsh.Scp)((IDictionary)Get(Get(mForm, "mSSHClient"), "mConnections"))[Pc]; }
        }

        [Fact]
        public void WithSshAllowedTransmitGoesBySCP()
        {
            object progress = null;

            DownloadByScp(() => progress = AppLine(Pc, "JDeskPanel").SubItems[5].Tag);

            // The final value is 100007: the 100000-byte jar plus the 7 bytes of "desk=1\n".
            Assert.Equal(100007m, (decimal)Get(progress, "Value"));
        }

        [Theory]
        [InlineData(".cfg")] // the script's first instruction
        [InlineData("")]
        public void AnScpTransferThatFailsIsTriedAgainOnANewConnection(string extension)
        {
            // A file montana may not overwrite makes that upload fail; it goes once that failure is
            // reported.
            File.WriteAllText("/home/montana/" + mScpName + extension, "root's");
            Tamir.SharpSsh.Scp first = null;

            DownloadByScp(() =>
            {
                first = Connection;
                // The handler runs when an upload fails and deletes the blocking file, so the
                // retry can write it.
                first.OnTransferIoException += tag => File.Delete("/home/montana/" + mScpName + extension);
            });

            // The retry used a different Scp object from the one taken at the start.
            Assert.NotSame(first, Connection);
        }

        /// <summary>
        /// A DownloadingInfo for DspCore's newVersion on a DSP card at address with the given
        /// script, as StartSingleDownloadItem builds it; line shows its progress.
        /// </summary>
        private object DownloadingInfo(string address, string newVersion, string instructions, ListViewItem line)
        {
            DevicesSet devices = new DevicesSet();
            devices.ReadXml(new StringReader("<DevicesSet><Device><Name>DSP Card</Name><Type>NIOS</Type><Address>" + address + "</Address>" +
                "<Hardware><Version>DS5703-R1</Version></Hardware><Applications>" + App("DspCore", "1.2.0") + "</Applications></Device></DevicesSet>"));
            DevicesSet.ApplicationRow application = (DevicesSet.ApplicationRow)devices.Application.Rows[0];
            application.NewVersion = newVersion;
            DownloadSet script = new DownloadSet();
            script.ReadXml(new StringReader("<DownloadSet><Information><RemoteBasePath /></Information><Instructions>" + instructions + "</Instructions></DownloadSet>"));
            // ProgressInfo is a private nested type of Form1, made with its parameterless
            // constructor.
            object progress = Activator.CreateInstance(typeof(Form1).GetNestedType("ProgressInfo", Private));
            if (line != null)
            {
                line.Tag = application;
                // The progress object's Tag holds the line that shows its progress.
                progress.GetType().GetField("Tag").SetValue(progress, line);
            }
            object info = Activator.CreateInstance(typeof(Form1).GetNestedType("DownloadingInfo", Private), "", progress, application, script, line);
            // The address the transfers go to is set through the public Address field.
            info.GetType().GetField("Address").SetValue(info, address);
            return info;
        }

        private static object Property(object target, string name)
        {
            return target.GetType().GetProperty(name).GetValue(target);
        }

        [Fact]
        public void DownloadingInfoTakesOutTheRebootAndSumsTheTransmittedFiles()
        {
            object info = DownloadingInfo(Dsp1, "1.10.0", DspScript, null);

            // The REBOOT leaves the script and marks the device for a reboot instead.
            DownloadSet script = (DownloadSet)Get(info, "downloadSet");
            // Six of DspScript's seven instructions remain once the REBOOT is taken out.
            Assert.Equal(6, (int)Property(info, "Count"));
            Assert.DoesNotContain(script.Instructions[0].GetInstructionRows(), row => row.Type == "REBOOT");
            Assert.True(((DevicesSet.ApplicationRow)Get(info, "applicationRow")).ApplicationsRow.DeviceRow.NeedsRebooting);
            // 5009 is the size of dspcore.bin plus dsp.cfg: 5000 + 9.
            Assert.Equal(5009, (int)Property(info, "TotalDownloadSize"));
            Assert.False((bool)Property(info, "Aborted"));

            // A script of only a REBOOT keeps it.
            object reboot = DownloadingInfo(Dsp1, "1.10.0", "<Instruction><Type>REBOOT</Type></Instruction>", null);
            Assert.Equal(1, (int)Property(reboot, "Count"));
            // A script that is only a REBOOT keeps it as its one instruction and doesn't set
            // NeedsRebooting.
            Assert.False(((DevicesSet.ApplicationRow)Get(reboot, "applicationRow")).ApplicationsRow.DeviceRow.NeedsRebooting);
        }

        [Fact]
        public void SwitchNiosAndDspTargetsGetAtMost512BytesABlock()
        {
            // Switch (.254), RCL switch (.224), panel NIOS (odd host in 128..139), DSP card; then an
            // SBC and a panel's SFd (even host), which keep the sender's default.
            string[] limited = { "127.0.1.254", "127.0.1.224", "127.0.128.1", "127.0.4.2" };
            string[] other = { Sbc1, "127.0.128.0" };
            // Six addresses are served: four that expect 512-byte blocks and two that don't.
            mStandIn = new DeviceStandIn(Path.Combine(mDir, "devices"), limited.Concat(other).ToArray());
            // Not shown, but with a window handle, so the transfers' handlers run on this thread.
            mForm = new Form1();
            // Reading Handle creates the window handle without showing the form.
            Assert.NotEqual(IntPtr.Zero, mForm.Handle);
            List<ListViewItem> lines = new List<ListViewItem>();
            foreach (string address in limited.Concat(other))
            {
                lines.Add(List.Items.Add(""));
                // AddColumns gives the new line the subitems that the status column writes need.
                Invoke(mForm, "AddColumns", lines.Last());
                // A one-instruction KILL script; the device log shows it as a write request for
                // kill_p.
                object info = DownloadingInfo(address, "1.2.0", "<Instruction><Type>KILL</Type><Process>p</Process></Instruction>", lines.Last());
                // StartSendInstruction returns true once the send has started.
                Assert.True((bool)Invoke(mForm, "StartSendInstruction", info));
            }

            WaitFor(() => lines.All(line => line.SubItems[5].Text == "Downloaded"), "the sends", 30);
            string[] requests = mStandIn.LogText.Split('\n').Where(line => line.Contains("WRQ kill_p from")).ToArray();
            foreach (string address in limited.Concat(other))
            {
                // Each address has exactly one write request, and its block size shows which limit
                // was applied.
                Assert.Contains(limited.Contains(address) ? "blksize=512" : "blksize=1468", requests.Single(line => line.Contains(" " + address + " ")));
            }
        }

        /// <summary>A UDP socket on a free loopback port that reads with a time-out.</summary>
        private static UdpClient Peer(out int port)
        {
            // Port 0 lets the system pick a free port, which is then read back from LocalEndPoint.
            UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            peer.Client.ReceiveTimeout = 5000;
            port = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
            return peer;
        }

        private static ManualResetEvent OnComplete<TArgs>(object transfer)
        {
            ManualResetEvent complete = new ManualResetEvent(false);
            // DeclaredOnly picks the Complete event the concrete type declares, not one it
            // inherits.
            transfer.GetType().GetEvent("Complete", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .AddEventHandler(transfer, new EventHandler<TArgs>((sender, e) => complete.Set()));
            return complete;
        }

        [Fact]
        public void SendFileMovesToTheAltPortAfterTwoTimedOutRequests()
        {
            string file = Path.Combine(mDir, "devices", "image.bin");
            File.WriteAllBytes(file, Bytes(100));
            int port, altPort;
            using (UdpClient silent = Peer(out port))
            using (UdpClient alt = Peer(out altPort))
            using (Send send = (Send)Activator.CreateInstance(typeof(Form1).Assembly.GetType("Draberia.ProgramUpdater.SendFile")))
            {
                send.Address = "127.0.0.1";
                // Port is a socket that never answers, and ConnectTimeout is 300 ms, so the two
                // requests time out quickly.
                send.Port = port;
                send.GetType().GetProperty("AltPort").SetValue(send, altPort);
                send.ConnectTimeout = 300;
                ManualResetEvent complete = OnComplete<EventArgs>(send);

                Invoke(send, "Start", file, "image.bin");

                // The AltPort answers the request, then acknowledges each block it gets (resent
                // ones too) until the send completes.
                IPEndPoint client = null;
                // In TFTP the second byte is the opcode, and 2 is a write request; the first
                // packet reaching the AltPort is that request.
                Assert.Equal(2, alt.Receive(ref client)[1]);
                // An acknowledgement of block 0 accepts the write request, so the sender starts
                // sending data.
                alt.Send(new byte[] { 0, 4, 0, 0 }, 4, client);
                // A short timeout lets the loop check for completion often when no packet arrives.
                alt.Client.ReceiveTimeout = 200;
                byte[] data = null;
                for (DateTime end = DateTime.Now.AddSeconds(5); !complete.WaitOne(0) && DateTime.Now < end;)
                {
                    try
                    {
                        data = alt.Receive(ref client);
                        // Bytes 2 and 3 of a data packet are its block number, and the
                        // acknowledgement echoes them.
                        alt.Send(new byte[] { 0, 4, data[2], data[3] }, 4, client);
                    }
                    catch (SocketException)
                    {
                    }
                }
                Assert.True(complete.WaitOne(0));
                // 100 bytes fit in one block, so the last data packet after its 4-byte header
                // holds the whole file.
                Assert.Equal(Bytes(100), data.Skip(4).ToArray());
                // After the switch, the sender keeps the AltPort as its Port.
                Assert.Equal(altPort, send.Port);
                silent.Client.ReceiveTimeout = 100;
                // Exactly two requests reached the silent port: two are read here, and a third
                // read times out.
                silent.Receive(ref client);
                silent.Receive(ref client);
                Assert.Throws<SocketException>(() => silent.Receive(ref client));
            }
        }

        [Fact]
        public void ReceiveFileAsksAgainAfterATimedOutRequest()
        {
            string file = Path.Combine(mDir, "install.log");
            int port;
            using (UdpClient device = Peer(out port))
            using (Receive receive = (Receive)Activator.CreateInstance(typeof(Form1).Assembly.GetType("Draberia.ProgramUpdater.ReceiveFile")))
            {
                receive.Address = "127.0.0.1";
                receive.Port = port;
                receive.ConnectTimeout = 300;
                // With a 300 ms timeout and three tries, the unanswered first request leaves room
                // for another.
                receive.RetryCount = 3;
                ManualResetEvent complete = OnComplete<ReceiveFileCompleteEventArgs>(receive);

                Invoke(receive, "Start", file, "install.log");

                // The first request goes unanswered; the second gets the whole log in one block.
                IPEndPoint client = null;
                // Opcode 1 is a read request; the same request arrives twice because the first
                // goes unanswered.
                Assert.Equal(1, device.Receive(ref client)[1]);
                Assert.Equal(1, device.Receive(ref client)[1]);
                // A data packet for block 1 carrying 9 bytes, shorter than a full block, so it is
                // the last one and completes the transfer.
                byte[] block = new byte[] { 0, 3, 0, 1 }.Concat(Encoding.ASCII.GetBytes("installed")).ToArray();
                device.Send(block, block.Length, client);
                Assert.True(complete.WaitOne(5000));
                Assert.Equal("installed", File.ReadAllText(file));
            }
        }
    }
}
