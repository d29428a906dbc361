using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using Win32;

namespace Draberia.ProgramUpdater
{
    /// <summary>
    /// The IP and MAC addresses of the devices the SBCs listed, as merged by ReadNextSBCDevice into
    /// one SBCDevices file. RefreshDevice takes out the console's own addresses, then turns the
    /// rest into Child rows of the local device, an arp batch file and static ARP entries.
    /// </summary>
    public class ArpTable : IDisposable
    {
        private SBCDevicesSet mDevices = new SBCDevicesSet();

        /// <summary>
        /// Reads the merged SBCDevices file; a missing file (no SBC answered) gives an empty table.
        /// </summary>
        public ArpTable(string sbcDevicesFile)
        {
            if (File.Exists(sbcDevicesFile))
            {
                mDevices.ReadXml(sbcDevicesFile);
            }
        }

        /// <summary>
        /// Takes the device with this IP address out of the table, so it gets no Child row and no
        /// ARP entry. An address that is not listed is ignored.
        /// </summary>
        public void DeleteAddress(string ipAddress)
        {
            SBCDevicesSet.DeviceRow row = (SBCDevicesSet.DeviceRow)mDevices.Device.Rows.Find(ipAddress);
            if (row != null)
            {
                mDevices.Device.Rows.Remove(row);
            }
        }

        /// <summary>
        /// For each listed device: adds a Child row with its address under childrenRow unless one
        /// with that address is there already, writes "arp -s &lt;ip&gt; &lt;mac&gt;" into the
        /// batch file (which is created anew), and creates the static ARP entry.
        /// </summary>
        public void WriteArpFile(string batchPath, DevicesSet.ChildDataTable childTable, DevicesSet.ChildrenRow childrenRow)
        {
            using (StreamWriter batch = File.CreateText(batchPath))
            {
                foreach (SBCDevicesSet.DeviceRow device in mDevices.Device)
                {
                    bool listed = false;
                    foreach (DevicesSet.ChildRow child in childrenRow.GetChildRows())
                    {
                        if (child.Address == device.IpAddress)
                        {
                            listed = true;
                            break;
                        }
                    }

                    if (listed == false)
                    {
                        DevicesSet.ChildRow child = childTable.NewChildRow();
                        child.Children_Id = childrenRow.Children_Id;
                        child.Address = device.IpAddress;
                        childTable.AddChildRow(child);
                    }

                    batch.WriteLine(string.Format("arp -s {0} {1}", device.IpAddress, device.MacAddress));

                    IPHelper.CreateIPNetEntry(IPAddress.Parse(device.IpAddress), PhysicalAddress.Parse(device.MacAddress), IPNetRowType.Static);
                }
            }
        }

        public void Dispose()
        {
            mDevices.Dispose();
        }
    }
}
