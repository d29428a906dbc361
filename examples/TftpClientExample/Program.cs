using System;
using System.IO;
using System.Threading;
using TFTPClient;

namespace Draberia.Examples
{
    /// <summary>
    /// Sends a local file to a TFTP server, fetches it back and compares the two.
    /// Usage: TftpClientExample SERVER-ADDRESS LOCAL-FILE [PORT]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: TftpClientExample SERVER-ADDRESS LOCAL-FILE [PORT]");
                return 2;
            }
            string remoteName = Path.GetFileName(args[1]);
            int port = args.Length > 2 ? int.Parse(args[2]) : Client.DefaultPort;
            byte[] content = File.ReadAllBytes(args[1]);

            Send send = new Send();
            send.Address = args[0];
            send.Port = port;
            // Block n of the file goes out in the buffer the client hands over.
            send.ReadBlock += (s, e) =>
            {
                int offset = (e.BlockNumber - 1) * send.MaxPayloadSize;
                e.DataLength = Math.Max(0, Math.Min(e.GetData().Length, content.Length - offset));
                if (e.DataLength > 0)
                {
                    Array.Copy(content, offset, e.GetData(), 0, e.DataLength);
                }
            };
            if (!Run(send, () => send.Start(remoteName), "send " + remoteName))
            {
                return 1;
            }

            Receive receive = new Receive();
            receive.Address = args[0];
            receive.Port = port;
            MemoryStream received = new MemoryStream();
            int lastBlock = 0;
            receive.WriteBlock += (s, e) =>
            {
                // A repeated block is a resend and is written once.
                if (e.BlockNumber != lastBlock)
                {
                    received.Write(e.GetData(), 0, e.GetData().Length);
                    lastBlock = e.BlockNumber;
                }
            };
            if (!Run(receive, () => receive.Start(remoteName), "receive " + remoteName))
            {
                return 1;
            }

            bool same = received.Length == content.Length && Convert.ToBase64String(received.ToArray()) == Convert.ToBase64String(content);
            Console.WriteLine("{0}: sent {1} bytes, received {2} bytes, {3}", remoteName, content.Length, received.Length, same ? "identical" : "DIFFERENT");
            return same ? 0 : 1;
        }

        /// <summary>Starts a transfer and waits for its Complete or Error event.</summary>
        static bool Run(Client client, Func<Result> start, string what)
        {
            string error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            client.Complete += (s, e) => done.Set();
            client.Error += (s, e) => { error = e.Result + ": " + e.Message; done.Set(); };
            if (start() != Result.Success || !done.WaitOne(30000))
            {
                error = error ?? "no answer";
            }
            client.Dispose();
            Console.WriteLine("{0}: {1}", what, error ?? "done");
            return error == null;
        }
    }
}
