/*
 * Builds and parses the four-byte acknowledgement packet: a big-endian opcode followed by a
 * big-endian block number. Both are written to a MemoryStream through the Packet helpers and then
 * copied into the raw buffer.
 */
namespace TFTPClient
{
    using System;
    using System.IO;

    /// <summary>
    /// Base class for acknowledgement packets
    /// </summary>
    internal class AckPacket : Packet
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="blockNumber">ACK block</param>
        public AckPacket(int blockNumber) : base(Type.Ack)
        {
            this.blockNumber = blockNumber;
            using (MemoryStream ms = new MemoryStream())
            {
                WriteHostToNetworkOrder(ms, (short)this.Opcode);
                // The cast to short is reversed by the ushort cast in WriteHostToNetworkOrder, so
                // block 65535 is written as bytes FF FF.
                WriteHostToNetworkOrder(ms, (short)blockNumber);

                // CreatePacket must run before GetRawData, because it allocates the array that
                // Array.Copy fills.
                CreatePacket(ms.Length);

                Array.Copy(ms.ToArray(), GetRawData(), ms.Length);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">Packet</param>
        public AckPacket(byte[] data): base(Type.Ack)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                // Two bytes are combined as high*256+low, so 00 04 reads as 4, the Ack opcode.
                if (ReadNetworkToHostOrder(ms) != (int)this.Opcode)
                {
                    throw new InvalidDataException("Opcode is not ack");
                }

                this.blockNumber = ReadNetworkToHostOrder(ms);
            }
        }

        /// <summary>
        /// Gets Block Number
        /// </summary>
        public int BlockNumber
        {
            get { return blockNumber; }
        }

        private int blockNumber;
    }
}
