namespace TFTPClient
{
    using System;
    using System.IO;

    /// <summary>
    /// Read,Write request
    /// </summary>
    public class RequestPacket : Packet
    {
        /// <summary>
        /// Transfer Mode
        /// </summary>
        public enum TransferMode : int
        {
            /// <summary>
            /// No mode
            /// </summary>
            None = 0,

            /// <summary>
            /// Ascii Transfer
            /// </summary>
            Ascii = 1,

            /// <summary>
            /// Binary transfer
            /// </summary>
            Binary = 2,

            /// <summary>
            /// Mail Tranfer, depricted in RFC
            /// </summary>
            Mail = 3,
        }

        /// <summary>
        /// Mode Conversions
        /// </summary>
        public struct ModeLookup
        {
            /// <summary>
            /// Mode string
            /// </summary>
            public string modeString;

            /// <summary>
            /// enum version
            /// </summary>
            public TransferMode mode;

            public ModeLookup(string modeString, TransferMode mode)
            {
                this.modeString = modeString;
                this.mode = mode;
            }

            public override bool Equals(object obj)
            {
                return mode.Equals(((ModeLookup)obj).mode);
            }

            public override int GetHashCode()
            {
                return (int)mode;
            }
        }

        /// <summary>
        /// Request Packet
        /// </summary>
        /// <param name="opcode">Read or Write</param>
        /// <param name="mode">Ascii or Binary</param>
        /// <param name="fileName">File Name</param>
        /// <param name="options">Option String</param>
        public RequestPacket(Packet.Type opcode, TransferMode mode, string fileName, params string[] options)
            : base(opcode)
        {
            string modeString = ModeStrings[0].modeString;
            foreach (ModeLookup lu in ModeStrings)
            {
                if (lu.mode == mode)
                {
                    modeString = lu.modeString;
                    break;
                }
            }

            using (MemoryStream ms = new MemoryStream())
            {
                WriteHostToNetworkOrder(ms, (short)opcode);
                WriteNullTerminatedString(ms, fileName);
                WriteNullTerminatedString(ms, modeString);

                foreach (string option in options)
                {
                    string[] split = option.Split('=');
                    WriteNullTerminatedString(ms, split[0]);
                    WriteNullTerminatedString(ms, split[1]);
                }
                
                CreatePacket(ms.Length);

                Array.Copy(ms.ToArray(), GetRawData(), ms.Length);
            }
        }

        /// <summary>
        /// Request packet
        /// </summary>
        /// <param name="opcode">Read/Write request</param>
        /// <param name="data">Packet</param>
        public RequestPacket(Packet.Type opcode, byte[] data)
            : base(opcode)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                opcode = (Packet.Type)ReadNetworkToHostOrder(ms);
                this.fileName = ReadNullTerminatedString(ms);
                this.modeString = ReadNullTerminatedString(ms);
            }

            foreach (ModeLookup lu in ModeStrings)
            {
                if (string.Equals(lu.modeString, modeString, StringComparison.OrdinalIgnoreCase))
                {
                    this.mode = lu.mode;
                    break;
                }
            }
        }

        /// <summary>
        /// Gets Ascii or Binary
        /// </summary>
        public TransferMode Mode
        {
            get { return mode; }
        }

        /// <summary>
        /// Gets filename
        /// </summary>
        private string FileName
        {
            get { return fileName; }
        }

        // members
        /// <summary>
        /// Ascii or Binary
        /// </summary>
        private TransferMode mode;

        /// <summary>
        /// The Mode as a string
        /// </summary>
        private string modeString;

        /// <summary>
        /// The File Name
        /// </summary>
        private string fileName;

        private ModeLookup[] ModeStrings = new ModeLookup[]
        {
            new ModeLookup("netascii", TransferMode.Ascii),
            new ModeLookup("octet", TransferMode.Binary),
            new ModeLookup("netmail", TransferMode.Mail),
        };
    }

    /// <summary>
    /// Read Request Packet
    /// </summary>
    public class RrqPacket : RequestPacket
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileName">File Name</param>
        /// <param name="mode">Ascii/Binary Transfer</param>
        /// <param name="options">Options</param>
        public RrqPacket(string fileName, TransferMode mode, params string[] options)
            : base(Type.Read, mode, fileName, options)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">Packet</param>
        public RrqPacket(byte[] data)
            : base(Type.Read, data)
        {
        }
    }

    /// <summary>
    /// Write Request Packet
    /// </summary>
    internal class WrqPacket : RequestPacket
    {
        /// <summary>
        /// Write Request Packet
        /// </summary>
        /// <param name="fileName">File Name</param>
        /// <param name="mode">Ascii or Binary Transfer</param>
        /// <param name="options">Options</param>
        public WrqPacket(string fileName, TransferMode mode, params string[] options)
            : base(Type.Write, mode, fileName, options)
        {
        }

        /// <summary>
        /// Write Request Packet
        /// </summary>
        /// <param name="data">Packet</param>
        public WrqPacket(byte[] data): base(Type.Write, data) 
        {
        }
    }
}
