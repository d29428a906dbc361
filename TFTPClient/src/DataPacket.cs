namespace TFTPClient
{
    using System;
    using System.IO;

    /// <summary>
    /// class for Data packets
    /// </summary>
    internal class DataPacket : Packet
    {
        /// <summary>
        /// 2-byte opcode + 2-byte block number.
        /// </summary>
        public static int HeaderSize = 4;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="blockNumber">Block number</param>
        /// <param name="data">Data</param>
        /// <param name="length">Length of data</param>
        /// <param name="maxPayloadSize">Max Block size</param>
        public DataPacket(int blockNumber, byte[] data, int length, int maxPayloadSize): base(Type.Data) 
        {
            this.maxPayloadSize = maxPayloadSize;

            // Length 0 is allowed and yields a header-only packet of 4 bytes.
            if (length > maxPayloadSize)
            {
                throw new InvalidDataException(string.Format("Data length must be {0} or less", maxPayloadSize));
            }

            using (MemoryStream ms = new MemoryStream())
            {
                WriteHostToNetworkOrder(ms, (short)this.Opcode);
                // Only the low 16 bits are sent. For example, block 65536 goes out as 0, and 40000
                // goes out as the same 16 bits as short -25536.
                WriteHostToNetworkOrder(ms, (short)blockNumber);
                if (length > 0)
                {
                    ms.Write(data, 0, length);
                }

                // The packet is exactly header + length bytes, e.g. 4 + 1468 = 1472.
                CreatePacket(ms.Length);

                Array.Copy(ms.ToArray(), GetRawData(), ms.Length);
                this.dataLength = length;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">Data</param>
        /// <param name="length">Length</param>
        /// <param name="maxPayloadSize">Max Block Length</param>
        public DataPacket(byte[] data, int length, int maxPayloadSize) : base(Type.Data)
        {
            this.maxPayloadSize = maxPayloadSize;
            // length is the received datagram size including the header. data may be a larger
            // receive buffer, and only length bytes are used.
            using (MemoryStream ms = new MemoryStream(data))
            {
                if(ReadNetworkToHostOrder(ms) != (int)this.Opcode)
                {
                    throw new InvalidDataException("Opcode isn't a data packet");
                }
                
                this.blockNumber = ReadNetworkToHostOrder(ms);
                // A length below 4 makes dataLength negative, so the array allocation below throws
                // OverflowException.
                this.dataLength = length - HeaderSize;
                this.payload = new byte[dataLength];
                // If data holds fewer than length bytes, the remaining payload bytes stay zero.
                ms.Read(payload, 0, dataLength);
            }
        }


        /// <summary>
        /// Gets Data length
        /// </summary>
        public int DataLength
        {
            get { return dataLength; }
        }

        /// <summary>
        /// Gets Block Number
        /// </summary>
        public int BlockNumber
        {
            get { return blockNumber; }
        }

        /// <summary>
        /// Data length must be this or less
        /// </summary>
        public int MaxPayloadSize
        {
            // Always the value passed to a constructor; both constructors overwrite the 508
            // default (512 - 4).
            get { return maxPayloadSize; }
        }

        /// <summary>
        /// Gets the Payload
        /// </summary>
        /// <returns>Payload</returns>
        public byte[] GetData()
        {
            return payload;
        }

        /// <summary>
        /// Gets a value indicating whether this the last packet
        /// </summary>
        public bool IsLastBlock
        {
            // Needs the parsing constructor, since the building constructor leaves payload null.
            // With a size of 1468, a full 1468-byte payload means more blocks follow, and anything
            // shorter, including 0, is the last.
            get { return payload.Length != MaxPayloadSize; }
        }
        
        // members
        /// <summary>
        /// Payload
        /// </summary>
        private byte[] payload;
        private int dataLength;

        /// <summary>
        /// Block Number
        /// </summary>
        private int blockNumber;

        /// <summary>
        /// Max Payload
        /// </summary>
        private int maxPayloadSize = 512 - DataPacket.HeaderSize;
    }
}
