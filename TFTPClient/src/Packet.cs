namespace TFTPClient
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Base class for all tftp packets
    /// </summary>
    public class Packet
    {
        /// <summary>
        /// Type of packet
        /// </summary>
        public enum Type : int
        {
            /// <summary>
            /// No Type
            /// </summary>
            None = 0,

            /// <summary>
            /// Read packet
            /// </summary>
            Read = 1,

            /// <summary>
            /// Write packet
            /// </summary>
            Write = 2,

            /// <summary>
            /// Data packet
            /// </summary>
            Data = 3,

            /// <summary>
            /// Ack packet
            /// </summary>
            Ack = 4,

            /// <summary>
            /// Error  packet
            /// </summary>
            Error = 5,

            /// <summary>
            /// OAck packet
            /// </summary>
            OAck = 6,
        }

        /// <summary>
        /// Create Packets
        /// </summary>
        /// <param name="data">Packet</param>
        /// <param name="maxPayloadSize">Packet Payload</param>
        /// <returns>Packet</returns>
        public static Packet Create(byte[] data, int maxPayloadSize)
        {
            Packet.Type opcode = (Packet.Type)((data[0] * 256) + data[1]);
            switch (opcode)
            {
                case Packet.Type.Read:
                {
                    return new RrqPacket(data);
                }                

                case Packet.Type.Write:
                {
                    return new WrqPacket(data);
                }

                case Packet.Type.Ack:
                {
                    return new AckPacket(data);
                }

                case Packet.Type.Data:
                {
                    return new DataPacket(data, data.Length, maxPayloadSize);
                }


                case Packet.Type.Error:
                {
                    return new ErrorPacket(data);
                }

                case Packet.Type.OAck:
                {
                    return new OAckPacket(data);
                }

                default:
                {
                    return null;
                }
            }
        }

        // members
        /// <summary>
        /// Packet type
        /// </summary>
        private Packet.Type opcode;

        /// <summary>
        /// The raw packet
        /// </summary>
        private byte[] rawData;

        /// <summary>
        /// Gets Packet type
        /// </summary>
        public Packet.Type Opcode
        {
            get { return opcode; }
        }

        /// <summary>
        /// Get The Raw Packet Data / Byte[]
        /// </summary>
        /// <returns>Packet data</returns>
        public byte[] GetRawData()
        {
            return rawData;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="opcode">Packet Type</param>
        protected Packet(Packet.Type opcode)
        {
            this.opcode = opcode;
        }

        /// <summary>
        /// Creates a Byte[] big enough for the data
        /// </summary>
        /// <param name="length">Length of data</param>
        /// <returns>Packet</returns>
        protected byte[] CreatePacket(long length)
        {
            rawData = new byte[length];
            return rawData;
        }

        /// <summary>
        /// Stream copy / Byte Swaping
        /// </summary>
        /// <param name="ms">Stream</param>
        /// <param name="value">Value</param>
        protected static void WriteHostToNetworkOrder(Stream ms, short value)
        {
            byte high = (byte)((ushort)value / 256);
            byte low = (byte)((ushort)value % 256);
            ms.WriteByte(high);
            ms.WriteByte(low);
        }

        /// <summary>
        ///  Stream copy / Byte Swaping
        /// </summary>
        /// <param name="ms">Stream</param>
        /// <returns>value</returns>
        protected static int ReadNetworkToHostOrder(Stream ms)
        {
            int high = ms.ReadByte();
            int low = ms.ReadByte();

            return (high * 256) + low;
        }

        /// <summary>
        /// Read Null Terminated String
        /// </summary>
        /// <param name="ms">Stream</param>
        /// <returns>String</returns>
        protected static string ReadNullTerminatedString(Stream ms)
        {
            StringBuilder sb = new StringBuilder();
            while (ms.Position < ms.Length)
            {
                char c = (char)ms.ReadByte();
                if (c == '\0')
                {
                    break;
                }

                sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Write Null Terminated String
        /// </summary>
        /// <param name="ms">Stream</param>
        /// <param name="fileName">String</param>
        protected static void WriteNullTerminatedString(Stream ms, string fileName)
        {
            ms.Write(Encoding.ASCII.GetBytes(fileName), 0, fileName.Length);
            ms.WriteByte((byte)'\0');
        }
    }
}
