/*
 * Drives Form1 through private members reached by reflection: each test sets the adapter setting
 * and working folder in NewForm, builds the form, pumps the Windows Forms message loop while
 * discovery runs, then reads fields such as the device list and status label. The first test
 * copies sample device folders to a temporary root, adds one unanswering router to the secondary
 * SBC's list, and checks each listed device line and the application lines below it against that
 * device's config.xml. The other two check the display when the adapter is missing, and that
 * UpdateDevices queues nothing when no application has a changed version.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Draberia.ProgramUpdater;
using Xunit;

using static Draberia.Tests.FormReflection;

namespace Draberia.Tests
{
    /// <summary>
    /// Start and device discovery: Form1 shown as Program.Main shows it, on adapter "lo", against
    /// the device stand-in serving the sample SBCs and devices. Needs a display (Xvfb),
    /// MONO_IOMAP=all and the native stand-ins on LD_LIBRARY_PATH.
    /// </summary>
    public class DiscoveryTests
    {
        /// <summary>
        /// Every test builds its form here, so each one picks its adapter before Form1 reads its
        /// settings.
        /// </summary>
        private static Form1 NewForm(string adapter = "lo")
        {
            // Settings comes from FormReflection; the adapter must be set before the constructor
            // runs.
            Settings["Adapter"] = adapter;
            // base.xml is read from the working folder, which is the exe's folder on a normal start.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // The constructor reads base.xml, so the working folder has to be set first.
            return new Form1();
        }

        [Fact]
        public void ShowingTheWindowListsEveryDeviceTheSBCsList()
        {
            // The sample devices, with one more router listed by the secondary SBC that never answers.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Each address has its own folder under root, filled from the matching sample folder
            // in the repository.
            string[] served = { "127.0.1.0", "127.0.2.0", "127.0.3.1", "127.0.5.0" };
            foreach (string address in served)
            {
                Directory.CreateDirectory(Path.Combine(root, address));
                foreach (string file in Directory.GetFiles(DeviceStandIn.RepoFile("stubs/device/devices/" + address)))
                {
                    File.Copy(file, Path.Combine(root, address, Path.GetFileName(file)));
                }
            }
            string sbc2List = Path.Combine(root, "127.0.2.0", "SBCDevices.xml");
            File.WriteAllText(sbc2List, File.ReadAllText(sbc2List).Replace("</Devices>",
                "<Device><IpAddress>127.0.6.0</IpAddress><MacAddress>00-0D-07-00-06-00</MacAddress></Device></Devices>"));

            // The device server and the form are both disposed when the block ends, before root is
            // deleted.
            using (new DeviceStandIn(root, served))
            using (Form1 form = NewForm())
            {
                form.Show();
                ToolStripStatusLabel status = (ToolStripStatusLabel)Get(form, "statusLabel");
                // Discovery is asynchronous, so the loop polls for up to 60 seconds until the
                // status reads Ready and the form expects at least one device.
                DateTime end = DateTime.Now.AddSeconds(60);
                while (!(status.Text == "Ready" && (int)Get(form, "mTotalExpectedDevices") > 0) && DateTime.Now < end)
                {
                    // DoEvents lets the form's handlers and timers run on this thread between
                    // checks.
                    Application.DoEvents();
                    Thread.Sleep(20);
                }

                ListView list = (ListView)Get(form, "deviceList");
                foreach (string address in served)
                {
                    DevicesSet config = new DevicesSet();
                    config.ReadXml(Path.Combine(root, address, "config.xml"));
                    DevicesSet.DeviceRow device = (DevicesSet.DeviceRow)config.Device.Rows[0];
                    // Passing true searches subitems as well, and passing false asks for an exact
                    // match, so the address column finds the device's line.
                    ListViewItem item = list.FindItemWithText(address, true, 0, false);
                    Assert.True(item != null, address + " is listed");
                    // A device line's first column holds its hardware version, so it is never
                    // empty; application lines have an empty first column.
                    Assert.Equal(device.GetHardwareRows()[0].Version, item.Text);
                    Assert.Equal(device.Type, item.SubItems[1].Text);
                    Assert.Equal(device.Name, item.SubItems[3].Text);
                    // Its applications follow it, one line each with name and version.
                    int index = item.Index;
                    // The application lines follow the device line directly, in the order
                    // config.xml gives them, so ++index walks down one line per application.
                    foreach (DevicesSet.ApplicationRow application in device.GetApplicationsRows()[0].GetApplicationRows())
                    {
                        ListViewItem line = list.Items[++index];
                        Assert.Equal("", line.Text);
                        Assert.Equal(application.Name, line.SubItems[3].Text);
                        Assert.Equal(application.Version, line.SubItems[4].Text);
                    }
                }
                // The router that never answers is still listed, because the SBC names it, but in
                // LightSalmon.
                Assert.Equal(Color.LightSalmon, list.FindItemWithText("127.0.6.0", true, 0, false).ForeColor);
                Assert.Equal(served.Length, (int)Get(form, "mTotalDevicesFound"));
            }
            Directory.Delete(root, true);
        }

        [Fact]
        public void AnAdapterThatIsMissingShowsNoDevices()
        {
            // With an adapter name that doesn't exist, discovery has nothing to send on, so one
            // DoEvents is enough to see the result.
            using (Form1 form = NewForm("no-such-adapter"))
            {
                form.Show();
                Application.DoEvents();

                ListView list = (ListView)Get(form, "deviceList");
                // The list holds a single placeholder line with a red background in place of any
                // devices.
                Assert.Equal(1, list.Items.Count);
                Assert.Equal("No devices", list.Items[0].Text);
                Assert.Equal(Color.Red, list.Items[0].BackColor);
            }
        }

        [Fact]
        public void DownloadQueuesNothingWithoutAChangedVersion()
        {
            using (Form1 form = NewForm())
            {
                DevicesSet config = new DevicesSet();
                // The sample SBC's config.xml from the repository gives a real device and its
                // applications, with no device server running.
                config.ReadXml(DeviceStandIn.RepoFile("stubs/device/devices/127.0.1.0/config.xml"));
                ListView list = (ListView)Get(form, "deviceList");
                list.Items.Clear();
                // The list is rebuilt by hand in the layout UpdateDevices reads: a device line,
                // then one empty-text line for each application, tagged with its row.
                list.Items.Add(((DevicesSet.DeviceRow)config.Device.Rows[0]).Name);
                foreach (DevicesSet.ApplicationRow application in config.Application)
                {
                    // One application keeps its version, the other has none chosen ("Skip").
                    application.NewVersion = application.ReadOnly ? "" : application.Version;
                    list.Items.Add("").Tag = application;
                }

                // UpdateDevices is private and is called directly here, in place of the Apply
                // button.
                typeof(Form1).GetMethod("UpdateDevices", Private).Invoke(form, null);

                // No NewVersion differs from the current version, so the download queue stays
                // empty and the status says so.
                Assert.Equal(0, ((System.Collections.ICollection)Get(form, "mDownloadDeviceList")).Count);
                Assert.Equal("No applications selected for download", ((ToolStripStatusLabel)Get(form, "statusLabel")).Text);
            }
        }
    }
}
