/*
 * Runs Form1's dialog-driven menu actions end to end against a temporary update tree that the
 * constructor builds and points CodeLocation at. Each test first registers callbacks with the
 * Driver. It then invokes a Form1 handler by reflection and asserts on the resulting device lines,
 * written files or open forms. The Driver's timers tick inside the modal loop the handler starts,
 * so WhenOpen must be called before Click. A failure caught while driving is rethrown only by
 * Check, after the handler returns. Form1's private fields, methods and nested type are all
 * reached with the one set of binding flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Draberia.ProgramUpdater;
using Win32;
using Xunit;

namespace Draberia.Tests
{
    /// <summary>
    /// The jobs that run through Form1's dialogs, each started from Form1's handler as its menu
    /// item does. A WinForms timer on the test thread drives each dialog once it is open (it ticks
    /// inside the dialog's modal loop): fields set, OK clicked. Needs a display (Xvfb), MONO_IOMAP=all
    /// and, for the gateway, the native stand-in on LD_LIBRARY_PATH.
    /// </summary>
    public class DialogTests : IDisposable
    {
        /// <summary>
        /// Public and non-public, instance and static together, so one value finds Form1's private
        /// handlers, fields, helper methods and nested type.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>
        /// A random name under the temp folder keeps each test instance's tree apart; Dispose
        /// deletes it recursively.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string mVersionDir;
        private readonly Form1 mForm = new Form1();
        private readonly Driver mDriver = new Driver();

        public DialogTests()
        {
            // One release: DS5703-R1/NIOS/DspCore/1.3.0 holding one image, and another hardware.
            mVersionDir = Path.Combine(mDir, "DS5703-R1", "NIOS", "DspCore", "1.3.0");
            // CreateDirectory makes every missing parent, so the whole
            // hardware/type/application/version chain appears in one call.
            Directory.CreateDirectory(mVersionDir);
            // This second hardware has no image; it exists so the application dialog's hardware
            // list holds two entries, as the first test asserts.
            Directory.CreateDirectory(Path.Combine(mDir, "PN5711-R1", "Panel", "PanelCore", "2.0"));
            File.WriteAllText(Path.Combine(mVersionDir, "dspcore.bin"), "image");
            // Set before any dialog opens, so the dialogs list hardware, types, applications and
            // versions from this tree.
            CodeLocation.Instance.UpdateDir = mDir;
            // Emptied as ReloadMainView does when the window is first shown.
            ((ListView)typeof(Form1).GetField("deviceList", Private).GetValue(mForm)).Items.Clear();
        }

        public void Dispose()
        {
            // Disposing the timers first stops them, so no drive callback or watchdog tick runs
            // against the forms being closed below.
            mDriver.Dispose();
            // ToArray copies the collection because closing a form removes it from OpenForms while
            // it is being enumerated.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                form.Close();
            }
            mForm.Dispose();
            // Recursive, so files a test wrote into the tree, such as the download script or the
            // route table, go with it.
            Directory.Delete(mDir, true);
        }

        /// <summary>
        /// Runs one of Form1's event handlers, then fails with whatever went wrong while driving.
        /// </summary>
        private void Click(string handler)
        {
            // The handler runs synchronously; a dialog it opens with ShowDialog blocks here until
            // a drive callback clicks a button or the watchdog closes it. Exceptions from the
            // handler come back wrapped in TargetInvocationException.
            typeof(Form1).GetMethod(handler, Private).Invoke(mForm, new object[] { mForm, EventArgs.Empty });
            // Runs after the handler returns, so a failed drive is reported even when the handler
            // itself finished normally.
            mDriver.Check();
        }

        private static T Control<T>(Form form, string name) where T : Control
        {
            // The true argument searches nested containers too; Single throws if the name is
            // missing or found twice, and inside a drive callback that becomes the recorded
            // failure.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static void Select(Form form, string list, string item)
        {
            Control<ListBox>(form, list).SelectedItem = item;
        }

        /// <summary>
        /// Adds a device line for the device in config and its application lines, as a device
        /// refresh does (the line's Tag pairs the DevicesSet with its DeviceRow).
        /// </summary>
        private ListViewItem AddDevice(string name, string applications)
        {
            // The applications fragment is spliced into the XML as given, so an empty string
            // yields a device with no Applications element.
            DevicesSet devices = new DevicesSet();
            devices.ReadXml(new StringReader("<DevicesSet><Device><Name>" + name + "</Name><Type>NIOS</Type><Address>127.0.3.1</Address>" +
                "<Hardware><Version>DS5703-R1</Version></Hardware>" + applications + "</Device></DevicesSet>"));
            DevicesSet.DeviceRow deviceRow = (DevicesSet.DeviceRow)devices.Device.Rows[0];

            // The line's text is the hardware version; AddColumns fills in its remaining
            // sub-items.
            ListViewItem item = ((ListView)typeof(Form1).GetField("deviceList", Private).GetValue(mForm)).Items.Add("DS5703-R1");
            typeof(Form1).GetMethod("AddColumns", Private).Invoke(mForm, new object[] { item });
            // CreateInstance picks the nested type's constructor from the types of the two
            // arguments.
            item.Tag = Activator.CreateInstance(typeof(Form1).GetNestedType("DevicesSetDeviceRowPair", Private), devices, deviceRow);
            // The application lines are added after the device line, which is why each test finds
            // a device's first application at the next index.
            typeof(Form1).GetMethod("RefreshApplications", Private).Invoke(mForm, new object[] { item, deviceRow });
            return item;
        }

        private ListViewItem[] DeviceLines()
        {
            return ((ListView)typeof(Form1).GetField("deviceList", Private).GetValue(mForm)).Items.Cast<ListViewItem>().ToArray();
        }

        [Fact]
        public void SelectMultipleGivesEveryMatchingDeviceTheVersion()
        {
            AddDevice("DSP Card", "<Applications><Application><Name>DspCore</Name><Version>1.2.0</Version></Application></Applications>");
            AddDevice("Spare DSP Card", "");
            mDriver.WhenOpen<ApplicationForm>(dialog =>
            {
                // Both hardware directories of the tree are listed, in this order.
                Assert.Equal(new[] { "DS5703-R1", "PN5711-R1" }, Control<ListBox>(dialog, "hardwareList").Items.Cast<string>());
                Select(dialog, "hardwareList", "DS5703-R1");
                Select(dialog, "deviceList", "NIOS");
                Select(dialog, "applicationList", "DspCore");
                Select(dialog, "versionList", "1.3.0");
                Control<Button>(dialog, "okButton").PerformClick();
            });

            Click("MultipleDevicesButtonClick");

            // The device that has DspCore gets it marked; the other gets a new DspCore line.
            ListViewItem[] lines = DeviceLines();
            // Four lines: DSP Card at 0, its DspCore at 1, Spare DSP Card at 2 and its new DspCore
            // at 3.
            Assert.Equal(4, lines.Length);
            Assert.Equal("1.3.0", ((DevicesSet.ApplicationRow)lines[1].Tag).NewVersion);
            // Sub-item 4 is the version column; the asterisk shows a new version set on the line,
            // here replacing the installed 1.2.0.
            Assert.Equal("*1.3.0", lines[1].SubItems[4].Text);
            Assert.Equal("DspCore", lines[3].SubItems[3].Text);
            Assert.Equal("*1.3.0", lines[3].SubItems[4].Text);
        }

        [Fact]
        public void AddApplicationAddsTheChosenApplicationLine()
        {
            ListViewItem device = AddDevice("DSP Card", "");
            // The add-application handler reads its device line from this field, so the field is
            // set before the click.
            typeof(Form1).GetField("mSelectedDeviceItem", Private).SetValue(mForm, device);
            mDriver.WhenOpen<ApplicationForm>(dialog =>
            {
                // Application mode starts below the device's hardware and type.
                Assert.False(Control<ListBox>(dialog, "hardwareList").Visible);
                Select(dialog, "applicationList", "DspCore");
                Select(dialog, "versionList", "1.3.0");
                Control<Button>(dialog, "okButton").PerformClick();
            });

            Click("AddApplicationToolStripMenuItemClick");

            // The new application line comes right after the device line at index 0.
            DevicesSet.ApplicationRow application = (DevicesSet.ApplicationRow)DeviceLines()[1].Tag;
            Assert.Equal("DspCore", application.Name);
            Assert.Equal("1.3.0", application.NewVersion);
            Assert.Equal("*1.3.0", DeviceLines()[1].SubItems[4].Text);
        }

        [Fact]
        public void EditDownloadScriptWritesTheEditedScript()
        {
            mDriver.WhenOpen<ApplicationForm>(dialog =>
            {
                Select(dialog, "hardwareList", "DS5703-R1");
                Select(dialog, "deviceList", "NIOS");
                Select(dialog, "applicationList", "DspCore");
                Select(dialog, "versionList", "1.3.0");
                Control<Button>(dialog, "okButton").PerformClick();
            });
            // Registered alongside the ApplicationForm driver; both timers poll, and each acts
            // only once its own form type is visible, so the editor callback runs after the
            // application choice is made.
            mDriver.WhenOpen<DownloadEditor>(editor =>
            {
                // The default script: send dspcore.bin, then reboot. Its destination is edited.
                DataGridView grid = Control<DataGridView>(editor, "instructionGrid");
                Assert.Contains("dspcore.bin", ((DataGridViewComboBoxColumn)grid.Columns["sourceColumn"]).Items.Cast<string>());
                // Making the cell current and calling BeginEdit(true) opens its editing control;
                // the text typed there is committed when OK is clicked, as the file read below
                // shows.
                grid.CurrentCell = grid.Rows[0].Cells["destinationColumn"];
                grid.BeginEdit(true);
                grid.EditingControl.Text = "bin/dspcore.bin";
                Control<Button>(editor, "okButton").PerformClick();
            });

            Click("EditDownloadScriptToolStripMenuItemClick");

            DownloadSet script = new DownloadSet();
            // The editor writes the script into the chosen version's directory, next to the image.
            script.ReadXml(Path.Combine(mVersionDir, "DownloadInstructions.xml"));
            DownloadSet.InstructionRow[] instructions = script.Instruction.Rows.Cast<DownloadSet.InstructionRow>().ToArray();
            // The default script has two instructions in this order, and only the destination of
            // the first was changed.
            Assert.Equal(new[] { "TRANSMIT", "REBOOT" }, instructions.Select(i => i.Type));
            Assert.Equal("dspcore.bin", instructions[0].Source);
            Assert.Equal("bin/dspcore.bin", instructions[0].Destination);
        }

        [Fact]
        public void EditDefaultGatewaySetsTheRouteThroughTheNewGateway()
        {
            string tables = Path.Combine(mDir, "tables.txt");
            // Saved so the finally block can restore it for other tests, including null when it
            // was unset.
            string previousTables = Environment.GetEnvironmentVariable("DRABERIA_IPHLPAPI_FILE");
            Environment.SetEnvironmentVariable("DRABERIA_IPHLPAPI_FILE", tables);
            // Selects the loopback adapter, whose gateway the dialog shows and replaces.
            FormReflection.Settings["Adapter"] = "lo";
            mDriver.WhenOpen<DefaultGateway>(dialog =>
            {
                // The dialog's current value must equal what IPHelper reports for the same
                // adapter.
                Assert.Equal(IPHelper.GetDefaultGateway("lo"), Control<TextBox>(dialog, "currentGatewayTextBox").Text);
                Control<TextBox>(dialog, "proposedGatewayTextBox").Text = "127.0.0.9";
                Control<Button>(dialog, "okButton").PerformClick();
            });

            try
            {
                Click("editDefaultGatewayToolStripMenuItem_Click");
            }
            finally
            {
                Environment.SetEnvironmentVariable("DRABERIA_IPHLPAPI_FILE", previousTables);
            }

            // The stand-in's route table: dest, mask, policy, next hop, ...
            Assert.Contains(File.ReadAllLines(tables), line => line.StartsWith("route 0.0.0.0 0.0.0.0 0 127.0.0.9 "));
        }

        [Fact]
        public void DebugOpensATelnetWindowOnTheEnteredAddressAndPort()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint for
            // the dialog.
            TcpListener device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            try
            {
                mDriver.WhenOpen<IpAndPortEntryForm>(dialog =>
                {
                    Control<TextBox>(dialog, "ipAddressTextBox").Text = "127.0.0.1";
                    Control<TextBox>(dialog, "portTextBox").Text = ((IPEndPoint)device.LocalEndpoint).Port.ToString();
                    Control<Button>(dialog, "okButton").PerformClick();
                });

                Click("debugToolStripMenuItem1_Click");

                // The window connects, says so in its title and sends its 21 telnet option bytes.
                TelnetDebugForm telnet = Application.OpenForms.OfType<TelnetDebugForm>().Single();
                // AcceptSocket blocks until the telnet window's connection, begun during the
                // handler, arrives.
                using (Socket session = device.AcceptSocket())
                {
                    DateTime end = DateTime.Now.AddSeconds(10);
                    // Pumps messages so the window can update its title after connecting; after 10
                    // seconds the loop gives up and the assertion reports the failure.
                    while (telnet.Text != "Connected to 127.0.0.1" && DateTime.Now < end)
                    {
                        Application.DoEvents();
                    }
                    Assert.Equal("Connected to 127.0.0.1", telnet.Text);
                    byte[] options = new byte[21];
                    session.ReceiveTimeout = 5000;
                    int count = 0;
                    // Receive may return fewer bytes than asked for, so it loops until all 21 have
                    // arrived; the 5-second ReceiveTimeout makes a stalled receive throw instead
                    // of hanging.
                    while (count < options.Length)
                    {
                        count += session.Receive(options, count, options.Length - count, SocketFlags.None);
                    }
                    // Telnet IAC WILL for option 31, the window-size option.
                    Assert.Equal(new byte[] { 255, 251, 31 }, options.Take(3));

                    // A reset ends the window's receive with an error, which it ignores, so the
                    // window can be closed without a receive still pending on it.
                    session.LingerState = new LingerOption(true, 0);
                }
                // A second of message pumping lets the window handle the reset before Dispose
                // closes it.
                DateTime settle = DateTime.Now.AddSeconds(1);
                while (DateTime.Now < settle)
                {
                    Application.DoEvents();
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the listening port is released.
                device.Stop();
            }
        }

        [Fact]
        public void DebugRefusesAnAddressThatDoesNotParse()
        {
            string message = null;
            mDriver.WhenOpen<IpAndPortEntryForm>(dialog =>
            {
                Control<TextBox>(dialog, "ipAddressTextBox").Text = "127.0.0.300";
                // Registered from inside the first callback, so this timer starts only once the
                // entry dialog is open. Only a form whose type is declared inside MessageBox
                // matches. The PerformClick below blocks in the message box's modal loop, where
                // this timer ticks and closes it.
                mDriver.WhenOpen<Form>(box => box.GetType().DeclaringType == typeof(MessageBox), box =>
                {
                    // A message box form's Text is its caption, which the test expects to be
                    // "Debug".
                    message = box.Text;
                    box.Close();
                });
                Control<Button>(dialog, "okButton").PerformClick();

                // The message was shown and the entry dialog stays open.
                Assert.True(dialog.Visible);
                Control<Button>(dialog, "cancelButton").PerformClick();
            });

            Click("debugToolStripMenuItem1_Click");

            Assert.Equal("Debug", message);
            // No telnet window was opened for the refused address.
            Assert.Empty(Application.OpenForms.OfType<TelnetDebugForm>());
        }

        [Fact]
        public void AboutShowsTheAssemblysProductAndVersion()
        {
            string product = null;
            string version = null;
            mDriver.WhenOpen<AboutBox>(dialog =>
            {
                product = Control<Label>(dialog, "productNameLabel").Text;
                version = Control<Label>(dialog, "versionLabel").Text;
                Control<Button>(dialog, "okButton").PerformClick();
            });

            Click("AboutToolStripMenuItemClick");

            Assert.Equal("ProgramUpdater", product);
            // Contains rather than Equal, so any text the label shows around the version number is
            // allowed.
            Assert.Contains(typeof(Form1).Assembly.GetName().Version.ToString(), version);
        }

        /// <summary>
        /// Drives forms from WinForms timers on the test thread. A failure while driving closes the
        /// form and is thrown by Check; a form still open after 30 seconds is closed as a failure.
        /// </summary>
        private sealed class Driver : IDisposable
        {
            /// <summary>
            /// Every timer made, the watchdog included, so Dispose can dispose them all.
            /// </summary>
            private readonly List<Timer> mTimers = new List<Timer>();
            /// <summary>
            /// Only the first failure is kept; the ?? assignments leave an earlier one in place.
            /// </summary>
            private Exception mFailure;

            public Driver()
            {
                // One watchdog per Driver, so its 30 seconds count from construction and cover all
                // dialogs of a test together.
                Timer watchdog = new Timer();
                watchdog.Interval = 30000;
                watchdog.Tick += delegate
                {
                    watchdog.Stop();
                    mFailure = mFailure ?? new TimeoutException("A dialog was still open after 30 seconds.");
                    // Closing the modal forms ends each ShowDialog, so the blocked handler returns
                    // and Check reports the timeout.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                    {
                        form.Close();
                    }
                };
                mTimers.Add(watchdog);
                watchdog.Start();
            }

            public void WhenOpen<T>(Action<T> drive) where T : Form
            {
                // Matches any form of type T.
                WhenOpen<T>(form => true, drive);
            }

            /// <summary>
            /// Calls drive once, on the first visible open form of type T that matches.
            /// </summary>
            public void WhenOpen<T>(Func<T, bool> match, Action<T> drive) where T : Form
            {
                Timer timer = new Timer();
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    // Forms not yet visible are skipped and found on a later tick, every 100 ms.
                    T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && match(f));
                    if (form != null)
                    {
                        // Stopped before drive runs, since the callback may itself block in a
                        // nested modal loop where this timer would otherwise tick again.
                        timer.Stop();
                        try
                        {
                            drive(form);
                        }
                        catch (Exception e)
                        {
                            mFailure = mFailure ?? e;
                            // Closing the failed form ends its modal loop so control returns to
                            // Click, whose Check then throws.
                            form.Close();
                        }
                    }
                };
                mTimers.Add(timer);
                timer.Start();
            }

            public void Check()
            {
                if (mFailure != null)
                {
                    // The first failure is kept as the inner exception, so its stack trace stays
                    // with the report.
                    throw new Exception("Driving a dialog failed: " + mFailure.Message, mFailure);
                }
            }

            public void Dispose()
            {
                // Disposing a timer also stops it, so a callback that never found its form stops
                // polling here.
                foreach (Timer timer in mTimers)
                {
                    timer.Dispose();
                }
            }
        }
    }
}
