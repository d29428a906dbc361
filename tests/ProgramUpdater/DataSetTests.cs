/*
 * Reads and writes the typed DevicesSet the way Form1 uses it, builds ARP lines with ArpTable, and
 * picks the newest version per application with DiscoverApplicationVersions. The constructor makes
 * a fresh temp folder and Dispose deletes it with everything in it, so files never carry over
 * between tests. Write creates a file under that folder, making any parent folders first. Discover
 * turns a list of relative paths into empty folders under "release" and scans that folder, so only
 * folder names decide the versions found. ComparableVersion is reached only by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Draberia.ProgramUpdater;
using Win32;
using Xunit;

namespace Draberia.Tests
{
    /// <summary>
    /// The typed data sets as Form1 reads them, ArpTable, and DiscoverApplicationVersions with the
    /// version order of ComparableVersion. Each test makes its files in its own temp folder.
    /// </summary>
    public class DataSetTests : IDisposable
    {
        /// <summary>
        /// A random name per test-class instance; xUnit makes a new instance for each test, so
        /// every test gets its own folder.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public DataSetTests()
        {
            Directory.CreateDirectory(mDir);
        }

        public void Dispose()
        {
            Directory.Delete(mDir, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(mDir, name);
            // Parent folders are made first, so a name with slashes such as
            // "release/DS5703-R1/NIOS/Boot/Redirect.txt" works in one call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private DiscoverApplicationVersions Discover(params string[] versionFolders)
        {
            foreach (string folder in versionFolders)
            {
                // Each path reads hardware/type/application/version, for example
                // "DS5703-R1/NIOS/DspCore/1.10.0"; the folders stay empty.
                Directory.CreateDirectory(Path.Combine(mDir, "release", folder));
            }
            DiscoverApplicationVersions discover = new DiscoverApplicationVersions();
            discover.Discover(Path.Combine(mDir, "release"));
            return discover;
        }

        [Fact]
        public void DeviceConfigReadsIntoNestedRowsAndWritesBack()
        {
            // The file is named after the device's address, and the returned full path is what
            // ReadXml and WriteXml use.
            string file = Write("127.0.5.0.xml",
                "<DevicesSet><Device><Name>Router 1</Name><Type>Geode</Type><Address>127.0.5.0</Address>" +
                "<Description>First router</Description><Hardware><Version>RT5707-R2</Version></Hardware>" +
                "<Applications><Application><Name>RouterCore</Name><Version>3.4.1</Version></Application>" +
                "<Application><Name>Boot</Name><Version>1.0</Version><ReadOnly>true</ReadOnly></Application></Applications>" +
                "<Children><Child><Address>127.1.3.1</Address><Distance>2</Distance></Child>" +
                "<Child><Name>Router 1</Name><Address>127.1.5.0</Address><Gateway>127.0.5.0</Gateway><Distance>1</Distance></Child></Children>" +
                "</Device><AllowParallelUpdates><Name>Router 1</Name><Count>4</Count></AllowParallelUpdates></DevicesSet>");
            DevicesSet devices = new DevicesSet();
            devices.ReadXml(file);

            DevicesSet.DeviceRow device = (DevicesSet.DeviceRow)devices.Device.Rows[0];
            Assert.Equal(new[] { "Router 1", "Geode", "127.0.5.0", "First router", "RT5707-R2" },
                new[] { device.Name, device.Type, device.Address, device.Description, device.GetHardwareRows()[0].Version });
            // Neither value is in the XML, so the row gives its defaults: zero downloads and no
            // reboot.
            Assert.Equal(0, device.DownloadsInProgress);
            Assert.False(device.NeedsRebooting);
            DevicesSet.ApplicationRow[] applications = device.GetApplicationsRows()[0].GetApplicationRows();
            // Version and NewVersion are joined with no space: "RouterCore " + "3.4.1" + "" + " "
            // + "False" gives "RouterCore 3.4.1 False", which shows that a missing NewVersion
            // reads as empty and a missing ReadOnly reads as false.
            Assert.Equal(new[] { "RouterCore 3.4.1 False", "Boot 1.0 True" },
                Array.ConvertAll(applications, a => a.Name + " " + a.Version + a.NewVersion + " " + a.ReadOnly));
            // Going from an application row up through its Applications row gives back the very
            // same DeviceRow object.
            Assert.Same(device, applications[1].ApplicationsRow.DeviceRow);
            // Column 1 of AllowParallelUpdates holds Count, read back as "4".
            Assert.Equal("4", devices.AllowParallelUpdates.Rows[0][1].ToString());

            // The Hydra refresh lists children by distance; an unnamed child reads as empty.
            devices.Child.DefaultView.Sort = "Distance ASC";
            // After sorting, the child with Distance 1 (the second in the XML) comes before the
            // one with Distance 2.
            DevicesSet.ChildRow nearest = (DevicesSet.ChildRow)devices.Child.DefaultView[0].Row;
            Assert.Equal("127.1.5.0 127.0.5.0", nearest.Address + " " + nearest.Gateway);
            // The first child in XML order has no Name element.
            Assert.Equal(string.Empty, device.GetChildrenRows()[0].GetChildRows()[0].Name);

            // An application added as AutoSelect adds it is written nested under its device.
            DevicesSet.ApplicationRow added = devices.Application.NewApplicationRow();
            // Applications_Id ties the new row to the device's Applications row; this link is what
            // nests it under the device when written.
            added.Applications_Id = device.GetApplicationsRows()[0].Applications_Id;
            added.Name = "Extra";
            added.Version = "";
            added.NewVersion = "2.0.0";
            devices.Application.AddApplicationRow(added);
            devices.WriteXml(file);
            DevicesSet reread = new DevicesSet();
            reread.ReadXml(file);
            DevicesSet.DeviceRow rereadDevice = (DevicesSet.DeviceRow)reread.Device.Rows[0];
            // Three: the two read from the file plus "Extra".
            Assert.Equal(3, rereadDevice.GetApplicationsRows()[0].GetApplicationRows().Length);
            // The children written back are the same two that were read.
            Assert.Equal(2, rereadDevice.GetChildrenRows()[0].GetChildRows().Length);
        }

        [Fact]
        public void ArpTableAddsMissingChildrenAndWritesArpLines()
        {
            // Three IP and hardware address pairs; the Config PC's own address is among them.
            string sbcDevices = Write("SBCDevices.xml",
                "<SBCDevicesSet><Devices>" +
                "<Device><IpAddress>127.0.0.1</IpAddress><MacAddress>00-0D-07-00-00-01</MacAddress></Device>" +
                "<Device><IpAddress>127.0.3.1</IpAddress><MacAddress>00-0D-07-00-03-01</MacAddress></Device>" +
                "<Device><IpAddress>127.0.5.0</IpAddress><MacAddress>00-0D-07-00-05-00</MacAddress></Device>" +
                "</Devices></SBCDevicesSet>");
            DevicesSet devices = new DevicesSet();
            devices.ReadXml(Write("base.xml",
                "<DevicesSet><Device><Name>Config PC</Name><Address>127.0.0.1</Address><Hardware><Version>PC</Version></Hardware>" +
                "<Children><Child><Name>Router 1</Name><Address>127.0.5.0</Address></Child></Children></Device></DevicesSet>"));
            DevicesSet.ChildrenRow children = ((DevicesSet.DeviceRow)devices.Device.Rows[0]).GetChildrenRows()[0];
            string batch = Path.Combine(mDir, "arps.bat");

            // The using block disposes the ArpTable once the batch file is written.
            using (ArpTable arpTable = new ArpTable(sbcDevices))
            {
                arpTable.DeleteAddress("127.0.0.1");
                arpTable.WriteArpFile(batch, devices.Child, children);
            }

            // The deleted address is left out and a listed child is not added twice.
            Assert.Equal(new[] { "Router 1 127.0.5.0", " 127.0.3.1" },
                Array.ConvertAll(children.GetChildRows(), c => c.Name + " " + c.Address));
            // A line for each address left after the delete, including Router 1, which was already
            // a child.
            Assert.Equal(new[] { "arp -s 127.0.3.1 00-0D-07-00-03-01", "arp -s 127.0.5.0 00-0D-07-00-05-00" },
                File.ReadAllLines(batch));
            // The entry also appears in the table IPHelper reads back.
            Assert.True(IPHelper.ArpEntryExists(IPHelper.GetIPNetTable(true), IPAddress.Parse("127.0.3.1")));
        }

        [Fact]
        public void DiscoverFindsNewestVersionThroughRedirect()
        {
            // The redirect is resolved from the Boot folder: four steps up lead to mDir, so it
            // points at mDir/shared/Boot, outside the scanned release folder.
            Write("release/DS5703-R1/NIOS/Boot/Redirect.txt", "../../../../shared/Boot\n");
            Directory.CreateDirectory(Path.Combine(mDir, "shared", "Boot", "2.0.1"));
            DiscoverApplicationVersions discover = Discover(
                "DS5703-R1/NIOS/DspCore/1.2.0", "DS5703-R1/NIOS/DspCore/1.10.0", "DS5703-R1/NIOS/DspCore/1.9.3");

            // Compared as numbers, 10 beats 9 and 2, so "1.10.0" wins over "1.9.3" and "1.2.0".
            Assert.Equal("1.10.0", discover.FindApplicationVersion("DS5703-R1", "NIOS", "DspCore"));
            Assert.Equal("2.0.1", discover.FindApplicationVersion("DS5703-R1", "NIOS", "Boot"));
            List<string> applications = discover.GetApplications("DS5703-R1", "NIOS");
            applications.Sort();
            Assert.Equal(new[] { "Boot", "DspCore" }, applications);
            // Unknown hardware gives null rather than an empty list.
            Assert.Null(discover.GetApplications("XX0000-R1", "NIOS"));
            Assert.Null(discover.FindApplicationVersion("XX0000-R1", "NIOS", "DspCore"));
        }

        [Fact]
        public void VersionComparedWithNullByOperatorIsNotEqual()
        {
            // The type is looked up by its full name in the ProgramUpdater assembly, and its
            // operators are then called by reflection.
            Type type = typeof(DiscoverApplicationVersions).Assembly.GetType("Draberia.ProgramUpdater.ComparableVersion");
            object version = Activator.CreateInstance(type);
            type.GetProperty("Value").SetValue(version, "1.2.3");
            // op_Equality and op_Inequality are the names C# gives the == and != operators;
            // passing null as either side checks that the operators handle it.
            Func<string, object, object, bool> op = (name, left, right) => (bool)type.GetMethod(name).Invoke(null, new[] { left, right });

            Assert.False(op("op_Equality", version, null));
            Assert.False(op("op_Equality", null, version));
            Assert.True(op("op_Inequality", version, null));
            // Two nulls are equal.
            Assert.True(op("op_Equality", null, null));
        }

        [Fact]
        public void VersionsCompareByNumberOnlyWhenBothAreNumbers()
        {
            DiscoverApplicationVersions discover = Discover(
                "HW/T/Short/1.9", "HW/T/Short/1.10",
                "HW/T/Text/1.9.0b", "HW/T/Text/1.10.0b",
                "HW/T/Mixed/1.9.x", "HW/T/Mixed/1.10.0");

            // Two-part numbers compare as numbers; any text makes the pair compare by characters.
            Assert.Equal("1.10", discover.FindApplicationVersion("HW", "T", "Short"));
            // Each of these has text, so they compare by characters: at the third character '9'
            // beats '1', so "1.9.0b" is the newest.
            Assert.Equal("1.9.0b", discover.FindApplicationVersion("HW", "T", "Text"));
            // Only "1.10.0" is all numbers, so this pair compares by characters as well, and
            // "1.9.x" wins.
            Assert.Equal("1.9.x", discover.FindApplicationVersion("HW", "T", "Mixed"));
        }
    }
}
