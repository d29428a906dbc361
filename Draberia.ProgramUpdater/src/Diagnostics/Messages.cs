using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Draberia.Diagnostics
{
    /// <summary>
    /// Sends one datagram to the switch-fabric port of a target.
    /// </summary>
    internal static class SwitchFabric
    {
        public static void Send(byte[] datagram, IPAddress target)
        {
            using (UdpClient client = new UdpClient())
            {
                client.Send(datagram, datagram.Length, new IPEndPoint(target, (int)SwitchFabricPorts.Switch));
            }
        }
    }

    /// <summary>
    /// Tells the target the hardware address of an IP address: opcode, ip[4], mac[6].
    /// </summary>
    public class SetArpMessage
    {
        private IPAddress mAddress;
        private PhysicalAddress mPhysicalAddress;

        public SetArpMessage(IPAddress address, PhysicalAddress physicalAddress)
        {
            mAddress = address;
            mPhysicalAddress = physicalAddress;
        }

        public void SendMessage(IPAddress target)
        {
            byte[] datagram = new byte[11];
            datagram[0] = (byte)SwitchFabricMessages.SetArp;
            Array.Copy(mAddress.GetAddressBytes(), 0, datagram, 1, 4);
            // A MAC shorter than six bytes (Mono reports none for loopback) is padded with zeros.
            byte[] mac = mPhysicalAddress.GetAddressBytes();
            Array.Copy(mac, 0, datagram, 5, Math.Min(mac.Length, 6));
            SwitchFabric.Send(datagram, target);
        }
    }

    /// <summary>
    /// GO for a console: opcode, console[0], console[1], route mode.
    /// </summary>
    public class GoMessage
    {
        public enum RouteMode
        {
            Normal = 0
        }

        private int mConsole0;
        private int mConsole1;
        private RouteMode mRouteMode;

        public GoMessage(int console0, int console1, RouteMode routeMode)
        {
            mConsole0 = console0;
            mConsole1 = console1;
            mRouteMode = routeMode;
        }

        public void SendMessage(IPAddress target)
        {
            byte[] datagram = new byte[] { (byte)SwitchFabricMessages.GO, (byte)mConsole0, (byte)mConsole1, (byte)mRouteMode };
            SwitchFabric.Send(datagram, target);
        }
    }

    /// <summary>
    /// Turns the DSP GO override on or off: opcode, 1 (on) or 0 (off).
    /// </summary>
    public class DspGoOverride
    {
        private bool mOn;

        public DspGoOverride(bool on)
        {
            mOn = on;
        }

        public void SendMessage(IPAddress target)
        {
            byte[] datagram = new byte[] { (byte)SwitchFabricMessages.DspGoOverride, (byte)(mOn ? 1 : 0) };
            SwitchFabric.Send(datagram, target);
        }
    }

    /// <summary>
    /// Resets the DSP cards: the opcode alone.
    /// </summary>
    public class DspCardReset
    {
        public void SendMessage(IPAddress target)
        {
            SwitchFabric.Send(new byte[] { (byte)SwitchFabricMessages.DspCardReset }, target);
        }
    }
}
