using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace Draberia.ProgramUpdater
{
    /// <summary>
    /// Singleton that writes debug lines to DebugConsole and, once a telnet client has negotiated,
    /// to that client too.
    /// </summary>
    public sealed class TelnetDebugServer
    {
        private Socket mTelnetServer = null;
        private byte[] mInBuffer = new byte[1024];
        private bool mTelnetClientConnected;
        private enum Commands
        {
            SE = 240,	 // End of subnegotiation parameters.
            NOP = 241,	 // No operation.
            DM = 242,	 // Data mark. Indicates the position of a Synch event within the data stream.  This should always be accompanied by a TCP urgent notification.
            BRK = 243,	// Break. Indicates that the "break" or "attention" key was hit
            IP = 244,	// Suspend, interrupt or abort the processes to which the NVT is connected
            AO = 245,	// Abort output. Allows current process to run to completion but does not send its output to the user.
            AYT = 246,	// Are You There. Send back visible (non-debugging) evidence that the AYT was received.
            EC = 247,	// Erase Character. The receiver should delete the last preceeding undeleted character from the data stream.
            EL = 248,	// Erase Line. Delete characters from the data stream back to but not including the previous CRLF.
            GA = 249,	 // Go ahead. Used in half-duplex mode to indicate that the other may begin transmitting
            SB = 250,	 // Subnegotiation of the indicated option follows
            WILL = 251,	 // Indicates the desire to begin performing, or confirmation that you are now performing, the indicated option
            WONT = 252,	 // Refuses to perform, or continue performing, the indicated option
            DO = 253,	 // Indicates the request that the other party perform, or confirmation that you are expecting the other party to perform, the indicated option
            DONT = 254,	 // Demands that the other party stop performing, or confirmation that you are no longer expecting the other party to perform, the indicated option
            IAC = 255	 // Interpret as Command Byte preceding all negotiation sequences

        }
        private enum Options
        {
            Echo = 1,			//http://www.iana.org/assignments/telnet-options 
            SuppressGoAhead = 3,
            Status = 5,
            TimingMark = 6,
            TerminalType = 24,
            WindowSize = 31,
            TerminalSpeed = 32,
            RemoteFlowControl = 33,
            LineMode = 34,
            EnivoVaribales = 36
        }      

        private TelnetDebugServer()
        {
            mTelnetClientConnected = false;
        }

        public static TelnetDebugServer Instance
        {
            get
            {
                return Nested.instance;
            }
        }
        public void Initialise(IPAddress Address, int Port)
        {
            // Only the first call creates the socket. Later calls do nothing while mTelnetServer
            // is set.
            if (null == mTelnetServer)
            {
                try
                {
                    mTelnetServer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    IPEndPoint ipLocal = new IPEndPoint(Address, Port);
                    mTelnetServer.Bind(ipLocal);
                    mTelnetServer.Listen(10);
                    // AcceptConnection starts the next accept, so a later client takes over from
                    // the one before.
                    mTelnetServer.BeginAccept(new AsyncCallback(this.AcceptConnection), this.mTelnetServer);
                }
                catch (SocketException se)
                {
                    string mess = string.Format("Port settings conflict. Run 'Win7NetworkCompatibility.bat' to fix.{0}{1}", Environment.NewLine, se.Message);
                    MessageBox.Show(mess, "Draberia Telnet Socket Exception");
                }
            }
        }
        public void Clear()
        {
            DebugConsole.Instance.Clear();
        }
        public void WriteLine(string Line)
        {

            DebugConsole.Instance.WriteLine(Line);

            // Until negotiation has happened, lines go to DebugConsole only.
            if (mTelnetClientConnected)
            {
                try
                {
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    byte[] msg = encoding.GetBytes(Line);
                    // ASCIIEncoding gives one byte per character, so Line.Length equals the byte
                    // count.
                    mTelnetServer.BeginSend(msg, 0, Line.Length, SocketFlags.None, new AsyncCallback(this.SendData), mTelnetServer);
                    // Every line is followed by CR LF, sent as a second, separate send.
                    byte[] newLineChar = { 13, 10};
                    mTelnetServer.BeginSend(newLineChar, 0, 2, SocketFlags.None, new AsyncCallback(this.SendData), mTelnetServer);

                }
                catch (SocketException se)
                {
                }
            }
        }
        private void AcceptConnection(IAsyncResult iar)
        {

            try
            {
                Socket listener = (Socket)iar.AsyncState;
                // The accepted client socket replaces the listening socket. All later sends and
                // receives go to this client.
                mTelnetServer = listener.EndAccept(iar);
                listener.BeginAccept(new AsyncCallback(this.AcceptConnection), listener);
                // The first read is capped at 21 bytes.
                mTelnetServer.BeginReceive(this.mInBuffer, 0, 21, SocketFlags.None, new AsyncCallback(this.ReceiveData), mTelnetServer);
            }
            catch (SocketException se)
            {
            }            
        }

        private void ReceiveData(IAsyncResult iar)
        {
            try
            {
                Socket remote = (Socket)iar.AsyncState;
                int recv = remote.EndReceive(iar);
                if (recv == 0)
                {
                    // The client closed the connection: receive no more.
                    return;
                }

                // Only a chunk that starts with IAC gets a reply. Any other input is read and
                // discarded. Each such chunk sends the welcome line again.
                if (((int)Commands.IAC) == mInBuffer[0])
                {
                    SendTelnetReply(recv);
                    mTelnetClientConnected = true;
                    WriteLine("Welcome to the custard telnet interface\r\n");
                }

                mTelnetServer.BeginReceive(this.mInBuffer, 0, 1024, SocketFlags.None, new AsyncCallback(this.ReceiveData), mTelnetServer);

            }
            catch (SocketException se)
            {
            }

        }

        private void SendTelnetReply(int CommandSize)
        {
            // Treats the received bytes as 3-byte groups: IAC, verb, option. Bytes left over after
            // the last full group are sent back unchanged, because the send uses CommandSize. For
            // example, 21 bytes give 7 groups, and 22 bytes give 7 groups plus one byte echoed
            // back.
            int numOfCommands = CommandSize/3;
 
            for (int i = 0; i < numOfCommands; i++)
            {
                int reply = i*3;
                // Agrees by flipping WILL to DO and DO to WILL. The switch below then refuses Echo,
                // LineMode and WindowSize instead: DONT to WILL or WONT, WONT to DO or DONT. For
                // other options WONT and DONT are left as received.
                if (((int)Commands.WILL) == mInBuffer[reply+1])
                {
                    mInBuffer[reply+1] = (int)Commands.DO;
                }
                else if (((int)Commands.DO) == mInBuffer[reply+1])
                {
                    mInBuffer[reply+1] = (int)Commands.WILL;
                }
                byte refusal = (byte)(((int)Commands.DO) == mInBuffer[reply+1] || ((int)Commands.WONT) == mInBuffer[reply+1] ? Commands.DONT : Commands.WONT);
                Options option = (Options)mInBuffer[reply+2];
                switch (option)
                {
                    case Options.EnivoVaribales:
                        break;
                    case Options.Echo:
                        mInBuffer[reply+1] = refusal;
                        break;
                    case Options.LineMode:
                        mInBuffer[reply+1] = refusal;
                        break;
                    case Options.RemoteFlowControl:
                        break;
                    case Options.Status:
                        break;
                    case Options.SuppressGoAhead:
                        break;
                    case Options.TerminalSpeed:
                        break;
                    case Options.TerminalType:
                        break;
                    case Options.TimingMark:
                        break;
                    case Options.WindowSize:
                        mInBuffer[reply+1] = refusal;
                        break;
                    default:
                        break;
                }
            }
            try
            {
                // The reply is built in place in mInBuffer and sent from a copy, since the next
                // receive fills mInBuffer again.
                byte[] replyBytes = new byte[CommandSize];
                Array.Copy(this.mInBuffer, replyBytes, CommandSize);
                mTelnetServer.BeginSend(replyBytes, 0, CommandSize, SocketFlags.None, new AsyncCallback(this.SendData), mTelnetServer);
            }
            catch (SocketException se)
            {
            }
        }
        private void SendData(IAsyncResult iar)
        {
            try
            {
                Socket remote = (Socket)iar.AsyncState;
                remote.EndSend(iar);
            }
           catch (SocketException se)
            {
            }
        }
        class Nested
        {
            /// <summary>
            /// An explicit static constructor makes the instance get created on the first access to
            /// Instance.
            /// </summary>
            static Nested()
            {}

            internal static readonly TelnetDebugServer instance = new TelnetDebugServer();
        }      
    }       
}
