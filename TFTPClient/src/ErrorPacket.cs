namespace TFTPClient
{
    using System;
    using System.IO;

    /// <summary>
    /// Error Packet
    /// </summary>
    internal class ErrorPacket : Packet
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorCode">Error code</param>
        /// <param name="errorMessage">Error message</param>
        public ErrorPacket(short errorCode, string errorMessage) : base(Type.Error)
        {
            // Wire layout is opcode, 2-byte code, message, then a zero byte. A one-character
            // message gives 2 + 2 + 1 + 1 = 6 bytes.
            using (MemoryStream ms = new MemoryStream())
            {
                WriteHostToNetworkOrder(ms, (short)this.Opcode);
                WriteHostToNetworkOrder(ms, errorCode);
                WriteNullTerminatedString(ms, errorMessage);

                CreatePacket(ms.Length);

                Array.Copy(ms.ToArray(), GetRawData(), ms.Length);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">Packet</param>
        public ErrorPacket(byte[] data)
            : base(Type.Error)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                // A different opcode throws InvalidDataException, so check the opcode before
                // choosing this constructor.
                if (ReadNetworkToHostOrder(ms) != (int)this.Opcode)
                {
                    throw new InvalidDataException("Opcode is not error");
                }

                // Read as an int, although it travels as 2 bytes and the building constructor
                // takes a short.
                this.errorCode = ReadNetworkToHostOrder(ms);
                this.errorString = ReadNullTerminatedString(ms);
            }
        }

        /// <summary>
        /// Gets Error code
        /// </summary>
        public int ErrorCode
        {
            get { return errorCode; }
        }

        /// <summary>
        /// Gets Error message
        /// </summary>
        public string ErrorString
        {
            get { return errorString; }
        }

        /// <summary>
        /// Error message
        /// </summary>
        private string errorString;

        /// <summary>
        /// Error code
        /// </summary>
        private int errorCode;
    }
}
