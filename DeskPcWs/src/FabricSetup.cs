using Draberia;
using Draberia.Diagnostics;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Win32;

namespace DeskPcWs
{
    /// <summary>
    /// Which SBC serves the MCS and over which link, as the switch reports it in a PanelGo message.
    /// </summary>
    internal enum RouteMode : byte
    {
        NoLink,
        PriSBCPriLink,
        PriSBCSecLink,
        SecSBCSecLink,
    }

    /// <summary>
    /// The desk PC's place on the switch fabric: its adapter, its own and the switch's and SBCs' addresses,
    /// and the fabric's ports.
    /// </summary>
    internal sealed class FabricSetup
    {
        private static readonly FabricSetup mInstance = new FabricSetup();

        private readonly string mAdapterName = ConfigurationManager.AppSettings["Adapter"] ?? "DraberiaDeskConnection";

        public static FabricSetup Instance
        {
            get { return mInstance; }
        }

        /// <summary>
        /// Gets the name of the desk's adapter: the appSetting Adapter.
        /// </summary>
        public string AdapterName
        {
            get { return mAdapterName; }
        }

        public IPAddress IpAddress { get; set; }

        public byte[] MacAddress { get; set; }

        public IPAddress SwitchAddress { get; set; }

        public IPAddress PriSBCAddress { get; set; }

        public IPAddress SecSBCAddress { get; set; }

        public RouteMode Route { get; set; }

        public int SwitchPort
        {
            get { return (int)SwitchFabricPorts.Switch; }
        }

        public int MCSApplicationPort
        {
            get { return (int)SwitchFabricPorts.MCSApplication; }
        }

        public int JavaPort
        {
            get { return (int)SwitchFabricPorts.Java; }
        }

        /// <summary>
        /// Gets the size of the network time message: the opcode and four bytes of seconds since 1970.
        /// </summary>
        public int SizeOfNetworkTimeMsg
        {
            get { return 5; }
        }

        /// <summary>
        /// Reads the desk adapter's address and MAC once it is up with an IPv4 address, and derives the console
        /// number and the switch's and SBCs' addresses from it.
        /// </summary>
        /// <returns>true when the adapter is up with an IPv4 address</returns>
        public bool InitialisePC()
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.Name != mAdapterName || adapter.OperationalStatus == OperationalStatus.Down)
                {
                    continue;
                }

                foreach (UnicastIPAddressInformation info in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (info.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        IpAddress = info.Address;
                        MacAddress = adapter.GetPhysicalAddress().GetAddressBytes();
                        UpdateMACs(IpAddress.GetAddressBytes());
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the switch's (x.y.0.1) and the SBCs' (x.y.1.0, x.y.2.0) addresses for console number x.y.
        /// </summary>
        public void UpdateMACs(byte[] consoleNumber)
        {
            SwitchAddress = IPAddress.Parse(String.Format("{0}.{1}.0.1", consoleNumber[0], consoleNumber[1]));
            PriSBCAddress = IPAddress.Parse(String.Format("{0}.{1}.1.0", consoleNumber[0], consoleNumber[1]));
            SecSBCAddress = IPAddress.Parse(String.Format("{0}.{1}.2.0", consoleNumber[0], consoleNumber[1]));
        }

        /// <summary>
        /// Creates static ARP entries for the switch and both SBCs, with the MACs their addresses give.
        /// </summary>
        public void SetArps()
        {
            foreach (IPAddress address in new IPAddress[] { SwitchAddress, PriSBCAddress, SecSBCAddress })
            {
                IPHelper.CreateIPNetEntry(address, ConsoleInformation.ConvertIPToPhysical(address, 0), IPNetRowType.Static);
            }
        }

        /// <summary>
        /// Tells whether the last two bytes of the adapter's address equal the last two of its MAC.
        /// </summary>
        public bool IsIpToMacValid()
        {
            byte[] ip = IpAddress.GetAddressBytes();
            return ip[2] == MacAddress[4] && ip[3] == MacAddress[5];
        }

        /// <summary>
        /// Gives the adapter the console's address whose last two bytes are those of the MAC.
        /// </summary>
        public void ReconfigurePc()
        {
            byte[] ip = IpAddress.GetAddressBytes();
            IpAddress = new IPAddress(new byte[] { ip[0], ip[1], MacAddress[4], MacAddress[5] });

            using (Process netsh = new Process())
            {
                netsh.StartInfo.FileName = "netsh";
                netsh.StartInfo.Arguments = String.Format("interface ip set address name=\"{0}\" static {1} 255.255.0.0", mAdapterName, IpAddress);
                netsh.StartInfo.UseShellExecute = false;
                netsh.Start();
                netsh.WaitForExit();
            }
        }
    }
}
