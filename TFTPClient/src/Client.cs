namespace TFTPClient
{
    using System;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// Tftp Client class
    /// </summary>
    public class Client : IDisposable
    {
        /// <summary>
        /// Event Handler raised When completed
        /// </summary>
        public event EventHandler<EventArgs> Complete;

        /// <summary>
        /// Event Handler raised on Error
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Event Handler raised on Block Complete
        /// </summary>
        public event EventHandler<BlockCompleteEventArgs> BlockComplete;

        /// <summary>
        /// Event Handler raised on Message
        /// </summary>
        public event EventHandler<MessageEventArgs> Message;

        /// <summary>
        /// Default Port for server used in standard Tftp
        /// </summary>
        public const int DefaultPort = 69;

        public const int AlternateDefaultPort = 6900;

        /// <summary>
        /// Connection Timeout
        /// </summary>
        protected int connectTimeoutDelay = 5000;

        /// <summary>
        /// Block Timeout
        /// </summary>
        protected int blockTimeoutDelay = 20000;

        private byte[] buffer;
        private int retryCount = 4;
        private int DefaultRetryCount = 4;

        /// <summary>
        /// Current Block
        /// </summary>
        private int blockNumber;

        /// <summary>
        /// File Size
        /// </summary>
        private int totalBytes;

        /// <summary>
        /// Total amount of Blocks
        /// </summary>
        private int totalBlocks;

        /// <summary>
        /// Transffered Bytes
        /// </summary>
        private int bytesTransferred;

        /// <summary>
        /// Socket class used for Udp Communication
        /// </summary>
        private UdpClient udpSocket;

        /// <summary>
        /// Transfer aborted
        /// </summary>
        private bool stopTransfer = false;

        /// <summary>
        /// Keeps track of any response timeouts
        /// </summary>
        private Timer timer;

        /// <summary>
        /// IP of tftp server
        /// </summary>
        private string address;

        /// <summary>
        /// Port used for UDP ports
        /// </summary>
        private int port = Client.DefaultPort;

        /// <summary>
        /// Max Block Size
        /// </summary>
        private int maxPayloadSize = 1468;

        /// <summary>
        /// Gets or sets Port used for UDP ports
        /// </summary>
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        /// <summary>
        /// Gets or sets IP of tftp server
        /// </summary>
        public string Address
        {
            get { return address; }
            set { address = value; }
        }


        /// <summary>
        /// Gets or sets Max Block Size
        /// </summary>
        public int MaxPayloadSize
        {
            get { return maxPayloadSize; }
            set { maxPayloadSize = value; }
        }


        /// <summary>
        /// Constructor,sets up a UDP Socket
        /// </summary>
        public Client()
        {
            udpSocket = new UdpClient();
            // Allows the OS to fragment datagrams that exceed the path MTU rather than refusing to
            // send them.
            udpSocket.DontFragment = false;

            timer = null;
        }

        /// <summary>
        /// Only raises a flag, which is read through StopTransfer. Nothing here closes the socket
        /// or timer, and nothing sets the flag back to false, so a stopped client stays stopped.
        /// </summary>
        public void Stop()
        {
            stopTransfer = true;
        }

        /// <summary>
        /// Default Option String to be sent with the connection packets to the server
        /// </summary>
        /// <returns>Option string</returns>
        protected string DefaultOptionString()
        {
            // Sent to the server as, for example, "blksize=1468". 1468 payload + 4 TFTP header + 8
            // UDP + 20 IPv4 header = 1500 bytes, the usual Ethernet MTU.
            return string.Format("blksize={0}", maxPayloadSize);
        }

        /// <summary>
        /// Decode Option from the receiving packet
        /// </summary>
        /// <param name="receivePacket">Packet</param>
        protected virtual void DecodeOptions(Packet receivePacket)
        {
            // Only an OAck carries negotiated options, so any other packet leaves maxPayloadSize
            // at the requested value.
            if (receivePacket.Opcode == Packet.Type.OAck)
            {
                OAckPacket ack = receivePacket as OAckPacket;
                // OAckPacket stores option names lowercased, so the key here must be lowercase.
                string blkSizeOption = ack.Option("blksize");
                // Null means the server did not echo the option, so the size that was asked for
                // stays in force.
                if (blkSizeOption != null)
                {
                    // The server's value replaces the requested one for every later CreateBuffer
                    // call. A non-numeric value makes Convert.ToInt32 throw FormatException.
                    maxPayloadSize = Convert.ToInt32(blkSizeOption);
                }
            }
        }

        /// <summary>
        /// With DEBUG undefined, calls are removed entirely, including evaluation of their
        /// string.Format arguments.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        protected void DebugWriteLine(string message)
        {
        }

        /// <summary>
        /// raises Message event
        /// </summary>
        /// <param name="message">message</param>
        protected void OnMessage(string message)
        {
            DebugWriteLine(string.Format("Message: {0}", message));
            // Handlers run synchronously on whichever thread calls this, including the timer
            // thread when GeneralTimeout fires.
            if (Message != null)
            {
                Message(this, new MessageEventArgs(message));
            }
        }

        /// <summary>
        /// Raises Complete Event 
        /// </summary>
        protected void OnComplete()
        {
            DebugWriteLine("OnComplete");
            if (Complete != null)
            {
                Complete(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises Error Event 
        /// </summary>
        /// <param name="result">Error code</param>
        /// <param name="message">Message</param>
        protected void OnError(Result result, string message)
        {
            DebugWriteLine(string.Format("OnError: {0} {1}", result, message));
            if (Error != null)
            {
                Error(this, new ErrorEventArgs(result, message));
            }
        }

        /// <summary>
        /// Raises Block Complete Event
        /// </summary>
        /// <param name="blockNumber">Block Number</param>
        /// <param name="bytesTransferred">Bytes transferred</param>
        /// <param name="bytesThisBlock">Bytes Tranffered this packet</param>
        /// <param name="totalBlocks">Total blocks to be sent</param>
        /// <param name="totalBytes">Total bytes to send</param>
        protected void OnBlockComplete(int blockNumber, int bytesTransferred, int bytesThisBlock, int totalBlocks, int totalBytes)
        {
            if (BlockComplete != null)
            {
                BlockComplete(this, new BlockCompleteEventArgs(blockNumber, bytesTransferred, bytesThisBlock, totalBlocks, totalBytes));
            }
        }

        /// <summary>
        /// Stop Current Timer
        /// </summary>
        protected void StopTimer()
        {
            // Safe to call repeatedly; a second call finds timer null and does nothing.
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Start Timeout Timer
        /// </summary>
        /// <param name="callBack">Call back if not stoped</param>
        /// <param name="dueTime">Delay</param>
        protected void StartTimer(TimerCallback callBack, int dueTime)
        {
            // safety net in case StopTimer was not called
            if (timer != null)
            {
                DebugWriteLine("StopTimer not called!!!");
                timer.Dispose();
                timer = null;
            }
            // The callback receives this client as its state argument. Only one timer exists at a
            // time, so a new StartTimer replaces the pending timeout.
            timer = new Timer(callBack, this, dueTime, -1); // -1 fires only once 
        }

        /// <summary>
        /// General Timeout
        /// </summary>
        /// <param name="sender">Event sender</param>
        protected void GeneralTimeout(object sender)
        {
            DebugWriteLine("GeneralTimeout");
            // Only reports the timeout; it neither retries nor sets the stop flag.
            this.OnError(Result.Error, "General Timeout");
        }

        /// <summary>
        /// Create Transaction Buffer
        /// </summary>
        /// <returns>A byte array used when sending the packet</returns>
        protected byte[] CreateBuffer()
        {
            // Allocates a new array on each call, sized by MaxPayloadSize at that moment and
            // without the 4-byte data header. Call it after DecodeOptions so a negotiated blksize
            // is used.
            buffer = new byte[MaxPayloadSize];
            return buffer;
        }

        /// <summary>
        /// Get the buffer
        /// </summary>
        /// <returns>Buffer</returns>
        protected byte[] GetBuffer()
        {
            // Returns the array from the last CreateBuffer call, or null if CreateBuffer has not
            // run.
            return buffer;
        }

        /// <summary>
        /// Gets a value indicating whether Closing transfer
        /// </summary>
        protected bool IsClosing
        {
            // Set to true in Dispose just before the socket is closed, and never reset.
            get;
            private set;
        }

        /// <summary>
        ///  Gets or sets Block number
        /// </summary>
        protected int BlockNumber
        {
            get { return blockNumber; }
            set { blockNumber = value; }
        }

        /// <summary>
        /// Gets or sets Bytes transferred
        /// </summary>
        protected int BytesTransferred
        {
            get { return bytesTransferred; }
            set { bytesTransferred = value; }
        }

        /// <summary>
        ///  Gets Udp socket
        /// </summary>
        protected UdpClient UdpSocket
        {
            get { return udpSocket; }
        }

        /// <summary>
        /// Gets or sets Total Blocks
        /// </summary>
        protected int TotalBlocks
        {
            get { return totalBlocks; }
            set { totalBlocks = value; }
        }

        /// <summary>
        /// Gets or sets Total Bytes
        /// </summary>
        protected int TotalBytes
        {
            get { return totalBytes; }
            set { totalBytes = value; }
        }

        /// <summary>
        /// Gets or sets Retries
        /// </summary>
        public int RetryCount
        {
            // This is the remaining count. Setting DefaultRetries does not change it until
            // ResetRetryCount runs.
            get { return retryCount; }
            set { retryCount = value; }
        }

        /// <summary>
        /// Gets or sets Default Retries
        /// </summary>
        public int DefaultRetries
        {
            get { return DefaultRetryCount; }
            set { DefaultRetryCount = value; }
        }

        /// <summary>
        /// Gets or sets Connection Timeout
        /// </summary>
        public int ConnectTimeout
        {
            get { return connectTimeoutDelay; }
            set { connectTimeoutDelay = value; }
        }

        /// <summary>
        /// Gets or sets Block Timeout
        /// </summary>
        public int BlockTimeout
        {
            get { return blockTimeoutDelay; }
            set { blockTimeoutDelay = value; }
        }

        /// <summary>
        ///  Reset Retry count
        /// </summary>
        protected void ResetRetryCount()
        {
            retryCount = DefaultRetryCount;
        }

        /// <summary>
        ///  Gets Transfer attempt aborted ?
        /// </summary>
        protected bool StopTransfer
        {
            get { return stopTransfer; }
        }

        /// <summary>
        /// IDisposable
        /// </summary>
        /// <param name="disposing">Disposing ?</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (udpSocket != null)
                {
                    // Set before Close so that it is already true when closing the socket
                    // interrupts a pending receive.
                    IsClosing = true;
                    udpSocket.Close();
                    udpSocket = null;
                }

                StopTimer();

                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        /// <summary>
        /// IDisposable
        /// </summary>
        public void Dispose()
        {
            // Repeat calls do nothing further, because the socket and timer are nulled on the
            // first pass.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
