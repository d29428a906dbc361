/*
 * Tests of TFTPClient's Send and Receive transfers and of the packet encoding they use. The
 * whole-file tests run against DeviceStandIn, which keeps files under a temporary root in a folder
 * named after the device address. The transfer-port tests play the server by hand with two UDP
 * sockets: one receives the request and the other answers from a port of its own. Run attaches
 * Complete and Error handlers, asserts that Start returns Success, and waits up to ten seconds for
 * either event. Packet classes that are not public are built with Make and read with Get through
 * reflection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TFTPClient;
using Xunit;
using ErrorEventArgs = TFTPClient.ErrorEventArgs;

namespace Draberia.Tests
{
    public class TftpTests
    {
        /// <summary>
        /// The address that DeviceStandIn is given and that the clients target in the whole-file
        /// tests.
        /// </summary>
        private const string Device = "127.0.9.1";
        /// <summary>
        /// This is not TFTP's standard port 69, so each client is pointed here through its Port
        /// property.
        /// </summary>
        private const int TftpPort = 6969;

        private static string NewRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), "tftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return root;
        }

        private static byte[] Content(int length)
        {
            byte[] data = new byte[length];
            // Seeding with the length gives the same bytes on every run for a given length.
            new Random(length).NextBytes(data);
            return data;
        }

        // Runs a started transfer to its end: null on Complete, the error otherwise.
        private static ErrorEventArgs Run(Client client, Func<Result> start)
        {
            ErrorEventArgs error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // Either event sets done, and error stays null when Complete fires, so a null return
            // means the transfer succeeded.
            client.Complete += (s, e) => done.Set();
            client.Error += (s, e) => { error = e; done.Set(); };
            Assert.Equal(Result.Success, start());
            Assert.True(done.WaitOne(10000), "transfer did not end");
            return error;
        }

        // Hands block n of content to the client.
        private static void Feed(Send send, byte[] content)
        {
            send.ReadBlock += (s, e) =>
            {
                // Blocks count from 1. With 512-byte blocks and 3000 bytes of content, block 6
                // starts at 2560 and gets 440 bytes. That short block is the last one, and past
                // the end Math.Max clamps the length to 0.
                int offset = (e.BlockNumber - 1) * send.MaxPayloadSize;
                e.DataLength = Math.Max(0, Math.Min(e.GetData().Length, content.Length - offset));
                if (e.DataLength > 0)
                {
                    Array.Copy(content, offset, e.GetData(), 0, e.DataLength);
                }
            };
        }

        // The next datagram on socket, and who sent it; fails after 5 s.
        private static byte[] Next(UdpClient socket, out IPEndPoint from)
        {
            // The timeout makes Receive throw a SocketException instead of blocking forever.
            socket.Client.ReceiveTimeout = 5000;
            from = new IPEndPoint(IPAddress.Any, 0);
            return socket.Receive(ref from);
        }

        // Internal packet classes are reached through reflection.
        private static Packet Make(string type, params object[] args)
        {
            // The type is found by its full name in the TFTPClient assembly, and the constructor
            // that matches args is called.
            return (Packet)Activator.CreateInstance(typeof(Packet).Assembly.GetType("TFTPClient." + type), args);
        }

        private static object Get(object packet, string property)
        {
            return packet.GetType().GetProperty(property).GetValue(packet, null);
        }

        [Fact]
        public void Send_FileOfSeveralBlocks_IsStoredOnTheDevice()
        {
            byte[] content = Content(3000);
            string root = NewRoot();
            using (new DeviceStandIn(root, TftpPort, Device))
            using (Send send = new Send())
            {
                send.Address = Device;
                send.Port = TftpPort;
                send.MaxPayloadSize = 512;
                Feed(send, content);

                // 3000 bytes at 512 per block takes six Data packets, the last one 440 bytes.
                Assert.Null(Run(send, () => send.Start("/app/sent.bin")));
            }
            // The device stores the file under root, in the folder named after its address, with
            // the requested path below that.
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(root, Device, "app", "sent.bin")));
            Directory.Delete(root, true);
        }

        [Fact]
        public void Receive_FileOfSeveralBlocks_ArrivesWhole()
        {
            byte[] content = Content(4000);
            string root = NewRoot();
            // The file sits in the folder for this device's address, where the device serves it
            // from.
            Directory.CreateDirectory(Path.Combine(root, Device));
            File.WriteAllBytes(Path.Combine(root, Device, "config.xml"), content);
            MemoryStream received = new MemoryStream();
            using (new DeviceStandIn(root, TftpPort, Device))
            using (Receive receive = new Receive())
            {
                receive.Address = Device;
                receive.Port = TftpPort;
                // WriteBlock delivers each block's data in order, so appending them rebuilds the
                // file.
                receive.WriteBlock += (s, e) => received.Write(e.GetData(), 0, e.GetData().Length);

                Assert.Null(Run(receive, () => receive.Start("../config.xml")));
            }
            Assert.Equal(content, received.ToArray());
            Directory.Delete(root, true);
        }

        // A server that answers from a transfer port of its own (RFC 1350), played step by step:
        // the blocks go to that port, and a repeated Ack of block 1 does not pass for block 2's.
        [Fact]
        public void Send_ToServersTransferPort_RepeatedAckWaitsForTheBlocksOwn()
        {
            byte[] content = Content(1100);
            IPEndPoint client;
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.9.3"), 0)))
            using (UdpClient transfer = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.9.3"), 0)))
            using (Send send = new Send { Address = "127.0.9.3", Port = ((IPEndPoint)server.Client.LocalEndPoint).Port, MaxPayloadSize = 512, BlockTimeout = 300 })
            {
                Feed(send, content);
                // Run blocks, so it goes on a task while this thread plays the server.
                System.Threading.Tasks.Task<ErrorEventArgs> run = System.Threading.Tasks.Task.Run(() => Run(send, () => send.Start("f.bin")));
                // The request arrives on the server port. Decoding it confirms it is a write
                // request and records the client's endpoint.
                Assert.Equal(Packet.Type.Write, Packet.Create(Next(server, out client), 512).Opcode);
                // An Ack of block 0 sent from the transfer port accepts the write. From then on
                // the client must send to that port.
                transfer.Send(new byte[] { 0, 4, 0, 0 }, 4, client);
                // Block 1 is acked twice; the first block 2 is taken as lost and gets no Ack.
                byte[] blocks = new byte[4];
                for (int i = 0; i < blocks.Length; i++)
                {
                    // Byte 3 is the low byte of the block number, and every block number here is
                    // below 256.
                    blocks[i] = Next(transfer, out client)[3];
                    // Block 1 gets two Acks, the first block 2 gets none, and later blocks get one
                    // each. The client must ignore the repeated Ack of block 1, time out, send
                    // block 2 again and then send block 3.
                    for (int acks = i == 0 ? 2 : i == 1 ? 0 : 1; acks > 0; acks--)
                    {
                        transfer.Send(new byte[] { 0, 4, 0, blocks[i] }, 4, client);
                    }
                }
                Assert.Null(run.Result);
                // 1100 bytes at 512 per block makes blocks 1 and 2 plus a 76-byte block 3. Block 2
                // appears twice because it was sent again.
                Assert.Equal(new byte[] { 1, 2, 2, 3 }, blocks);
            }
        }

        [Fact]
        public void Receive_FromServersTransferPort_AcksGoThere()
        {
            IPEndPoint client;
            MemoryStream received = new MemoryStream();
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.9.3"), 0)))
            using (UdpClient transfer = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.9.3"), 0)))
            using (Receive receive = new Receive { Address = "127.0.9.3", Port = ((IPEndPoint)server.Client.LocalEndPoint).Port })
            {
                receive.WriteBlock += (s, e) => received.Write(e.GetData(), 0, e.GetData().Length);
                System.Threading.Tasks.Task<ErrorEventArgs> run = System.Threading.Tasks.Task.Run(() => Run(receive, () => receive.Start("f.bin")));
                Assert.Equal(Packet.Type.Read, Packet.Create(Next(server, out client), 512).Opcode);
                // Block 1 is a full 1468 bytes, so the transfer goes on. Block 2 below carries one
                // byte, which ends it, giving 1468 + 1 = 1469 bytes.
                byte[] first = Make("DataPacket", 1, Content(1468), 1468, 1468).GetRawData();
                transfer.Send(first, first.Length, client);
                // The Ack for block 1 must reach the transfer port, not the port the request went
                // to.
                Assert.Equal(new byte[] { 0, 4, 0, 1 }, Next(transfer, out client));
                // This is a raw Data packet: opcode 3, block 2, and the single byte 7.
                transfer.Send(new byte[] { 0, 3, 0, 2, 7 }, 5, client);
                Assert.Null(run.Result);
            }
            Assert.Equal(1469, received.Length);
        }

        [Fact]
        public void ErrorPacket_EndsTheTransfer()
        {
            string root = NewRoot();
            using (new DeviceStandIn(root, TftpPort, Device))
            using (Receive receive = new Receive())
            {
                receive.Address = Device;
                receive.Port = TftpPort;
                // Any data delivered fails the test, because the only answer expected is an Error
                // packet.
                receive.WriteBlock += (s, e) => Assert.True(false, "no data expected");

                ErrorEventArgs error = Run(receive, () => receive.Start("missing.bin"));

                Assert.Equal("File not found", error.Message);
            }
            Directory.Delete(root, true);
        }

        [Fact]
        public void NoAnswer_TimesOutWithConnectFailed()
        {
            // The socket is bound but never answers, so every request goes unanswered.
            using (UdpClient silent = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.9.2"), 0)))
            {
                int port = ((IPEndPoint)silent.Client.LocalEndPoint).Port;
                // After 200 ms without an answer the transfer fails. The failure comes through the
                // Error event with Result.ConnectFailed, even though Start itself returned
                // Success.
                using (Send send = new Send { Address = "127.0.9.2", Port = port, ConnectTimeout = 200 })
                {
                    Assert.Equal(Result.ConnectFailed, Run(send, () => send.Start("file.bin")).Result);
                }
                using (Receive receive = new Receive { Address = "127.0.9.2", Port = port, ConnectTimeout = 200 })
                {
                    Assert.Equal(Result.ConnectFailed, Run(receive, () => receive.Start("file.bin")).Result);
                }
            }
        }

        [Fact]
        public void RequestPackets_EncodeNameModeOptions_AndDecode()
        {
            // The layout is opcode 1 (read), then the name, the mode "octet" for Binary, and each
            // option's name and value, each NUL-terminated. The constructors take options as
            // name=value strings.
            byte[] expected = Encoding.ASCII.GetBytes("\0\u0001dir/f.bin\0octet\0blksize\0512\0filesize\00\0");

            Packet rrq = new RrqPacket("dir/f.bin", RequestPacket.TransferMode.Binary, "blksize=512", "filesize=0");
            // Through reflection, WrqPacket's options are passed as a single string[] argument.
            Packet wrq = Make("WrqPacket", "dir/f.bin", RequestPacket.TransferMode.Binary, new string[] { "blksize=512", "filesize=0" });

            Assert.Equal(expected, rrq.GetRawData());
            // The write request differs only in its opcode, which is 2.
            expected[1] = 2;
            Assert.Equal(expected, wrq.GetRawData());
            // Decoding the write bytes gives back a RequestPacket with the Write opcode and Binary
            // mode.
            RequestPacket decoded = (RequestPacket)Packet.Create(expected, 512);
            Assert.Equal(Packet.Type.Write, decoded.Opcode);
            Assert.Equal(RequestPacket.TransferMode.Binary, decoded.Mode);
        }

        [Fact]
        public void DataAckErrorPackets_RoundTrip()
        {
            byte[] payload = { 1, 2, 3 };
            byte[] data = Make("DataPacket", 513, payload, 3, 512).GetRawData();
            byte[] ack = Make("AckPacket", 513).GetRawData();
            byte[] highAck = Make("AckPacket", 40000).GetRawData();
            byte[] error = Make("ErrorPacket", (short)1, "File not found").GetRawData();

            // Data is opcode 3, then block 513 as big-endian bytes 2 and 1, then the payload.
            Assert.Equal(new byte[] { 0, 3, 2, 1, 1, 2, 3 }, data);
            Assert.Equal(new byte[] { 0, 4, 2, 1 }, ack);
            // 40000 is 0x9C40, so block numbers above 32767 are written as unsigned 16-bit
            // big-endian values.
            Assert.Equal(new byte[] { 0, 4, 0x9C, 0x40 }, highAck);
            Packet decodedData = Packet.Create(data, 512);
            Assert.Equal(513, Get(decodedData, "BlockNumber"));
            Assert.Equal(payload, (byte[])decodedData.GetType().GetMethod("GetData").Invoke(decodedData, null));
            // A 3-byte payload under a 512 limit is short, so it is the last block. The same 3
            // bytes under a limit of 3 fill the block, so they are not.
            Assert.Equal(true, Get(decodedData, "IsLastBlock"));
            Assert.Equal(false, Get(Packet.Create(Make("DataPacket", 1, payload, 3, 3).GetRawData(), 3), "IsLastBlock"));
            Assert.Equal(513, Get(Packet.Create(ack, 512), "BlockNumber"));
            Packet decodedError = Packet.Create(error, 512);
            // The error code 1 and its text both survive the round trip.
            Assert.Equal(1, Get(decodedError, "ErrorCode"));
            Assert.Equal("File not found", Get(decodedError, "ErrorString"));
        }

        [Fact]
        public void OAckPacket_DecodesOptionsByLowerCaseName()
        {
            // Opcode 6 carries option names and values, and here one name is upper-case.
            Packet oack = Packet.Create(Encoding.ASCII.GetBytes("\0\u0006BLKSIZE\01024\0filesize\04000\0"), 512);
            Func<string, object> option = name => oack.GetType().GetMethod("Option").Invoke(oack, new object[] { name });

            // A lower-case lookup matches BLKSIZE, values stay strings, and an option that was not
            // sent gives null.
            Assert.Equal("1024", option("blksize"));
            Assert.Equal("4000", option("filesize"));
            Assert.Null(option("tsize"));
        }

        [Fact]
        public void DataPacket_LongerThanPayloadSize_IsRefused()
        {
            // Activator wraps the constructor's exception in TargetInvocationException. The inner
            // InvalidDataException comes from 600 bytes exceeding the 512 limit.
            Exception e = Assert.Throws<System.Reflection.TargetInvocationException>(() => Make("DataPacket", 1, new byte[600], 600, 512));
            Assert.IsType<InvalidDataException>(e.InnerException);
        }

        [Fact]
        public void UnknownOpcode_CreatesNoPacket()
        {
            // Opcode 9 is no known type, so Create returns null instead of throwing.
            Assert.Null(Packet.Create(new byte[] { 0, 9, 0, 0 }, 512));
        }
    }
}
