using System;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Win32
{
    /// <summary>
    /// Type of an ARP table entry (the MIB_IPNET_TYPE values).
    /// </summary>
    public enum IPNetRowType
    {
        Other = 1,
        Invalid = 2,
        Dynamic = 3,
        Static = 4
    }

    /// <summary>
    /// One row of the ARP table, laid out as MIB_IPNETROW.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NetRow
    {
        /// <summary>Index of the interface the entry belongs to.</summary>
        public int Index;
        /// <summary>Number of bytes of PhysAddr in use.</summary>
        public int PhysAddrLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] PhysAddr;
        /// <summary>IPv4 address, bytes in network order.</summary>
        public uint Addr;
        public IPNetRowType Type;
    }

    /// <summary>
    /// The ARP and route tables through the IP Helper API, and an adapter's hardware address and
    /// index through System.Net.NetworkInformation. A failing call throws Win32Exception with
    /// its error code.
    /// </summary>
    public static class IPHelper
    {
        private const int NO_ERROR = 0;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private const int ERROR_NO_DATA = 232;
        private const int ERROR_NOT_FOUND = 1168;
        private const int MIB_IPROUTE_TYPE_INDIRECT = 4;
        private const int MIB_IPPROTO_NETMGMT = 3;

        /// <summary>
        /// One row of the route table, laid out as MIB_IPFORWARDROW.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ForwardRow
        {
            public uint Dest;
            public uint Mask;
            public int Policy;
            public uint NextHop;
            public int IfIndex;
            public int Type;
            public int Proto;
            public int Age;
            public int NextHopAS;
            public int Metric1;
            public int Metric2;
            public int Metric3;
            public int Metric4;
            public int Metric5;
        }

        [DllImport("iphlpapi.dll")]
        private static extern int GetIpNetTable(IntPtr pIpNetTable, ref int pdwSize, bool bOrder);

        [DllImport("iphlpapi.dll")]
        private static extern int CreateIpNetEntry(ref NetRow pArpEntry);

        [DllImport("iphlpapi.dll")]
        private static extern int GetBestInterface(uint dwDestAddr, out int pdwBestIfIndex);

        [DllImport("iphlpapi.dll")]
        private static extern int GetIpForwardTable(IntPtr pIpForwardTable, ref int pdwSize, bool bOrder);

        [DllImport("iphlpapi.dll")]
        private static extern int CreateIpForwardEntry(ref ForwardRow pRoute);

        [DllImport("iphlpapi.dll")]
        private static extern int DeleteIpForwardEntry(ref ForwardRow pRoute);

        /// <summary>
        /// Adds an ARP entry for the address on the interface that reaches it.
        /// </summary>
        public static void CreateIPNetEntry(IPAddress address, PhysicalAddress physicalAddress, IPNetRowType type)
        {
            uint addr = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
            int index;
            Check(GetBestInterface(addr, out index));

            byte[] mac = physicalAddress.GetAddressBytes();
            NetRow row = new NetRow();
            row.Index = index;
            row.PhysAddrLen = mac.Length;
            row.PhysAddr = new byte[8];
            Array.Copy(mac, row.PhysAddr, mac.Length);
            row.Addr = addr;
            row.Type = type;
            Check(CreateIpNetEntry(ref row));
        }

        /// <summary>
        /// The ARP table; sorted by IP address when sorted is true.
        /// </summary>
        public static NetRow[] GetIPNetTable(bool sorted)
        {
            return ReadTable<NetRow>(delegate(IntPtr buffer, ref int size) { return GetIpNetTable(buffer, ref size, sorted); });
        }

        /// <summary>
        /// True when one of the rows is for the address.
        /// </summary>
        public static bool ArpEntryExists(NetRow[] rows, IPAddress address)
        {
            uint addr = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
            foreach (NetRow row in rows)
            {
                if (row.Addr == addr)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hardware address of the named adapter.
        /// </summary>
        public static PhysicalAddress GetPhysicalAddress(string adapterName)
        {
            return FindAdapter(adapterName).GetPhysicalAddress();
        }

        /// <summary>
        /// The next hop of the named adapter's first default route in the route table, or an empty
        /// string when it has none.
        /// </summary>
        public static string GetDefaultGateway(string adapterName)
        {
            int index = FindAdapter(adapterName).GetIPProperties().GetIPv4Properties().Index;
            foreach (ForwardRow route in GetRoutes())
            {
                if (route.Dest == 0 && route.Mask == 0 && route.IfIndex == index)
                {
                    return new IPAddress(route.NextHop).ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Replaces the default routes of the named adapter by one through the gateway.
        /// </summary>
        public static void SetDefaultGateway(IPAddress gateway, string adapterName)
        {
            int index = FindAdapter(adapterName).GetIPProperties().GetIPv4Properties().Index;
            ForwardRow[] routes = GetRoutes();
            for (int i = 0; i < routes.Length; i++)
            {
                if (routes[i].Dest == 0 && routes[i].Mask == 0 && routes[i].IfIndex == index)
                {
                    Check(DeleteIpForwardEntry(ref routes[i]));
                }
            }

            ForwardRow route = new ForwardRow();
            route.NextHop = BitConverter.ToUInt32(gateway.GetAddressBytes(), 0);
            route.IfIndex = index;
            route.Type = MIB_IPROUTE_TYPE_INDIRECT;
            route.Proto = MIB_IPPROTO_NETMGMT;
            route.Metric1 = 1;
            route.Metric2 = -1;
            route.Metric3 = -1;
            route.Metric4 = -1;
            route.Metric5 = -1;
            Check(CreateIpForwardEntry(ref route));
        }

        /// <summary>
        /// Reads a hardware address written as six hex pairs, with '-' or ':' between them or
        /// none (e.g. "00-0D-07-00-01-00" or "000D07000100"). Throws FormatException otherwise.
        /// </summary>
        public static PhysicalAddress ParsePhysicalAddress(string text)
        {
            string hex = text.Trim().Replace("-", string.Empty).Replace(":", string.Empty);
            if (hex.Length != 12)
            {
                throw new FormatException(string.Format("'{0}' is not a hardware address.", text));
            }
            byte[] bytes = new byte[6];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!Uri.IsHexDigit(hex[2 * i]) || !Uri.IsHexDigit(hex[2 * i + 1]))
                {
                    throw new FormatException(string.Format("'{0}' is not a hardware address.", text));
                }
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return new PhysicalAddress(bytes);
        }

        /// <summary>
        /// The route table, unsorted.
        /// </summary>
        private static ForwardRow[] GetRoutes()
        {
            return ReadTable<ForwardRow>(delegate(IntPtr buffer, ref int size) { return GetIpForwardTable(buffer, ref size, false); });
        }

        private delegate int TableReader(IntPtr buffer, ref int size);

        /// <summary>
        /// Calls a Get...Table function twice, first for the size, and returns its rows; an empty
        /// table gives no rows.
        /// </summary>
        private static T[] ReadTable<T>(TableReader reader)
        {
            int size = 0;
            int result = reader(IntPtr.Zero, ref size);
            if (result == ERROR_NO_DATA)
            {
                return new T[0];
            }
            if (result != ERROR_INSUFFICIENT_BUFFER)
            {
                Check(result);
            }
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Check(reader(buffer, ref size));
                int count = Marshal.ReadInt32(buffer);
                int rowSize = Marshal.SizeOf(typeof(T));
                T[] rows = new T[count];
                for (int i = 0; i < count; i++)
                {
                    rows[i] = (T)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + 4 + i * rowSize), typeof(T));
                }
                return rows;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private static NetworkInterface FindAdapter(string adapterName)
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.Name == adapterName)
                {
                    return adapter;
                }
            }
            throw new Win32Exception(ERROR_NOT_FOUND, string.Format("No network adapter named '{0}'.", adapterName));
        }

        private static void Check(int result)
        {
            if (result != NO_ERROR)
            {
                throw new Win32Exception(result);
            }
        }
    }
}
