/*
 * Shows a telnet session with a device in a window. On load it connects asynchronously to
 * ConnectAddress and ConnectPort, so both must be set before the form is shown. Once connected, it
 * sends a fixed 21-byte sequence and starts a chain of receives, each started only after the
 * previous one is handled, that appends incoming text to DebugOut. Each key typed into DebugOut is
 * sent as one byte. The socket callbacks run off the UI thread, so text and title updates go
 * through Invoke. Closing the form disconnects and closes the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace Draberia.ProgramUpdater
{
    public partial class TelnetDebugForm : Form
    {
        /// <summary>
        /// IPAddress.Parse throws on a string that is not an address, leaving the previous target
        /// unchanged.
        /// </summary>
        public string ConnectAddress { set { mTargetIp = IPAddress.Parse(value); } get { return mTargetIp.ToString(); } }
        public int ConnectPort { set { mTargetPort = value; } }

        private IPAddress mTargetIp;
        private int mTargetPort;
        private Socket mTelnetClient = null;
        /// <summary>
        /// Reused by every receive; only one receive is pending at a time, because the next one is
        /// started after the current data has been handled.
        /// </summary>
        private byte[] mInBuffer = new byte[1024];
        private byte[] mOutBuffer = new byte[1024];
        /// <summary>
        /// Filled in the constructor and sent unchanged by Connected once the connection is up.
        /// </summary>
        private byte[] mConnectionInstructions = new byte[21];
        /// <summary>
        /// Form size at the last resize, used to grow or shrink DebugOut by the same amount.
        /// </summary>
        private Size mOldSize = new Size();
        
        /// <summary>
        /// Lets OutputText and SetWindowTitle call themselves back on the UI thread through Invoke.
        /// </summary>
        private delegate void OutputDelegate(string Output);
        private OutputDelegate mOutputDelegate;
        private OutputDelegate mTitleDelegate;
                
        public TelnetDebugForm()
        {
            InitializeComponent();
            // The target used unless ConnectAddress and ConnectPort are set before the form loads;
            // 23 is the standard telnet port.
            mTargetIp = IPAddress.Parse("203.0.113.0");//Dummy default
            mTargetPort = 23; //Default
            mConnectionInstructions[0] = 255;
            mConnectionInstructions[1] = 251;
            mConnectionInstructions[2] = 31;
            mConnectionInstructions[3] = 255;
            mConnectionInstructions[4] = 251;
            mConnectionInstructions[5] = 32;
            mConnectionInstructions[6] = 255;
            mConnectionInstructions[7] = 251;
            mConnectionInstructions[8] = 24;
            mConnectionInstructions[9] = 255;
            mConnectionInstructions[10] = 251;
            mConnectionInstructions[11] = 39;
            mConnectionInstructions[12] = 255;
            mConnectionInstructions[13] = 253;
            mConnectionInstructions[14] = 1;
            mConnectionInstructions[15] = 255;
            mConnectionInstructions[16] = 251;
            mConnectionInstructions[17] = 3;
            mConnectionInstructions[18] = 255;
            mConnectionInstructions[19] = 253;
            mConnectionInstructions[20] = 3;

            mOutputDelegate = new OutputDelegate(OutputText);
            mTitleDelegate = new OutputDelegate(SetWindowTitle);
        }
        private void TelnetDebugForm_Load(object sender, EventArgs e)
        {
            mOldSize = this.Size;
            // A new socket is made on each load; BeginConnect returns at once, and Connected runs
            // later on a worker thread.
            mTelnetClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                mTelnetClient.BeginConnect(mTargetIp, mTargetPort, new AsyncCallback(Connected), mTelnetClient);
            }
            catch (SocketException se)
            {
                // A connect failure is shown only in the title bar; nothing retries.
                SetWindowTitle("Error Connecting to " + mTargetIp.ToString());
            }
        }
        private void Connected(IAsyncResult iar)
        {
            // The socket passed as state is the same one made in the Load handler.
            mTelnetClient = (Socket)iar.AsyncState;
            try
            {
                mTelnetClient.EndConnect(iar);
                SetWindowTitle("Connected to " + mTargetIp.ToString());
                // The 21 must match the length of mConnectionInstructions. These bytes are sent
                // before the first receive is started.
                mTelnetClient.BeginSend(this.mConnectionInstructions, 0, 21, SocketFlags.None, new AsyncCallback(SendData), mTelnetClient);
                mTelnetClient.BeginReceive(this.mInBuffer, 0, 1024, SocketFlags.None, new AsyncCallback(ReceiveData), mTelnetClient);
            }
            catch (SocketException se)
            {
                SetWindowTitle("Error Connecting to " + mTargetIp.ToString());
            }
        }
        private void ReceiveData(IAsyncResult iar)
        {
            try
            {
                Socket localSocket = (Socket)iar.AsyncState;
                int recvBytes = localSocket.EndReceive(iar);
                if (recvBytes == 0)
                {
                    // The device closed the connection: receive no more.
                    return;
                }

                // A chunk whose first byte is 255 is not shown at all, including any text that
                // follows it in the same chunk.
                if (255 != mInBuffer[0])
                {
                    // Only the recvBytes bytes actually received are decoded, so older data left
                    // in the buffer is not shown.
                    string stringData = System.Text.Encoding.ASCII.GetString(mInBuffer, 0, recvBytes);
                    OutputText(stringData);
                }
                mTelnetClient.BeginReceive(this.mInBuffer, 0, 1024, SocketFlags.None, new AsyncCallback(ReceiveData), mTelnetClient);

            }
           catch (SocketException se)
            {
            }
            catch (InvalidOperationException)
            {
                // The form, and with it the socket, was closed while this receive was pending.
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

        private void DebugOut_KeyPress(object sender, KeyPressEventArgs e)
        {
            // KeyChar is cut to its low 8 bits. Each keypress sends its byte from an array of its
            // own, so a quick next key cannot overwrite one still being sent.
            byte[] outByte = { (byte)e.KeyChar };

            try
            {
                mTelnetClient.BeginSend(outByte, 0, 1, SocketFlags.None, new AsyncCallback(SendData), mTelnetClient);
            }
            catch (SocketException se)
            {
            }
        }
        private void TelnetDebugForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // Passing false means the socket cannot be reused; Disconnected then closes it.
                mTelnetClient.BeginDisconnect(false, new System.AsyncCallback(Disconnected), mTelnetClient);
             }
             catch (SocketException se)
             {
             }      
        }
        private void Disconnected(IAsyncResult iar)
        {
            mTelnetClient = (Socket)iar.AsyncState;
            try
            {
                mTelnetClient.EndDisconnect(iar);
             }
             catch (SocketException se)
             {
             }
            // Runs even when EndDisconnect threw a SocketException, so the socket is always closed
            // here.
            mTelnetClient.Close();
        }
        private void OutputText(string Text)
        {
            if (this.InvokeRequired)
            {
                // Invoke waits until the UI thread has run this method again, where InvokeRequired
                // is false and the text is applied.
                DebugOut.Invoke(mOutputDelegate, Text);
            }
            else
            {
                // Collapses "\n\r" pairs, e.g. "a\n\rb" becomes "a\nb"; "\r\n" is left as it is.
                Text = Text.Replace("\n\r", "\n");
                this.DebugOut.Text += Text;
                // Moves the caret to the end, after the text just appended.
                this.DebugOut.SelectionStart = this.DebugOut.Text.Length;
            }
        }
        private void SetWindowTitle(string Title)
        {
            if (this.InvokeRequired)
            {
                // Same marshalling as OutputText, for the title bar.
                this.Invoke(mTitleDelegate, Title);
            }
            else
            {
                this.Text = Title;
            }
        }

        private void TelnetDebugForm_Resize(object sender, EventArgs e)
        {
            Size newSize = this.Size;
            Size newTextArea = this.DebugOut.Size;
            // The text area follows the form's change in size; e.g. a form going from 769×585 to
            // 869×635 makes DebugOut 100 wider and 50 taller.
            newTextArea.Width += newSize.Width - mOldSize.Width;
            newTextArea.Height += newSize.Height - mOldSize.Height;
            // Saved so the next resize measures its change from this size.
            mOldSize = newSize;
            this.DebugOut.Size = newTextArea;
        }

        private void pbClear_Click(object sender, EventArgs e)
        {
            // Clears only what is displayed; the connection stays open.
            this.DebugOut.Text = "";
        }
    }       
}
