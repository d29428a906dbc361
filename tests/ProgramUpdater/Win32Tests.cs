/*
 * Tests of IPHelper's ARP and route calls, ConsoleInformation's address helpers and the byte
 * layout of the switch-fabric UDP messages. The constructor points the DRABERIA_IPHLPAPI_FILE
 * environment variable at a new empty temporary file, and the route and ARP entries each test
 * writes go into that file. Dispose deletes the file. The message test listens on the loopback
 * Switch port and compares each datagram it receives with the expected bytes. The address tests
 * compare the formatted PhysicalAddress text.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Draberia;
using Draberia.Diagnostics;
using Win32;
using Xunit;

namespace Draberia.Tests
{
    /// <summary>
    /// IPHelper (through the native stand-in, LD_LIBRARY_PATH=stubs/native), ConsoleInformation and
    /// the switch-fabric messages.
    /// </summary>
    public class Win32Tests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with its own empty tables
        /// file and no entries carry over from earlier tests.
        /// </summary>
        private readonly string mTablesFile = Path.GetTempFileName();

        public Win32Tests()
        {
            // This is set in the constructor, so every IPHelper call in the test reads and writes
            // this instance's file.
            Environment.SetEnvironmentVariable("DRABERIA_IPHLPAPI_FILE", mTablesFile);
        }

        public void Dispose()
        {
            File.Delete(mTablesFile);
        }

        [Fact]
        public void MessagesArriveAsTheirLayouts()
        {
            IPAddress target = IPAddress.Loopback;
            // The socket is bound before anything is sent, so no datagram is missed. All four
            // message types arrive on this SwitchFabricPorts.Switch port.
            using (UdpClient receiver = new UdpClient(new IPEndPoint(target, (int)SwitchFabricPorts.Switch)))
            {
                // With a five-second timeout, Receive throws instead of hanging when a message
                // never arrives.
                receiver.Client.ReceiveTimeout = 5000;
                IPEndPoint from = null;

                new SetArpMessage(IPAddress.Parse("127.0.0.9"), PhysicalAddress.Parse("000D07010203")).SendMessage(target);
                Assert.Equal(new byte[] { 0x05, 127, 0, 0, 9, 0x00, 0x0D, 0x07, 0x01, 0x02, 0x03 }, receiver.Receive(ref from));

                new GoMessage(127, 3, GoMessage.RouteMode.Normal).SendMessage(target);
                // Opcode 0x01 comes first, then the two constructor numbers 127 and 3, then a byte
                // that is 0 for RouteMode.Normal.
                Assert.Equal(new byte[] { 0x01, 127, 3, 0 }, receiver.Receive(ref from));

                new DspGoOverride(true).SendMessage(target);
                // The flag becomes a single byte after opcode 0x06: 1 for true, 0 for false.
                Assert.Equal(new byte[] { 0x06, 1 }, receiver.Receive(ref from));
                new DspGoOverride(false).SendMessage(target);
                Assert.Equal(new byte[] { 0x06, 0 }, receiver.Receive(ref from));

                new DspCardReset().SendMessage(target);
                // DspCardReset carries no payload, only its opcode.
                Assert.Equal(new byte[] { 0x08 }, receiver.Receive(ref from));
            }
        }

        [Fact]
        public void ConvertIPToPhysicalTakesIdAndLastTwoOctets()
        {
            PhysicalAddress mac = ConsoleInformation.ConvertIPToPhysical(IPAddress.Parse("127.0.3.5"), 9);
            Assert.Equal("000D07090305", mac.ToString());
        }

        [Fact]
        public void ParsePhysicalAddressReadsSixHexPairs()
        {
            // Both the dash-separated form and the bare form parse, and lower-case hex comes back
            // upper-case from ToString.
            Assert.Equal("000D070001FE", IPHelper.ParsePhysicalAddress("00-0d-07-00-01-fe").ToString());
            Assert.Equal("000D070001FE", IPHelper.ParsePhysicalAddress("000D070001FE").ToString());
        }

        [Fact]
        public void ParsePhysicalAddressRejectsOtherText()
        {
            // Five pairs are too few and GG is not hex. Both cases throw FormatException rather
            // than giving a partial address.
            Assert.Throws<FormatException>(() => IPHelper.ParsePhysicalAddress("00-0D-07-00-01"));
            Assert.Throws<FormatException>(() => IPHelper.ParsePhysicalAddress("00-0D-07-00-01-GG"));
        }

        [Fact]
        public void CreatedArpEntriesAreReadBackSorted()
        {
            IPAddress router = IPAddress.Parse("127.0.5.0");
            IPAddress sbc = IPAddress.Parse("127.0.1.0");
            // The router entry uses id 0 and the sbc entry first uses id 1. The third call then
            // changes the sbc entry to id 0 and Static.
            IPHelper.CreateIPNetEntry(router, ConsoleInformation.ConvertIPToPhysical(router, 0), IPNetRowType.Static);
            IPHelper.CreateIPNetEntry(sbc, ConsoleInformation.ConvertIPToPhysical(sbc, 1), IPNetRowType.Dynamic);
            // A second entry for the same address replaces the first.
            IPHelper.CreateIPNetEntry(sbc, ConsoleInformation.ConvertIPToPhysical(sbc, 0), IPNetRowType.Static);

            NetRow[] rows = IPHelper.GetIPNetTable(true);

            Assert.Equal(2, rows.Length);
            // Addr keeps the octets in memory order, so GetBytes on a little-endian host returns
            // them as written.
            Assert.Equal(new byte[] { 127, 0, 1, 0 }, BitConverter.GetBytes(rows[0].Addr));
            // Only the first PhysAddrLen bytes of PhysAddr count. The last two bytes are 01 and 00
            // because the replacing call used id 0 with octets 1 and 0.
            Assert.Equal(new byte[] { 0x00, 0x0D, 0x07, 0x00, 0x01, 0x00 }, new ArraySegment<byte>(rows[0].PhysAddr, 0, rows[0].PhysAddrLen));
            Assert.Equal(IPNetRowType.Static, rows[0].Type);
            // ArpEntryExists looks for the address among the given rows. The router is found, and
            // an address never added is not.
            Assert.True(IPHelper.ArpEntryExists(rows, router));
            Assert.False(IPHelper.ArpEntryExists(rows, IPAddress.Parse("127.0.9.9")));
        }

        [Fact]
        public void CreateIPNetEntryForAnUnreachableAddressThrowsWin32Exception()
        {
            // 198.51.100.0/24 is a documentation range: no interface here is on it and the
            // stand-in's route table (a fresh file) has no route to it. Nothing is sent.
            Win32Exception ex = Assert.Throws<Win32Exception>(() => IPHelper.CreateIPNetEntry(IPAddress.Parse("198.51.100.7"), ConsoleInformation.ConvertIPToPhysical(IPAddress.Loopback, 0), IPNetRowType.Static));
            Assert.Equal(1231, ex.NativeErrorCode);
        }

        [Fact]
        public void SetDefaultGatewayReplacesTheAdaptersDefaultRouteThatGetDefaultGatewayReads()
        {
            IPHelper.SetDefaultGateway(IPAddress.Parse("127.0.0.254"), "lo");
            // The second call on the same adapter must replace the first default route, not add a
            // second one.
            IPHelper.SetDefaultGateway(IPAddress.Parse("127.0.0.253"), "lo");

            string[] defaults = Array.FindAll(File.ReadAllLines(mTablesFile), line => line.StartsWith("route 0.0.0.0 0.0.0.0 "));
            Assert.Single(defaults);
            Assert.Contains(" 127.0.0.253 ", defaults[0]);
            Assert.Equal("127.0.0.253", IPHelper.GetDefaultGateway("lo"));
        }

        [Fact]
        public void GetConsoleInformationGivesTheAdaptersIPv4Address()
        {
            // lo is the Linux loopback adapter with IPv4 address 127.0.0.1. Prefix keeps the first
            // two octets with the trailing dot.
            ConsoleInformation info = ConsoleInformation.GetConsoleInformation("lo");
            Assert.Equal("127.0.0.1", info.IPAddressString);
            Assert.Equal("127.0.", info.Prefix);
            // An adapter name that is not found gives null rather than an exception.
            Assert.Null(ConsoleInformation.GetConsoleInformation("NoSuchAdapter"));
        }
    }
}
