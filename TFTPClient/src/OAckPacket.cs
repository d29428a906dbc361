/*
 * Parses an option acknowledgement from the server. It checks the opcode, then reads
 * null-terminated name and value pairs into a dictionary keyed by the lowercased name. Client and
 * Receive read blksize and filesize from this dictionary through Option.
 */
namespace TFTPClient
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// Option acknowledgement Packet
    /// </summary>
    internal class OAckPacket : Packet
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">Packet</param>
        public OAckPacket(byte[] data): base(Type.OAck) 
        {
            this.options = new Dictionary<string, string>();

            using (MemoryStream ms = new MemoryStream(data))
            {
                if (ReadNetworkToHostOrder(ms) != (int)this.Opcode)
                {
                    throw new InvalidDataException("Opcode is not OAck");
                }

                while (ms.Position < ms.Length)
                {
                    // Names are lowercased so that lookups with lowercase keys such as "blksize"
                    // match whatever case the server sends. Values keep their case.
                    string opt = ReadNullTerminatedString(ms).ToLower(CultureInfo.CurrentCulture);

                    // An empty name, from a zero byte where a name should start, ends parsing.
                    if (string.IsNullOrEmpty(opt))
                    {
                        break;
                    }

                    string val = ReadNullTerminatedString(ms);

                    // Add throws if the same name arrives twice, for example BLKSIZE and blksize.
                    // ReceiveRequest catches that exception and reports ConnectFailed.
                    options.Add(opt, val);
                }
            }
        }

        /// <summary>
        /// Option String
        /// </summary>
        /// <param name="name">Option</param>
        /// <returns>Value</returns>
        public string Option(string name)
        {
            string value;
            // A missing option yields null, so callers test for null before Convert.ToInt32.
            if (options.TryGetValue(name, out value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Dictionary of options
        /// </summary>
        private Dictionary<string, string> options;
    }
}
