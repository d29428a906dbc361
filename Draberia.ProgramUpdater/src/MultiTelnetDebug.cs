/*
 * Opens one telnet-style TCP session per configured address and shows each session in its own tab,
 * with a list of received lines and an input box for sending commands. Load builds each tab and
 * starts an asynchronous connect. Connected sends a fixed 21-byte block and starts a receive loop,
 * and ReceiveData hands each line to OutputText, which moves to the UI thread before adding a row.
 * The same TelnetSocketInfo is placed in the Tag of each tab's page, list and text box, so every
 * handler can find its session from the control that raised the event. Capture menu items send
 * received lines to per-endpoint text files, either alongside the list or instead of it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Draberia.Collections;
using Console = System.Console;
using System.Diagnostics;

namespace Draberia.ProgramUpdater
{
    /// <summary>
    /// Session record for one tab. It holds the socket, the endpoint, the receive buffer, the list
    /// view, the row counter and an optional capture writer.
    /// </summary>
    internal class TelnetSocketInfo : IDisposable
    {
        /// <summary>
        /// Every read on this socket reuses this buffer, so its 1024-byte size must match the count
        /// passed to each BeginReceive.
        /// </summary>
        private byte[] mBuffer = new byte[1024];
        private Socket mSocket;
        private IPEndPoint mEndPoint;
        private ListViewNF mBox;

        public Socket Socket
        {
            get { return mSocket; }
        }

        public IPEndPoint IPEndPoint
        {
            get { return mEndPoint; }
        }

        public byte[] Buffer
        {
            get { return mBuffer; }
        }

        public ListViewNF ListView
        {
            get { return mBox; }
        }

        /// <summary>
        /// Value shown in the "#" column. OutputText reads it and then increments it, so the first
        /// row of a tab is numbered 0.
        /// </summary>
        public int EventCounter { get; set; }

        /// <summary>
        /// Capture file for this session, or null when no capture is running. It is opened by Start
        /// Capture and closed by Stop Capture, by form closing or by Dispose.
        /// </summary>
        public StreamWriter TextWriter
        {
            get;
            set;
        }

        public TelnetSocketInfo(Socket socket, IPEndPoint endpoint, ListViewNF Box)
        {
            mSocket = socket;
            mEndPoint = endpoint;
            mBox = Box;
            EventCounter = 0;
        }
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the socket, the list view and the writer, setting each to null so a second call
        /// does nothing. The finalizer passes false and touches none of them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mSocket != null)
                {
                    mSocket.Close();
                    mSocket = null;
                }
                if (mBox != null)
                {
                    mBox.Dispose();
                    mBox = null;
                }
                if (TextWriter != null)
                {
                    TextWriter.Dispose();
                    TextWriter = null;
                }
            }
        }

        ~TelnetSocketInfo()
        {
            Dispose(false);
        }
        #endregion
    }

    /// <summary>
    /// List view with double buffering turned on and background erasing filtered out, which reduces
    /// redraw flicker while rows are appended quickly.
    /// </summary>
    internal class ListViewNF : ListView
    {

        public ListViewNF()
        {
            //Activate double buffering
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            
            //Enable the OnNotifyMessage event so messages can be filtered:
            this.SetStyle(ControlStyles.EnableNotifyMessage, true);
        }

        protected override void OnNotifyMessage(Message m)
        {
            //Filter out the WM_ERASEBKGND message
            if (m.Msg != 0x14)
            {
                base.OnNotifyMessage(m);
            }
        }
    }

    public class MultiTelnetDebug : Form
    {
        #region Start Capture into Blind

        /// <summary>
        /// Each pair is an IP literal and a port. The list must be assigned before the form loads,
        /// because Load loops over it without a null check.
        /// </summary>
        public List<KeyValuePair<string, int>> AddressList
        {
            get { return mAddressList; }
            set { mAddressList = value; }
        }
        private List<KeyValuePair<string, int>> mAddressList;
        /// <summary>
        /// Fixed block that Connected sends once per connection, filled in the constructor.
        /// </summary>
        private byte[] mConnectionInstructions = new byte[21];
        private Size mOldSize;
        private delegate void OutputDelegate(string Output, TelnetSocketInfo Info);
        /// <summary>
        /// Form-wide switch. When it is false, OutputText still writes to any capture file but adds
        /// no rows to any list. Blind capture clears it; Load and Stop Capture set it.
        /// </summary>
        private bool mOutputToListView;
        #endregion

        /// <summary>
        /// One history shared by the input boxes of all tabs, so a line entered in one tab can be
        /// recalled in any other.
        /// </summary>
        private CircularBuffer<string> mHistory;
        /// <summary>
        /// Bound to OutputText so that Invoke can run it again on the UI thread.
        /// </summary>
        private OutputDelegate mOutputDelegate;

        private char[] mWhiteSpaceDelimiters;

        private IContainer components = null;
        private TabControl tbControl;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem startCaptureToolStripMenuItem;
        private ToolStripMenuItem stopCaptureToolStripMenuItem;
        private ToolStripMenuItem startCaptureBlindToolStripMenuItem;
        private ToolStripMenuItem saveCurrentAsToolStripMenuItem;


        public MultiTelnetDebug()
        {
            mWhiteSpaceDelimiters = new char[]
                                        {
                                            '\u0009', // TAB
                                            '\u000A', // NEW LINE  
                                            '\u000B',
                                            '\u000C',
                                            '\u000D',
                                            '\u0020',
                                            '\u00A0', '\u2000', '\u2001', '\u2002', '\u2003', '\u2004', '\u2005',
                                            '\u2006', '\u2007', '\u2008', '\u2009', '\u200A', '\u200B', '\u3000', '\uFEFF'
                                        };
            InitializeComponent();
            // Seven three-byte groups at offsets 0, 3, …, 18. The array length must stay 21,
            // because Connected sends exactly that count.
            mConnectionInstructions[0] = 0xFF;
            mConnectionInstructions[1] = 0xFB;
            mConnectionInstructions[2] = 0x1F;


            mConnectionInstructions[3] = 0xFF;
            mConnectionInstructions[4] = 0xFB;
            mConnectionInstructions[5] = 0x20;


            mConnectionInstructions[6] = 0xFF;
            mConnectionInstructions[7] = 0xFB;
            mConnectionInstructions[8] = 0x18;


            mConnectionInstructions[9] = 0xFF;
            mConnectionInstructions[10] = 0xFB;
            mConnectionInstructions[11] = 0x27;


            mConnectionInstructions[12] = 0xFF;
            mConnectionInstructions[13] = 0xFD;
            mConnectionInstructions[14] = 0x01;


            mConnectionInstructions[15] = 0xFF;
            mConnectionInstructions[16] = 0xFB;
            mConnectionInstructions[17] = 0x03;

            mConnectionInstructions[18] = 0xFF;
            mConnectionInstructions[19] = 0xFD;
            mConnectionInstructions[20] = 0x03;


            


            mOutputDelegate = OutputText;
            // Capacity of five entries. How the buffer behaves on insert and scrolling is set by
            // CircularBuffer and its option.
            mHistory = new CircularBuffer<string>(5, CircularBuffer<string>.Options.StopAtInsert);
        }

        /// <summary>
        /// Builds one tab per address and starts its connect. The list is added to the page before
        /// the text box because Resize and Save read Controls[0] as the list and Controls[1] as the
        /// box.
        /// </summary>
        private void MultiTelnetDebug_Load(object sender, EventArgs e)
        {
            mOutputToListView = true;
            foreach (KeyValuePair<string, int> Ip in mAddressList)
            {
                string Addr = Ip.Key;
                int PortNum = Ip.Value;

                TabPage page = new TabPage();
                page.Text = string.Format("{0}",Addr);
                ListViewNF box = new ListViewNF();
                box.BackColor = Color.MediumAquamarine;
                box.View = View.Details;
                box.Columns.Add("Event", "#", 50);
                box.Columns.Add("TimeStamps", "Time", 100);
                box.Columns.Add("Debug", "Output", 500);
                TextBox tb = new TextBox();
                tbControl.Location = new Point(10, 30);
                // Every iteration assigns the same values. For a form 851 by 427, the tab control
                // is 831 by 357, each list is 811 by 297, and the input box sits at y 307.
                tbControl.Size = new Size(Width - 20, Height - 70);
                box.Location = new Point(10, 10);
                box.Size = new Size(tbControl.Width - 20, tbControl.Height - 60);
                tb.Location = new Point(10, tbControl.Height - 50);
                tb.Size = new Size(tbControl.Width - 20, 20);
                tb.KeyPress += DebugOut_KeyPress;
                tb.KeyUp += HistoryScroller;
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // IPAddress.Parse accepts only literal addresses, so host names in AddressList are
                // not resolved.
                IPEndPoint endpoint = new IPEndPoint(IPAddress.Parse(Addr), PortNum);
                TelnetSocketInfo Info = new TelnetSocketInfo(socket, endpoint, box);
                box.Tag = Info;
                tb.Tag = Info;
                page.Tag = Info;
                
                try
                {
                    // The connect completes later on a pool thread in Connected. The page is added
                    // whatever the outcome, so an unreachable address still gets a tab.
                    socket.BeginConnect(IPAddress.Parse(Addr), PortNum, Connected, Info);
                }
                catch (SocketException)
                {
                    // Only failures raised while starting the connect reach this handler. Later
                    // failures appear in Connected's EndConnect.
                    TelnetDebugServer.Instance.WriteLine("It all went wrong in the socket connect");
                }

                page.Controls.Add(box);
                page.Controls.Add(tb);
                tbControl.TabPages.Add(page);                
            }
            mOldSize = Size;              
        }




        /// <summary>
        /// Finishes the connect, sends the fixed block and arms the first read. Any SocketException
        /// leaves the tab idle and shows nothing.
        /// </summary>
        private void Connected(IAsyncResult iar)
        {
            TelnetSocketInfo Info = (TelnetSocketInfo) iar.AsyncState;
            try
            {
                Info.Socket.EndConnect(iar);
                // The count 21 must match the length of mConnectionInstructions. The block is sent
                // once, just before the first read.
                Info.Socket.BeginSend(mConnectionInstructions, 0, 21, SocketFlags.None, SendData, Info);
                Info.Socket.BeginReceive(Info.Buffer, 0, 1024, SocketFlags.None, ReceiveData, Info);
            }
            catch (SocketException)
            {                
            }
        }

        /// <summary>
        /// Each completed read shows its lines and then re-arms a read into the same buffer. This
        /// loop ends on a zero-byte read, a SocketException, or when the socket no longer reports
        /// Connected; in that last case EndReceive is not called.
        /// </summary>
        private void ReceiveData(IAsyncResult iar)
        {
            try
            {
                TelnetSocketInfo Info = (TelnetSocketInfo)iar.AsyncState;
                if (Info.Socket.Connected)
                {
                    int BytesRead = Info.Socket.EndReceive(iar);
                    if (BytesRead == 0)
                    {
                        //Remote end closed the connection
                        return;
                    }
                    // A chunk whose first byte is 0xFF is not displayed at all, including any text
                    // after that byte, but the next read is still armed.
                    if (0xFF != Info.Buffer[0])
                    {
                        string Line = Encoding.ASCII.GetString(Info.Buffer, 0, BytesRead);
                        string[] Lines;//Sometimes we received 2 entries we need to separate them
                        // For example, "boot ok\r\nready\r\n" splits into "boot ok\r", "ready\r"
                        // and "". Trimming gives "boot ok" and "ready", and the empty string is
                        // skipped. A line split across two reads appears as two rows.
                        Lines = Line.Split('\n');
                        foreach (string TmpLine in Lines)
                        {
                            string Text = TmpLine.Trim(mWhiteSpaceDelimiters);
                            if (Text.Length > 0)
                            {
                                // Runs on a pool thread. OutputText's Invoke blocks until the row
                                // is added, so the next read is not armed until then.
                                OutputText(Text, Info);
                            }
                        }
                    }
                    // Re-arming only after decoding ensures the buffer is not overwritten while it
                    // is still being read.
                    Info.Socket.BeginReceive(Info.Buffer, 0, 1024, SocketFlags.None, ReceiveData, Info);
                }
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>
        /// Completes every send: the fixed block, each character and the final Return. Send errors
        /// are ignored.
        /// </summary>
        private void SendData(IAsyncResult iar)
        {
            try
            {
                TelnetSocketInfo Info = (TelnetSocketInfo) iar.AsyncState;
                Info.Socket.EndSend(iar);
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>
        /// On KeyUp, Up and Down replace the box text with an entry from the shared history. All
        /// other keys are ignored.
        /// </summary>
        private void HistoryScroller(object sender, KeyEventArgs e)
        {
            TextBox Tb = sender as TextBox;
            if (null != Tb)
            {
                if (Keys.Up == e.KeyData)
                {
                    Console.WriteLine("Previous");
                    Tb.Text = mHistory.GetPrevious();
                }
                else if (Keys.Down == e.KeyData)
                {
                    Console.WriteLine("Next");
                    Tb.Text = mHistory.GetNext();
                    Console.WriteLine(Text);
                }
            }
        }

        /// <summary>
        /// On Enter (0x0D), the line is echoed into this tab's list, stored in the history and
        /// sent, and only then is the box cleared. Clearing must come last because the earlier
        /// steps read Tb.Text.
        /// </summary>
        private void DebugOut_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox Tb = sender as TextBox;
            if (null != Tb)
            {
                TelnetSocketInfo Info = Tb.Tag as TelnetSocketInfo;
                if (null != Info)
                {
                    if (0x0D == e.KeyChar)
                    {
                        OutputText(Tb.Text, Info);
                        //Store History
                        mHistory.AddItem(Tb.Text);
                        SendTextLine(Tb.Text, Info);
                        Tb.Text = "";
                    }
                }
            }
        }

        /// <summary>
        /// Sends each character as its own one-byte send with a 10 ms pause, then a single 0x0D.
        /// This runs on the UI thread from KeyPress, so a 20-character line holds the UI for about
        /// 200 ms.
        /// </summary>
        private void SendTextLine(String Command, TelnetSocketInfo Info)
        {
            try
            {
                TelnetDebugServer.Instance.WriteLine("SendTextLine");
                foreach (char Chr in Command)
                {
                    // The (byte) cast keeps only the low 8 bits, so characters above U+00FF are
                    // not sent as typed. Each byte has its own array: Info.Buffer is the receive
                    // buffer.
                    byte[] CharByte = { (byte)Chr };
                    TelnetDebugServer.Instance.WriteLine(string.Format("Send Char {0}", Chr));
                    // Connected is checked per character. If the link drops mid-line, the
                    // remaining characters are skipped but the loop and its pauses continue.
                    if (Info.Socket.Connected == true)
                    {
                        Info.Socket.BeginSend(CharByte, 0, 1, SocketFlags.None, SendData, Info);
                    }
                    System.Threading.Thread.Sleep(10);
                }

                TelnetDebugServer.Instance.WriteLine("Send Return");
                byte[] Return = { 0x0D };//Return
                if (Info.Socket.Connected == true)
                {
                    Info.Socket.BeginSend(Return, 0, 1, SocketFlags.None, SendData, Info);
                }
            }
            catch (SocketException)
            {
            }
        }
        #region UI Updaters
        /// <summary>
        /// Output to the output window
        /// </summary>
        private void OutputText(string Text, TelnetSocketInfo Info)
        {           
            if (InvokeRequired)
            {
                // Socket callbacks arrive on pool threads. Invoke runs the same method again on
                // the UI thread and waits for it to finish. The form is asked, not the list: the
                // list of a tab not yet shown has no handle, and then claims no Invoke is needed.
                Invoke(mOutputDelegate, Text, Info);
                return;
            }
            
            DateTime Now = DateTime.Now;
            // If the counter is 3, the row is labelled "3" and the counter becomes 4.
            string Event = (Info.EventCounter++).ToString();
            string TimeStr = Now.ToLongTimeString();
            if (Info.TextWriter != null)
            {
                // Capture line format is "event time text", for example "3 10:15:02 ready". It is
                // written whether or not rows are shown.
                Info.TextWriter.WriteLine(string.Format("{0} {1} {2}", Event, TimeStr, Text));
            }//write to txt file
            if(mOutputToListView)
            {   
                ListViewItem Item = new ListViewItem(Event);
                Item.SubItems.Add(TimeStr);
                Item.SubItems.Add(Text);
                Info.ListView.Items.Add(Item);
                // Scrolls so the newest row is in view.
                Info.ListView.EnsureVisible(Info.ListView.Items.Count - 1);
            }
            
        }
        #endregion

        /// <summary>
        /// Applies the same offsets as Load, relying on the list and box order that Load
        /// established. Only sizes and the box position change; the tab control's location is not
        /// reset.
        /// </summary>
        private void MultiTelnetDebug_Resize(object sender, EventArgs e)
        {
            tbControl.Size = new Size(Width - 20, Height - 70);
            foreach (TabPage TabCtrl in tbControl.TabPages)
            {
                ListView Box = TabCtrl.Controls[0] as ListView;
                TextBox Tb = TabCtrl.Controls[1] as TextBox;
                 
                Box.Size = new Size(tbControl.Width - 20, tbControl.Height - 60);
                Tb.Location = new Point(10, tbControl.Height - 50);
                Tb.Size = new Size(tbControl.Width - 20, 20);           
            }            
        }

        /// <summary>
        /// Closes each tab's capture writer and socket. Closing the sockets ends their pending
        /// receive loops.
        /// </summary>
        private void MultiTelnetDebug_FormClosing(object sender, FormClosingEventArgs e)
        {
            //Kill the sockets we have, as on a second attempt we will have connection erros
            foreach (TabPage CurrentPage in tbControl.TabPages)
            {
                TelnetSocketInfo Info = CurrentPage.Tag as TelnetSocketInfo;
                if (null != Info)
                {
                    // Every tab is released, whether its session is connected or not.
                    if (null != Info.TextWriter)
                    {
                        Info.TextWriter.Close();
                        Info.TextWriter = null;
                    }
                    Info.Socket.Close();
                }
            }
        }

        /// <summary>
        /// Only connected tabs get a file. It is named after the remote endpoint with ':' replaced
        /// by '_', so port 23 ends in "_23.txt". The path is relative, so the file lands in the
        /// current working directory, and StreamWriter overwrites any existing file of that name.
        /// </summary>
        private void startCaptureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TelnetSocketInfo Info;
            foreach (TabPage CurrentPage in tbControl.TabPages)
            {
                Info = (TelnetSocketInfo) CurrentPage.Tag;
                if (null != Info)
                {
                    if (true == Info.Socket.Connected)
                    {
                        string Filename = Info.Socket.RemoteEndPoint + ".txt";
                        Filename = Filename.Replace(':', '_');
                        // A capture already running is closed before its file is opened again.
                        if (null != Info.TextWriter)
                        {
                            Info.TextWriter.Close();
                        }
                        Info.TextWriter = new StreamWriter(Filename);
                    }
                }                
            }
        }

        /// <summary>
        /// List output is turned off before the capture files are opened. Rows already shown stay
        /// in the lists.
        /// </summary>
        private void startCaptureBlindToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mOutputToListView = false;
            this.startCaptureToolStripMenuItem_Click(sender, e);
        }

        /// <summary>
        /// List output is restored before the writers are closed.
        /// </summary>
        private void stopCaptureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mOutputToListView = true;
            TelnetSocketInfo Info;
            foreach (TabPage CurrentPage in tbControl.TabPages)
            {
                Info = CurrentPage.Tag as TelnetSocketInfo; 
                // Every tab's capture is closed, whether its session is connected or not.
                if (null != Info)
                {
                    if (null != Info.TextWriter)
                    {
                        Info.TextWriter.Close();
                        Info.TextWriter = null;
                    }
                }
            }

        }

        /// <summary>
        /// Writes one file per tab into the chosen directory. The chosen file name, extension
        /// included, is prefixed to the tab's endpoint, so "run.txt" for an endpoint ending in port
        /// 23 produces "run.txt_" plus the address and "_23.txt".
        /// </summary>
        private void saveCurrentAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Title = "Save file as...";
            sfd.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            sfd.RestoreDirectory = true;
            sfd.InitialDirectory = Application.StartupPath;
            if (DialogResult.OK == sfd.ShowDialog())
            {
                FileInfo Info = new FileInfo(sfd.FileName);
                string SaveFileName = Info.Name;
                string SaveDir = Info.Directory.FullName;
                foreach (TabPage Page in tbControl.TabPages)
                {
                    ListViewNF Box = Page.Controls[0] as ListViewNF;
                    TelnetSocketInfo TSInfo = (TelnetSocketInfo)Page.Tag;
                    // Every tab's rows are saved, connected or not; the file is named by the tab's endpoint.
                    if ((null != TSInfo) && (null != Box))
                    {
                        //Make IP into a name
                        string Filename = string.Format("{0}_{1}.txt", SaveFileName, TSInfo.IPEndPoint);
                        Filename = Filename.Replace(':', '_');
                        // Directory and file name are joined with a backslash.
                        string Path = string.Format("{0}\\{1}", SaveDir, Filename);
                        using (StreamWriter Stream = new StreamWriter(Path))
                        {
                            foreach (ListViewItem Item in Box.Items)
                            {
                                string LogText = "";
                                foreach (ListViewItem.ListViewSubItem subItem in Item.SubItems)
                                {
                                    // Columns are joined with a space, as in a capture file. Event 7
                                    // at 10:15:02 with text "ok" is written as "7 10:15:02 ok".
                                    LogText += (LogText.Length > 0 ? " " : "") + subItem.Text;
                                }
                                Stream.WriteLine(LogText);
                            }
                            Stream.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releases designer components and then the form. The tab pages and their lists and boxes
        /// are child controls, so base disposal releases them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Creates the tab control and the File menu with its four items, and wires the Click
        /// handlers and the form's Load, Resize and FormClosing handlers.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MultiTelnetDebug));
            this.tbControl = new TabControl();
            this.menuStrip1 = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.startCaptureToolStripMenuItem = new ToolStripMenuItem();
            this.startCaptureBlindToolStripMenuItem = new ToolStripMenuItem();
            this.stopCaptureToolStripMenuItem = new ToolStripMenuItem();
            this.saveCurrentAsToolStripMenuItem = new ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbControl
            // 
            this.tbControl.Location = new Point(12, 27);
            this.tbControl.Name = "tbControl";
            this.tbControl.SelectedIndex = 0;
            this.tbControl.Size = new Size(813, 353);
            this.tbControl.TabIndex = 0;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
                this.fileToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(835, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.startCaptureToolStripMenuItem,
                this.startCaptureBlindToolStripMenuItem,
                this.stopCaptureToolStripMenuItem,
                this.saveCurrentAsToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // startCaptureToolStripMenuItem
            // 
            this.startCaptureToolStripMenuItem.Name = "startCaptureToolStripMenuItem";
            this.startCaptureToolStripMenuItem.Size = new Size(173, 22);
            this.startCaptureToolStripMenuItem.Text = "Start Capture";
            this.startCaptureToolStripMenuItem.Click += this.startCaptureToolStripMenuItem_Click;
            // 
            // startCaptureBlindToolStripMenuItem
            // 
            this.startCaptureBlindToolStripMenuItem.Name = "startCaptureBlindToolStripMenuItem";
            this.startCaptureBlindToolStripMenuItem.Size = new Size(173, 22);
            this.startCaptureBlindToolStripMenuItem.Text = "Start Capture Blind";
            this.startCaptureBlindToolStripMenuItem.Click += this.startCaptureBlindToolStripMenuItem_Click;
            // 
            // stopCaptureToolStripMenuItem
            // 
            this.stopCaptureToolStripMenuItem.Name = "stopCaptureToolStripMenuItem";
            this.stopCaptureToolStripMenuItem.Size = new Size(173, 22);
            this.stopCaptureToolStripMenuItem.Text = "Stop Capture";
            this.stopCaptureToolStripMenuItem.Click += this.stopCaptureToolStripMenuItem_Click;
            // 
            // saveCurrentAsToolStripMenuItem
            // 
            this.saveCurrentAsToolStripMenuItem.Name = "saveCurrentAsToolStripMenuItem";
            this.saveCurrentAsToolStripMenuItem.Size = new Size(173, 22);
            this.saveCurrentAsToolStripMenuItem.Text = "Save Current As...";
            this.saveCurrentAsToolStripMenuItem.Click += this.saveCurrentAsToolStripMenuItem_Click;
            // 
            // MultiTelnetDebug
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(835, 388);
            this.Controls.Add(this.tbControl);
            this.Controls.Add(this.menuStrip1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MultiTelnetDebug";
            this.Text = "MultiTelnetDebug";
            this.FormClosing += this.MultiTelnetDebug_FormClosing;
            this.Load += this.MultiTelnetDebug_Load;
            this.Resize += this.MultiTelnetDebug_Resize;
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

    }
}
