using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Draberia
{
    /// <summary>
    /// The console address of this machine: the IPv4 address of the adapter the console is on.
    /// </summary>
    public class ConsoleInformation
    {
        private IPAddress mIPAddress;

        private ConsoleInformation(IPAddress address)
        {
            mIPAddress = address;
        }

        /// <summary>
        /// Information for the named adapter's first IPv4 address; null when there is no such
        /// adapter or it has no IPv4 address.
        /// </summary>
        public static ConsoleInformation GetConsoleInformation(string adapterName)
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.Name == adapterName)
                {
                    foreach (UnicastIPAddressInformation unicast in adapter.GetIPProperties().UnicastAddresses)
                    {
                        if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return new ConsoleInformation(unicast.Address);
                        }
                    }
                }
            }
            return null;
        }

        public IPAddress IPAddress
        {
            get { return mIPAddress; }
        }

        public string IPAddressString
        {
            get { return mIPAddress.ToString(); }
        }

        /// <summary>
        /// The first two octets with a trailing dot, e.g. "10.1.".
        /// </summary>
        public string Prefix
        {
            get
            {
                byte[] bytes = mIPAddress.GetAddressBytes();
                return string.Format("{0}.{1}.", bytes[0], bytes[1]);
            }
        }

        /// <summary>
        /// The hardware address of a console device: 00-0D-07-id-ip[2]-ip[3].
        /// </summary>
        public static PhysicalAddress ConvertIPToPhysical(IPAddress address, byte id)
        {
            byte[] bytes = address.GetAddressBytes();
            return new PhysicalAddress(new byte[] { 0x00, 0x0D, 0x07, id, bytes[2], bytes[3] });
        }
    }
}
