/*
 * Drives Form1's private menu handlers and the telnet, UDP and diagnostics windows through
 * reflection, against DeviceStandIn processes and sockets the tests open themselves. Call invokes
 * a handler directly; when the handler opens a modal dialog, Call blocks until that dialog closes,
 * so WhenOpen must be armed before Call. WhenOpen then drives the dialog from a UI timer and
 * leaves any failure in mDriveFailure for Call to throw. Restore steps gather in mCleanup and run
 * in Dispose after every window opened by the test is closed. DRABERIA_IPHLPAPI_FILE points at a
 * file in the test folder, and tests read ARP entries from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Draberia.ProgramUpdater;
using Draberia.ProgramUpdater.Diagnostics;
using Microsoft.Win32;
using Xunit;

using static Draberia.Tests.FormReflection;

namespace Draberia.Tests
{
    /// <summary>
    /// The debug windows, the diagnostics messages and the File/Tools menu jobs, against the device
    /// stand-in and the stand-in programs of stubs/bin. Form1 is made as Program.Main makes it, with
    /// the Adapter setting on "lo" (so the console prefix is 127.0.) and the console information
    /// ReloadMainView takes from it. Needs a display (Xvfb), MONO_IOMAP=all, stubs/bin on PATH and the
    /// native stand-ins on LD_LIBRARY_PATH, as test.sh sets them.
    /// </summary>
    public class DebugToolsTests : IDisposable
    {
        /// <summary>
        /// The key that holds LastUsedDirectory and PuttyLocation, under HKEY_CURRENT_USER.
        /// </summary>
        private const string CusterKey = @".DEFAULT\Software\Draberia\Custer";
        /// <summary>
        /// The same file is appended to across tests, so only the part written after mPuttyLogStart
        /// counts.
        /// </summary>
        private static readonly string PuttyLog = Path.Combine(Path.GetTempPath(), "putty.log");

        private readonly string mDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string mOldDirectory = Environment.CurrentDirectory;
        private readonly string mOldIpHelperFile = Environment.GetEnvironmentVariable("DRABERIA_IPHLPAPI_FILE");
        private readonly List<Action> mCleanup = new List<Action>();
        /// <summary>
        /// The log's length when this test began; PuttyStarts reads from this offset. If the file
        /// already holds 120 characters, only text after character 120 is seen.
        /// </summary>
        private readonly long mPuttyLogStart = File.Exists(PuttyLog) ? new FileInfo(PuttyLog).Length : 0;
        /// <summary>
        /// Every timer WhenOpen starts is kept here, so Dispose can stop any that have not fired
        /// before the next test.
        /// </summary>
        private readonly List<System.Windows.Forms.Timer> mTimers = new List<System.Windows.Forms.Timer>();
        /// <summary>
        /// The first exception thrown while driving a dialog; Call rethrows it.
        /// </summary>
        private Exception mDriveFailure;
        private Form1 mForm;

        public DebugToolsTests()
        {
            Directory.CreateDirectory(mDir);
            // The test's ARP entries go to iphlpapi.txt in the test folder instead of the
            // machine's table; the old value comes back in Dispose.
            Environment.SetEnvironmentVariable("DRABERIA_IPHLPAPI_FILE", Path.Combine(mDir, "iphlpapi.txt"));
        }

        public void Dispose()
        {
            foreach (System.Windows.Forms.Timer timer in mTimers)
            {
                timer.Dispose();
            }
            // Every window a test opened goes (the shared debug window stays).
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != DebugWindow()).ToArray())
            {
                // Each form is closed, so its close handlers run, and then disposed.
                form.Close();
                form.Dispose();
            }
            if (mForm != null)
            {
                mForm.Dispose();
            }
            // Restore steps run after the windows are gone: DeviceStandIn processes are stopped,
            // the registry key and settings are put back.
            mCleanup.ForEach(action => action());
            // Some tests make mDir the current directory; it must be changed back before mDir is
            // deleted.
            Environment.CurrentDirectory = mOldDirectory;
            Environment.SetEnvironmentVariable("DRABERIA_IPHLPAPI_FILE", mOldIpHelperFile);
            Directory.Delete(mDir, true);
        }

        /// <summary>
        /// Form1 as Program.Main makes it, on the adapter "lo".
        /// </summary>
        private Form1 NewForm1()
        {
            // The setting must be in place before Form1 is made.
            Settings["Adapter"] = "lo";
            mForm = new Form1();
            // What ReloadMainView does first: the designer's sample lines go, the console is found.
            DeviceList().Items.Clear();
            // The console information for "lo" goes into the private field the handlers read.
            Set(mForm, "mConsoleInformation", ConsoleInformation.GetConsoleInformation("lo"));
            return mForm;
        }

        private DeviceStandIn StandIn(params string[] addresses)
        {
            // Every DeviceStandIn in a test shares the "devices" folder under mDir as its root.
            DeviceStandIn standIn = new DeviceStandIn(Path.Combine(mDir, "devices"), addresses);
            // Stopping the process is registered at once, so it ends even when an assertion fails
            // later in the test.
            mCleanup.Add(standIn.Dispose);
            return standIn;
        }

        private static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, Private).SetValue(target, value);
        }

        /// <summary>
        /// Runs a private method (an event handler when args is empty) and fails with whatever went
        /// wrong while a dialog it opened was driven.
        /// </summary>
        private object Call(object target, string method, params object[] args)
        {
            // With no args the handler gets the form as sender and EventArgs.Empty. Invoke returns
            // only when the handler does, which for a modal dialog means once WhenOpen's drive has
            // closed it.
            object result = target.GetType().GetMethod(method, Private).Invoke(target, args.Length == 0 ? new object[] { target, EventArgs.Empty } : args);
            // The failure is never cleared, so once set, every later Call in the same test throws
            // as well.
            if (mDriveFailure != null)
            {
                throw new Exception("Driving a dialog failed: " + mDriveFailure.Message, mDriveFailure);
            }
            return result;
        }

        /// <summary>
        /// Calls drive once on the first visible form that matches, from a timer on this thread (it
        /// ticks inside a modal dialog's loop too). A failure closes the form and is thrown by Call;
        /// a modal form still open after 20 seconds is closed.
        /// </summary>
        private void WhenOpen(Func<Form, bool> match, Action<Form> drive)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            // The 20 seconds run from when WhenOpen is called, not from the first tick.
            DateTime end = DateTime.Now.AddSeconds(20);
            timer.Interval = 100;
            timer.Tick += delegate
            {
                // Invisible forms are skipped so that a dialog is only driven once it is shown;
                // the first match in OpenForms order is taken.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                // The timer stops at the first match or at the deadline, so drive runs at most
                // once.
                if (form != null || DateTime.Now > end)
                {
                    timer.Stop();
                    try
                    {
                        if (form == null)
                        {
                            // A timeout goes through the same catch as a failure in drive, and
                            // Call reports it.
                            throw new TimeoutException("The expected dialog did not open.");
                        }
                        drive(form);
                    }
                    catch (Exception e)
                    {
                        // Only the first failure is kept.
                        mDriveFailure = mDriveFailure ?? e;
                        // Closing every modal form ends the modal loop, so the blocked Call
                        // returns and can throw the failure.
                        foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                        {
                            open.Close();
                        }
                    }
                }
            };
            mTimers.Add(timer);
            timer.Start();
        }

        /// <summary>
        /// Closes the next message box and gives its text.
        /// </summary>
        private Func<string> WhenMessageBox()
        {
            string text = null;
            // Mono's message box form is a class nested in MessageBox, so its DeclaringType picks
            // it out.
            WhenOpen(f => f.GetType().DeclaringType == typeof(MessageBox), box =>
            {
                // The text comes from the box's private msgbox_text field.
                text = (string)Get(box, "msgbox_text");
                box.Close();
            });
            // The text is null until the box has been driven, so read it only after the Call that
            // shows the box has returned.
            return () => text;
        }

        /// <summary>
        /// Picks a path in Mono's file and folder dialogs and confirms it.
        /// </summary>
        private static void Choose(Form dialog, string path)
        {
            // Mono's folder dialog form keeps the FolderBrowserDialog in its owner field; any
            // other form is handled as a file dialog.
            FolderBrowserDialog folderDialog = Get(dialog, "owner") as FolderBrowserDialog;
            if (folderDialog != null)
            {
                folderDialog.SelectedPath = path;
            }
            else
            {
                // In a file dialog the path is typed into the editable combo box.
                dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            }
            // The confirm button reads OK, Open or Save depending on the dialog.
            dialog.Controls.OfType<Button>().First(b => b.Text == "OK" || b.Text == "Open" || b.Text == "Save").PerformClick();
        }

        /// <summary>
        /// The Output column of a debug window's tab.
        /// </summary>
        private static string[] Rows(TabPage page)
        {
            // Each tab's first control is a ListView whose columns are event number, time and
            // output; sub-item 2 is the output.
            return ((ListView)page.Controls[0]).Items.Cast<ListViewItem>().Select(item => item.SubItems[2].Text).ToArray();
        }

        private static TabPage[] Tabs(Form form)
        {
            return ((TabControl)Get(form, "tbControl")).TabPages.Cast<TabPage>().ToArray();
        }

        /// <summary>
        /// Adds a device line and its application lines to the device list, as a device refresh does.
        /// </summary>
        private ListViewItem AddDevice(string name, string hardware, string address, params string[] applications)
        {
            DevicesSet devices = new DevicesSet();
            // Every application gets version 1.0, and the device type is NIOS.
            devices.ReadXml(new StringReader("<DevicesSet><Device><Name>" + name + "</Name><Type>NIOS</Type><Address>" + address + "</Address>" +
                "<Description>" + name + "</Description><Hardware><Version>" + hardware + "</Version></Hardware><Applications>" +
                string.Concat(applications.Select(a => "<Application><Name>" + a + "</Name><Version>1.0</Version></Application>")) +
                "</Applications></Device></DevicesSet>"));
            DevicesSet.DeviceRow deviceRow = (DevicesSet.DeviceRow)devices.Device.Rows[0];

            // The hardware version is the line's text; AddColumns adds the sub-items, and sub-item
            // 2 is the address.
            ListViewItem item = DeviceList().Items.Add(hardware);
            Call(mForm, "AddColumns", item);
            item.SubItems[2].Text = address;
            // The Tag is an instance of Form1's private nested pair type holding the set and the
            // device row, made by reflection.
            item.Tag = Activator.CreateInstance(typeof(Form1).GetNestedType("DevicesSetDeviceRowPair", Private), devices, deviceRow);
            // RefreshApplications adds the device's application lines after its line, each with
            // empty text and its ApplicationRow as Tag.
            Call(mForm, "RefreshApplications", item, deviceRow);
            return item;
        }

        private ListView DeviceList()
        {
            return (ListView)Get(mForm, "deviceList");
        }

        private static Form DebugWindow()
        {
            // The debug window is the private mWindow of the DebugConsole singleton, so it is
            // shared by every test.
            return (Form)Get(System.Diagnostics.DebugConsole.Instance, "mWindow");
        }

        private static string[] DebugConsoleLines()
        {
            return DebugWindow().Controls.OfType<ListBox>().Single().Items.Cast<string>().ToArray();
        }

        /// <summary>
        /// The lines the putty stand-in has recorded since the test began.
        /// </summary>
        private string[] PuttyStarts()
        {
            // Lines are split on '\n' only; when the file does not exist the result is empty.
            return File.Exists(PuttyLog) ? File.ReadAllText(PuttyLog).Substring((int)mPuttyLogStart).Split('\n') : new string[0];
        }

        /// <summary>
        /// Takes the File menu's registry key away, as on a PC where it was never made; its values
        /// and the release folder are put back afterwards.
        /// </summary>
        private void PrepareCusterKey()
        {
            string[] names = { "LastUsedDirectory", "PuttyLocation" };
            object[] old;
            // CreateSubKey makes the key if it is absent, so reading the old values cannot fail.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(CusterKey))
            {
                old = names.Select(n => key.GetValue(n)).ToArray();
            }
            // The whole key goes, so Form1 starts as if the key had never been made.
            Registry.CurrentUser.DeleteSubKeyTree(CusterKey);
            // The release folder is saved too, since choosing a folder changes UpdateDir.
            string oldUpdateDir = CodeLocation.Instance.UpdateDir;
            mCleanup.Add(() =>
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(CusterKey))
                {
                    for (int i = 0; i < names.Length; i++)
                    {
                        // DeleteValue with false does not throw on a missing value; the old value
                        // is written back only if there was one, so a value a test added where
                        // none existed is removed.
                        key.DeleteValue(names[i], false);
                        if (old[i] != null)
                        {
                            key.SetValue(names[i], old[i]);
                        }
                    }
                }
                CodeLocation.Instance.UpdateDir = oldUpdateDir;
            });
        }

        [Fact]
        public void DebugWindowShowsTheBannerAndTheDevicesAnswerToTypedLines()
        {
            StandIn("127.0.9.1");
            TelnetDebugForm form = new TelnetDebugForm();
            form.ConnectAddress = "127.0.9.1";
            form.Show();
            RichTextBox output = (RichTextBox)Get(form, "DebugOut");
            // The process sends a banner naming the address and port as soon as the window
            // connects.
            WaitFor(() => output.Text.Contains("127.0.9.1 device stand-in, telnet port 23"), "the banner", 10);

            // Typed at a typist's pace, a key at a time.
            foreach (char key in "version\r")
            {
                // Each character goes through the window's KeyPress handler, just as a key press
                // would.
                Call(form, "DebugOut_KeyPress", output, new KeyPressEventArgs(key));
                DateTime next = DateTime.Now.AddMilliseconds(50);
                // A 50 ms gap between keys.
                WaitFor(() => DateTime.Now > next, "the next key", 10);
            }

            // The device answers a line with its address, a colon and the line.
            WaitFor(() => output.Text.Contains("127.0.9.1: version"), "the answer", 10);
            Assert.Equal("Connected to 127.0.9.1", form.Text);
        }

        [Fact]
        public void DebugDspsSendsEachCardTheArpAndOpensATabPerCard()
        {
            string[] cards = { "127.0.3.0", "127.0.3.1", "127.0.3.2", "127.0.3.3", "127.0.4.0", "127.0.4.1", "127.0.4.2", "127.0.4.3" };
            DeviceStandIn standIn = StandIn(cards);

            // The handler shows the window without blocking, so it is found in OpenForms right
            // after the Call.
            Call(NewForm1(), "debugDSPsToolStripMenuItem1_Click");

            MultiTelnetDebug window = Application.OpenForms.OfType<MultiTelnetDebug>().Single();
            // One tab for each card, in the same order as the addresses.
            Assert.Equal(cards, Tabs(window).Select(t => t.Text));
            WaitFor(() => Tabs(window).All(t => Rows(t).Any(r => r.Contains("device stand-in, telnet port 23"))), "every card's banner", 10);
            foreach (string card in cards)
            {
                // Each card's log line shows the SetArp the menu sent to that card.
                Assert.True(standIn.WaitForLog(card + " SWITCH: SetArp ip=127.0.0.1 mac=00-00-00-00-00-00"), card);
            }
        }

        [Fact]
        public void DebugSbcsOpensATabPerSbcOnTheSfdPort()
        {
            StandIn("127.0.1.0", "127.0.2.0");
            string[][] rows = null;
            // The results are read only inside drive, so the assertions after Call rely on the
            // handler showing the window modally, blocking until drive closes it.
            WhenOpen(f => f is MultiTelnetDebug, window =>
            {
                WaitFor(() => Tabs(window).All(t => Rows(t).Length > 0), "both banners", 10);
                rows = Tabs(window).Select(Rows).ToArray();
                window.Close();
            });

            Call(NewForm1(), "debugSBCsToolStripMenuItem1_Click");

            // The SBC tabs connect on port 49160, not the cards' port 23.
            Assert.Equal(new[] { "127.0.1.0 device stand-in, telnet port 49160" }, rows[0]);
            Assert.Equal(new[] { "127.0.2.0 device stand-in, telnet port 49160" }, rows[1]);
        }

        /// <summary>
        /// A telnet debug window on cards at port 23, once the first card's banner is in.
        /// </summary>
        private MultiTelnetDebug OpenMultiTelnet(params string[] addresses)
        {
            MultiTelnetDebug window = new MultiTelnetDebug();
            // Every address is paired with telnet port 23.
            window.AddressList = addresses.Select(a => new KeyValuePair<string, int>(a, 23)).ToList();
            window.Show();
            // Only the first tab is waited for; callers that need the others wait for them.
            WaitFor(() => Rows(Tabs(window)[0]).Length > 0, "the banner", 10);
            return window;
        }

        private void TypeLine(MultiTelnetDebug window, TabPage page, string line)
        {
            // A tab's second control is its input box, and a carriage return sends the box's line.
            TextBox input = (TextBox)page.Controls[1];
            input.Text = line;
            Call(window, "DebugOut_KeyPress", input, new KeyPressEventArgs('\r'));
        }

        [Fact]
        public void StartCaptureWritesAFilePerConnectedCardUntilStopCapture()
        {
            StandIn("127.0.9.1");
            // Capture files are written to the current directory.
            Environment.CurrentDirectory = mDir;
            MultiTelnetDebug window = OpenMultiTelnet("127.0.9.1", "127.0.9.2");
            TabPage page = Tabs(window)[0];

            // Starting again while capturing starts the file afresh.
            Call(window, "startCaptureToolStripMenuItem_Click");
            Call(window, "startCaptureToolStripMenuItem_Click");
            TypeLine(window, page, "status");
            WaitFor(() => Rows(page).Contains("127.0.9.1: status"), "the answer", 10);
            Call(window, "stopCaptureToolStripMenuItem_Click");
            TypeLine(window, page, "after");
            WaitFor(() => Rows(page).Contains("127.0.9.1: after"), "the second answer", 10);

            // Only the card that answered has a file, holding the lines seen while capturing.
            Assert.Equal(new[] { "127.0.9.1_23.txt" }, Directory.GetFiles(mDir, "127.*").Select(Path.GetFileName));
            string[] captured = File.ReadAllLines(Path.Combine(mDir, "127.0.9.1_23.txt"));
            // Two lines: the typed "status" and its answer; the first start's file was begun
            // afresh, and "after" came once the capture had stopped.
            Assert.Equal(2, captured.Length);
            Assert.EndsWith(" status", captured[0]);
            Assert.EndsWith(" 127.0.9.1: status", captured[1]);
        }

        // The device ends the session while it is captured, and a line typed then fails on the
        // socket; stopping the capture, or closing the window, still writes out what was captured.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ACaptureOfASessionTheDeviceEndedIsWrittenOut(bool stopCapture)
        {
            Environment.CurrentDirectory = mDir;
            // The test plays the device itself on a free port, so it decides when the session
            // ends.
            TcpListener device = new TcpListener(IPAddress.Parse("127.0.9.3"), 0);
            device.Start();
            try
            {
                MultiTelnetDebug window = new MultiTelnetDebug();
                int port = ((IPEndPoint)device.LocalEndpoint).Port;
                window.AddressList = new List<KeyValuePair<string, int>> { new KeyValuePair<string, int>("127.0.9.3", port) };
                window.Show();
                // The connection is pending once the window has connected.
                WaitFor(device.Pending, "the connection", 10);
                TabPage page = Tabs(window).Single();
                // Leaving this block closes the device's side and ends the session.
                using (TcpClient session = device.AcceptTcpClient())
                {
                    // The socket is the private mSocket of the object in the tab's Tag.
                    WaitFor(() => ((Socket)Get(page.Tag, "mSocket")).Connected, "the window's side", 10);
                    Call(window, "startCaptureToolStripMenuItem_Click");
                    byte[] text = Encoding.ASCII.GetBytes("captured\r\n");
                    session.GetStream().Write(text, 0, text.Length);
                    WaitFor(() => Rows(page).Contains("captured"), "the line", 10);
                }
                TypeLine(window, page, "gone");
                // Sending "gone" on the closed session fails, and the socket stops reporting
                // Connected.
                WaitFor(() => !((Socket)Get(page.Tag, "mSocket")).Connected, "the failed send", 10);

                if (stopCapture)
                {
                    Call(window, "stopCaptureToolStripMenuItem_Click");
                }
                else
                {
                    window.Close();
                }

                // The capture file is named address_port.txt; its first line ends with the
                // captured text.
                Assert.EndsWith(" captured", File.ReadAllLines(Path.Combine(mDir, "127.0.9.3_" + port + ".txt"))[0]);
            }
            finally
            {
                device.Stop();
            }
        }

        [Fact]
        public void SaveCurrentAsWritesAFilePerTab()
        {
            StandIn("127.0.9.1", "127.0.9.2");
            MultiTelnetDebug window = OpenMultiTelnet("127.0.9.1", "127.0.9.2");
            // OpenMultiTelnet waits only for the first tab, so the second is waited for here.
            WaitFor(() => Rows(Tabs(window)[1]).Length > 0, "the second banner", 10);
            // The chosen name is a prefix: one file per tab, named name_address_port.txt.
            WhenOpen(f => f.Text == "Save file as...", dialog => Choose(dialog, Path.Combine(mDir, "cards.txt")));

            Call(window, "saveCurrentAsToolStripMenuItem_Click");

            // A line per row: event number, time, output.
            foreach (string card in new[] { "127.0.9.1", "127.0.9.2" })
            {
                string[] saved = File.ReadAllLines(Path.Combine(mDir, "cards.txt_" + card + "_23.txt"));
                Assert.Single(saved);
                // The row's event number comes first, and the first row is number 0.
                Assert.StartsWith("0", saved[0]);
                Assert.EndsWith(card + " device stand-in, telnet port 23", saved[0]);
            }
        }

        [Fact]
        public void DebugSwitchesOpensATabPerSwitchWithItsAnswers()
        {
            StandIn("127.0.1.254");
            NewForm1();
            AddDevice("Switch", "SW5709-R1", "127.0.1.254", "SwitchCore");
            // Only the switch line leads to a tab; the DSP card line gets none.
            AddDevice("DSP Card", "DS5703-R1", "127.0.3.1", "DspCore");

            Call(mForm, "debugSwitchesToolStripMenuItem_Click");

            UdpDebugForm window = Application.OpenForms.OfType<UdpDebugForm>().Single();
            TabPage page = Tabs(window).Single();
            Assert.Equal("127.0.1.254", page.Text);
            // The window asks "?" when opened, and the device answers with three lines.
            WaitFor(() => Rows(page).Length == 3, "the answer to ?", 10);
            Assert.Equal("127.0.1.254 debug service", Rows(page)[0]);
        }

        [Fact]
        public void LocalDebugShowsTheDebugWindow()
        {
            try
            {
                Call(NewForm1(), "localDebugToolStripMenuItem_Click");

                Assert.True(DebugWindow().Visible);
                Assert.Equal("Local Debug Console", DebugConsoleLines().Last());
            }
            finally
            {
                // The shared debug window is hidden again so it stays hidden for later tests.
                System.Diagnostics.DebugConsole.Instance.Show(false);
            }
        }

        [Fact]
        public void DebugPanelNiossWritesTheAddressOfEachApplicationLine()
        {
            NewForm1();
            // Form1's Load makes the debug window.
            System.Diagnostics.DebugConsole.Instance.Init(true, true);
            AddDevice("SBC", "SB5701-R1", "127.0.1.0", "SbcCore", "Bootloader");
            AddDevice("Panel NIOS", "PN5711-R1", "127.0.128.1", "PanelCore");
            // Only the lines written after this count.
            int before = DebugConsoleLines().Length;

            Call(mForm, "debugPanelsToolStripMenuItem1_Click");

            // One line per application line: the SBC has two applications, so its address comes
            // twice, then the panel's once.
            Assert.Equal(new[] { "127.0.1.0", "127.0.1.0", "127.0.128.1" }, DebugConsoleLines().Skip(before));
        }

        /// <summary>
        /// The Diagnostics dialog as the menu makes it, on the adapter of the Adapter setting (lo).
        /// </summary>
        private DiagnosticsForm DiagnosticsOnLoopback()
        {
            // Shown without blocking, so a test can work the dialog directly.
            DiagnosticsForm dialog = new DiagnosticsForm(mForm);
            dialog.Show();
            return dialog;
        }

        private static T Control<T>(Form form, string name) where T : Control
        {
            // Searches nested controls too; Single fails unless exactly one control has the name.
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void DiagnosticsFromTheMenuSendsGoToHost0Dot1AndGivesBackTheTransferSettings()
        {
            DeviceStandIn standIn = StandIn("127.0.0.1");
            NewForm1();
            WhenOpen(f => f is DiagnosticsForm, dialog =>
            {
                // The host address comes from the lo console prefix 127.0 and goes to 127.0.0.1.
                Control<Button>(dialog, "goButton").PerformClick();
                Control<NumericUpDown>(dialog, "retry").Value = 7;
                Control<NumericUpDown>(dialog, "connecttimeout").Value = 4500;
                Control<NumericUpDown>(dialog, "tftpholdoff").Value = 300;
                // Closing hands retry, connect timeout and hold-off back to Form1's mRetry,
                // mTimeout and mHoldOffTime.
                dialog.Close();
            });

            Call(mForm, "diagnosticsToolStripMenuItem_Click");

            Assert.True(standIn.WaitForLog("127.0.0.1 SWITCH: GO console=127.0 routeMode=Normal"));
            // Sending Go also writes a static ARP entry for the host into iphlpapi.txt.
            Assert.Contains(File.ReadAllLines(Path.Combine(mDir, "iphlpapi.txt")), line => line.Contains(" 127.0.0.1 00-0d-07-00-00-01 static"));
            Assert.Equal(new[] { 7, 4500, 300 }, new[] { "mRetry", "mTimeout", "mHoldOffTime" }.Select(field => (int)Get(mForm, field)));
        }

        [Fact]
        public void DiagnosticsSetArpTellsTheTargetTheAddressOrReportsABadHardwareAddress()
        {
            DeviceStandIn standIn = StandIn("127.0.1.0");
            NewForm1();
            DiagnosticsForm dialog = DiagnosticsOnLoopback();
            Control<TextBoxBase>(dialog, "targetIpAddressTextBox").Text = "127.0.1.0";
            Control<TextBoxBase>(dialog, "ipAddressTextBox").Text = "127.0.3.1";
            // Twelve hex digits without dashes; the device logs the address with dashes.
            Control<TextBoxBase>(dialog, "macAddressTextBox").Text = "000D07000301";

            Control<Button>(dialog, "setArpButton").PerformClick();

            Assert.True(standIn.WaitForLog("127.0.1.0 SWITCH: SetArp ip=127.0.3.1 mac=00-0D-07-00-03-01"));

            // Ten hex digits is too short, so this address is refused.
            Control<TextBoxBase>(dialog, "macAddressTextBox").Text = "000D070003";
            Func<string> message = WhenMessageBox();
            Control<Button>(dialog, "setArpButton").PerformClick();

            // Null shows the message box opened and was closed in time.
            Assert.Null(mDriveFailure);
            Assert.Equal("'" + Control<TextBoxBase>(dialog, "macAddressTextBox").Text + "' is not a hardware address.", message());
            // Gives a wrongly sent SetArp time to reach the log before the log is counted.
            Thread.Sleep(300);
            Assert.Single(standIn.LogText.Split('\n'), line => line.Contains("SetArp"));
        }

        [Fact]
        public void DiagnosticsDspGoOverrideTurnsTheOverrideOnAndOffOnBothSwitches()
        {
            DeviceStandIn standIn = StandIn("127.0.1.254", "127.0.2.254");
            NewForm1();
            DiagnosticsForm dialog = DiagnosticsOnLoopback();

            Control<Button>(dialog, "pbDspGoOverrideOn").PerformClick();
            // Waiting on the second switch means the first switch's line is already logged.
            Assert.True(standIn.WaitForLog("127.0.2.254 SWITCH: DspGoOverride on"));
            Control<Button>(dialog, "pbDspGoOverrideOff").PerformClick();
            Assert.True(standIn.WaitForLog("127.0.2.254 SWITCH: DspGoOverride off"));

            // Each line loses its first nine characters and everything from " (from", leaving the
            // address and the command.
            string[] overrides = standIn.LogText.Split('\n').Where(l => l.Contains("DspGoOverride")).Select(l => l.Substring(9, l.IndexOf(" (from") - 9)).ToArray();
            Assert.Equal(new[]
            {
                "127.0.1.254 SWITCH: DspGoOverride on", "127.0.2.254 SWITCH: DspGoOverride on",
                "127.0.1.254 SWITCH: DspGoOverride off", "127.0.2.254 SWITCH: DspGoOverride off"
            }, overrides);
        }

        [Fact]
        public void ShowRouteInfoAsksTheSwitchOfTheRouteInfoAddressSetting()
        {
            StandIn("127.0.1.254");
            NewForm1();
            Set(mForm, "mSelectedDeviceItem", AddDevice("Switch", "SW5709-R1", "127.0.1.254", "SwitchCore"));
            Settings["RouteInfoAddress"] = "127.0.1.254";
            // Reloading the settings drops the RouteInfoAddress change after the test.
            mCleanup.Add(() => Settings.Reload());

            // The switch line counts as the selected device.
            Call(mForm, "showRouteInfoToolStripMenuItem_Click");

            TabPage page = Tabs(Application.OpenForms.OfType<UdpDebugForm>().Single()).Single();
            Assert.Equal("127.0.1.254", page.Text);
            WaitFor(() => Rows(page).Length == 3, "the answer to ?", 10);
        }

        [Fact]
        public void RebootDspCardsSendsTheResetToTheConsolesSwitch()
        {
            DeviceStandIn standIn = StandIn("127.0.0.254");

            // For the console prefix 127.0 the switch is at 127.0.0.254.
            Call(NewForm1(), "rebootDSPCardsToolStripMenuItem_Click");

            Assert.True(standIn.WaitForLog("127.0.0.254 SWITCH: DspCardReset (1 bytes)"));
        }

        [Fact]
        public void SystemViewWritesEveryDeviceAndApplication()
        {
            NewForm1();
            AddDevice("DSP Card", "DS5703-R1", "127.0.3.1", "DspCore");

            Call(mForm, "systemViewToolStripButtonClick");

            // The view is written to ProgramUpdater/sysview.txt in the temp folder.
            string[] view = File.ReadAllLines(Path.Combine(Path.GetTempPath(), "ProgramUpdater", "sysview.txt"));
            Assert.StartsWith("System View", view[0]);
            Assert.Equal(new[]
            {
                "", "Hardware: DS5703-R1  Device: DSP Card  Address: 127.0.3.1  Description: DSP Card",
                "  Application: DspCore  Version: 1.0"
            }, view.Skip(1));
        }

        [Fact]
        public void FilterKeepsOnlyDevicesWhoseHardwareOrAddressStartsWithTheText()
        {
            NewForm1();
            AddDevice("SBC", "SB5701-R1", "127.0.1.0", "SbcCore", "Bootloader");
            AddDevice("DSP Card", "DS5703-R1", "127.0.3.1", "DspCore");
            AddDevice("Panel NIOS", "PN5711-R1", "127.0.128.1", "PanelCore");
            ((SearchBox)Get(mForm, "searchBox")).SearchText = "ds57";

            // "ds57" matches "DS5703-R1", so case does not matter in the search.
            Call(mForm, "SearchBoxSearchPressed");

            // The DSP card stays with its application line.
            Assert.Equal(new[] { "DS5703-R1", "" }, DeviceList().Items.Cast<ListViewItem>().Select(i => i.Text));
            // The application line keeps its ApplicationRow as Tag.
            Assert.Equal("DspCore", ((DevicesSet.ApplicationRow)DeviceList().Items[1].Tag).Name);
        }

        [Fact]
        public void SelectReleaseDirectoryShowsAndSavesTheChosenFolder()
        {
            PrepareCusterKey();
            NewForm1();
            WhenOpen(f => f.Text == "Browse For Folder", dialog => Choose(dialog, mDir));

            // The folder dialog is modal; WhenOpen picks mDir and confirms.
            Call(mForm, "openReleaseToolStripMenuItem_Click");

            Assert.Equal("Software Location To Use : " + mDir, ((ToolStripStatusLabel)Get(mForm, "currentCodeDirStatusLabel")).Text);
            // The choice is saved as LastUsedDirectory.
            Assert.Equal(mDir, Registry.CurrentUser.OpenSubKey(CusterKey).GetValue("LastUsedDirectory"));
        }

        [Fact]
        public void SetPuttyLocationThenRouterCommandsStartThatPuttyOnTheRouters()
        {
            PrepareCusterKey();
            NewForm1();
            // RepoFile looks for the file in each parent folder from the test's base folder
            // upwards.
            string putty = DeviceStandIn.RepoFile("stubs/bin/putty");
            WhenOpen(f => f.Text == "Open", dialog => Choose(dialog, putty));

            Call(mForm, "setPuttyLocationToolStripMenuItem_Click");
            // The commands Debug Routers builds for a console adapter at 127.0.x.x.
            Call(mForm, "LaunchPutty", new List<string> { " -telnet 127.0.5.0 55555", " -telnet 127.0.6.0 55555" });

            Assert.Equal(putty, Registry.CurrentUser.OpenSubKey(CusterKey).GetValue("PuttyLocation"));
            // Once the second start is logged, the first is checked too.
            WaitFor(() => PuttyStarts().Contains("-telnet 127.0.6.0 55555"), "the second putty", 10);
            Assert.Contains("-telnet 127.0.5.0 55555", PuttyStarts());
            // Launching also adds a static ARP entry for the router.
            Assert.Contains(File.ReadAllLines(Path.Combine(mDir, "iphlpapi.txt")), line => line.Contains(" 127.0.5.0 00-0d-07-00-05-00 static"));
        }

        [Fact]
        public void DebugRoutersSkipsAdaptersWithoutTheConsolesHardwareAddress()
        {
            PrepareCusterKey();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(CusterKey))
            {
                // PuttyLocation is set, so only the adapter check can keep the program from
                // starting.
                key.SetValue("PuttyLocation", DeviceStandIn.RepoFile("stubs/bin/putty"));
            }

            // This machine's adapters (lo has no hardware address at all) are none of the console's.
            Call(NewForm1(), "debugRoutersToolStripMenuItem_Click");

            // Gives any started program time to log before the log is checked.
            Thread.Sleep(300);
            // The log is shared, so only router starts on port 55555 count.
            Assert.Empty(PuttyStarts().Where(l => l.Contains("55555")));
        }

        [Fact]
        public void PuttyStartsPuttyOnTheSelectedDevice()
        {
            NewForm1();
            Set(mForm, "mSelectedDeviceItem", AddDevice("IO Box NIOS", "PN5711-R1", "127.0.128.9", "PanelCore"));

            Call(mForm, "puttyToolStripMenuItem_Click");

            // The selected device is opened on telnet port 23.
            WaitFor(() => PuttyStarts().Contains("-telnet 127.0.128.9 23"), "putty", 10);
        }

        [Fact]
        public void GatherLogsRunsTheBatchFileAndSaysWhereTheLogsAre()
        {
            string desktop = Path.Combine(mDir, "Desktop");
            string oldDesktop = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            // Desktop lookups go to a folder in mDir; the old value comes back in finally.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            try
            {
                NewForm1();
                Func<string> message = WhenMessageBox();

                Call(mForm, "gatherLogsToolStripMenuItem_Click");

                Assert.Equal("The system logs have been gathered to the directory 'DraberiaLogs' on your Desktop", message());
                // Names are sorted, so the order the logs were written in does not matter.
                Assert.Equal(new[] { "127.0.1.0.log", "127.0.2.0.log" }, Directory.GetFiles(Path.Combine(desktop, "DraberiaLogs")).Select(Path.GetFileName).OrderBy(n => n));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", oldDesktop);
            }
        }

        [Fact]
        public void TelnetDebugServerRefusesEchoLineModeAndWindowSizeAgreesToTheRestAndStopsWhenTheClientGoes()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            // The probe only finds a free port and frees it for the server.
            probe.Stop();
            // The server is a singleton, listening on loopback at that port.
            TelnetDebugServer.Instance.Initialise(IPAddress.Loopback, port);

            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                // IAC WILL Echo, IAC DO LineMode, IAC WILL WindowSize, IAC DO SuppressGoAhead, IAC WILL TerminalType
                byte[] request = { 255, 251, 1, 255, 253, 34, 255, 251, 31, 255, 253, 3, 255, 251, 24 };
                client.GetStream().Write(request, 0, request.Length);
                // A read that waits five seconds with no data throws instead of hanging.
                client.ReceiveTimeout = 5000;
                byte[] reply = new byte[request.Length];
                // The replies can arrive in pieces, so reading goes on until all fifteen bytes are
                // in.
                for (int read = 0; read < reply.Length;)
                {
                    read += client.GetStream().Read(reply, read, reply.Length - read);
                }

                // IAC DONT Echo, IAC WONT LineMode, IAC DONT WindowSize, IAC WILL SuppressGoAhead, IAC DO TerminalType
                Assert.Equal(new byte[] { 255, 254, 1, 255, 252, 34, 255, 254, 31, 255, 251, 3, 255, 253, 24 }, reply);
                byte[] welcome = new byte[64];
                // The welcome comes after the option replies.
                int length = client.GetStream().Read(welcome, 0, welcome.Length);
                Assert.StartsWith("Welcome to the custard telnet interface", Encoding.ASCII.GetString(welcome, 0, length));
            }

            // The client has gone: the server reads no more and welcomes nobody again.
            System.Diagnostics.DebugConsole.Instance.Init(true, true);
            Func<int> welcomes = () => DebugConsoleLines().Count(line => line.StartsWith("Welcome to the custard"));
            DateTime settled = DateTime.Now.AddMilliseconds(500);
            WaitFor(() => DateTime.Now > settled, "a pause", 10);
            int count = welcomes();
            settled = DateTime.Now.AddMilliseconds(500);
            WaitFor(() => DateTime.Now > settled, "a pause", 10);
            // The count did not change in the second pause.
            Assert.Equal(count, welcomes());
        }

        [Fact]
        public void UdpDebugWindowShowsEachLineOfADatagramAndSendsATabsLineToItsDevice()
        {
            using (UdpClient device = new UdpClient())
            using (UdpClient other = new UdpClient())
            using (UdpClient stranger = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.9.9"), 0)))
            {
                // The devices' own addresses win over the window's socket on all addresses.
                device.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                device.Client.Bind(new IPEndPoint(IPAddress.Parse("127.0.9.1"), 0));
                device.Client.ReceiveTimeout = 5000;
                int port = ((IPEndPoint)device.Client.LocalEndPoint).Port;
                other.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                other.Client.Bind(new IPEndPoint(IPAddress.Parse("127.0.9.2"), port));
                other.Client.ReceiveTimeout = 5000;
                UdpDebugForm window = new UdpDebugForm();
                // The window uses the port both devices share.
                window.ConnectPort = port;
                window.AddressList = new List<string> { "127.0.9.1", "127.0.9.2" };
                window.Show();

                IPEndPoint asker = null;
                // On Show the window sends "?" to each listed address.
                Assert.Equal("?", Encoding.ASCII.GetString(device.Receive(ref asker)));
                Assert.Equal("?", Encoding.ASCII.GetString(other.Receive(ref asker)));
                // A datagram from an address the window does not list is dropped.
                stranger.Send(new byte[] { 33 }, 1, new IPEndPoint(IPAddress.Loopback, port));
                // Blank lines are dropped and each line is trimmed, so "  third " shows as
                // "third".
                byte[] answer = Encoding.ASCII.GetBytes("first\r\nsecond\n\r\n  third \r\n");
                device.Send(answer, answer.Length, asker);

                TabPage page = Tabs(window)[0];
                WaitFor(() => Rows(page).Length == 3, "three lines", 10);
                Assert.Equal(new[] { "first", "second", "third" }, Rows(page));

                // A line entered in the first device's tab goes to that device.
                TextBox input = (TextBox)page.Controls[1];
                input.Text = "status";
                Call(window, "DebugOut_KeyPress", input, new KeyPressEventArgs('\r'));
                // The line goes only to the tab's own device.
                Assert.Equal("status", Encoding.ASCII.GetString(device.Receive(ref asker)));
            }
        }

        [Fact]
        public void MultiTelnetWindowSplitsChunksIntoLinesAndDropsChunksStartingWithIac()
        {
            TcpListener device = new TcpListener(IPAddress.Parse("127.0.9.3"), 0);
            device.Start();
            try
            {
                MultiTelnetDebug window = new MultiTelnetDebug();
                window.AddressList = new List<KeyValuePair<string, int>> { new KeyValuePair<string, int>("127.0.9.3", ((IPEndPoint)device.LocalEndpoint).Port) };
                window.Show();
                WaitFor(device.Pending, "the connection", 10);
                using (TcpClient client = device.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    // The window's own 21 bytes of option requests come first.
                    for (int read = 0; read < 21;)
                    {
                        read += stream.Read(new byte[21], 0, 21 - read);
                    }

                    // IAC WILL Echo and text after it, in one chunk.
                    byte[] negotiation = new byte[] { 255, 251, 1 }.Concat(Encoding.ASCII.GetBytes("hidden\r\n")).ToArray();
                    stream.Write(negotiation, 0, negotiation.Length);
                    DateTime pause = DateTime.Now.AddMilliseconds(300);
                    // The pause makes the next write arrive as a separate chunk.
                    WaitFor(() => DateTime.Now > pause, "a pause between the chunks", 10);
                    // A blank line is dropped, " two " is trimmed, and "three" shows without a
                    // line end.
                    byte[] lines = Encoding.ASCII.GetBytes("one\r\n\r\n two \r\nthree");
                    stream.Write(lines, 0, lines.Length);

                    TabPage page = Tabs(window).Single();
                    WaitFor(() => Rows(page).Length == 3, "three lines", 10);
                    Assert.Equal(new[] { "one", "two", "three" }, Rows(page));
                }
            }
            finally
            {
                device.Stop();
            }
        }
    }
}
