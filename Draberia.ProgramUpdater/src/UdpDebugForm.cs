/*
 * A UDP console for several devices: Load binds one socket to the configured port, gives each
 * address in AddressList a tab with a list view and an input box, and sends each device "?".
 * Receiving runs as a chain of asynchronous calls: CallBack splits each datagram into lines, and
 * OutputText moves each line to the UI thread and adds a numbered, timestamped row to the sender's
 * tab. Enter in a tab's box sends its text to that tab's device and saves it in a history that Up
 * and Down recall. AddressList and ConnectPort must be set before Load, and closing the form
 * closes the socket, which ends the chain.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

using Draberia.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Draberia.ProgramUpdater
{
    public partial class UdpDebugForm : Form
    {
        #region Private Variables
        /// <summary>
        /// Each entry is also the key of mOutputList and mEventCounters, so a reply is shown only
        /// if its source address's ToString equals the entry exactly.
        /// </summary>
        private List<String> mAddressList;

        private Dictionary<string, ListViewNF> mOutputList;
        private Dictionary<String, int> mEventCounters;

        private byte[] mBuffer = new byte[1024];

        /// <summary>
        /// Holds the bytes of the last datagram sent; Load and each Enter replace it.
        /// </summary>
        private byte[] mOutBuffer = new byte[1024];

        private IPAddress mTargetIp;

        /// <summary>
        /// Used only while Load builds the tabs; each tab's box keeps its own endpoint in Tag.
        /// </summary>
        private IPEndPoint mEndPoint;

        /// <summary>
        /// The local binding on every interface; CallBack copies it as the seed for EndReceive, so
        /// it is never overwritten.
        /// </summary>
        private IPEndPoint mRecPoint;

        private UdpClient mServer;
        /// <summary>
        /// Serves both as the local port to bind and as the port of every device.
        /// </summary>
        private int mTargetPort;

        /// <summary>
        /// One history for all tabs, so Up in one tab can recall text sent from another.
        /// </summary>
        private CircularBuffer<string> mHistory = new CircularBuffer<string>();

        private OutputDelegate mOutputDelegate;
        private delegate void OutputDelegate(String Output, IPEndPoint End);

        /// <summary>
        /// Includes '\r', so lines ending in CRLF keep no trailing '\r'.
        /// </summary>
        private char[] mWhiteSpaceDelimiters = { '\t', '\n', '\v', '\f', '\r', ' '};

        /// <summary>
        /// When false, OutputText still counts events but adds no row.
        /// </summary>
        private bool mOutputToListView;

        #endregion
        /// <summary>
        /// The getter throws if no address was ever set; the setter throws on text IPAddress.Parse
        /// rejects.
        /// </summary>
        public String ConnectAddress { get { return mTargetIp.ToString(); } set { mTargetIp = IPAddress.Parse(value); } }

        public int ConnectPort { set { mTargetPort = value; } }


        public UdpDebugForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Load iterates this list, so it must be non-null before the form is shown.
        /// </summary>
        public List<String> AddressList { get { return mAddressList; } set { mAddressList = value; } }

        private void UdpDebugForm_Load(object sender, EventArgs e)
        {
            mRecPoint = new IPEndPoint(IPAddress.Any, mTargetPort);
            // Throws a SocketException if the port is already bound.
            mServer = new UdpClient(mRecPoint);
            mOutBuffer = Encoding.ASCII.GetBytes("?");
            mOutputList = new Dictionary<string, ListViewNF>();
            mEventCounters = new Dictionary<string, int>();
            mOutputToListView = true;

            foreach (String s in mAddressList)
            {
                TabPage tp = new TabPage();
                tp.Text = String.Format("{0}", s);
                ListViewNF l = new ListViewNF();
                l.BackColor = Color.MediumAquamarine;
                l.View = View.Details;
                l.Columns.Add("Event", "#", 50);
                l.Columns.Add("TimeStamps", "Time", 100);
                l.Columns.Add("Debug", "Output", 500);
                TextBox tb = new TextBox();

                // Sizes come from the form's size at Load and are not updated if the form is
                // resized later.
                tbControl.Location = new Point(10, 30);
                tbControl.Size = new Size(this.Width - 20, this.Height - 70);

                l.Location = new Point(10, 10);
                // Leaves 60 pixels under the list for the input box.
                l.Size = new Size(tbControl.Width - 20, tbControl.Height - 60);

                tb.Location = new Point(10, tbControl.Height - 50);
                tb.Size = new Size(tbControl.Width - 20, 20);
                tb.KeyPress +=new KeyPressEventHandler(DebugOut_KeyPress);
                tb.KeyUp +=new KeyEventHandler(HistoryScroller);
                tp.Controls.Add(l);
                tp.Controls.Add(tb);

                tbControl.TabPages.Add(tp);
                
                // A duplicate address makes Add throw an ArgumentException out of Load.
                mOutputList.Add(s, l);
                mEventCounters.Add(s, 0);

                // The tab's text box keeps its device's endpoint; DebugOut_KeyPress sends to it.
                mEndPoint = new IPEndPoint(IPAddress.Parse(s), mTargetPort);
                tb.Tag = mEndPoint;

                mServer.Send(mOutBuffer, mOutBuffer.Length, mEndPoint);
            }
            // Must exist before the first receive, because OutputText invokes it.
            mOutputDelegate = new OutputDelegate(OutputText);
            // Starts the receive chain; each completed CallBack starts the next receive.
            mServer.BeginReceive(new AsyncCallback(CallBack), this);
        }

        private void CallBack(IAsyncResult Result)
        {
            // After Close, EndReceive throws ObjectDisposedException, an
            // InvalidOperationException, so the chain ends silently.
            try
            {
                IPEndPoint endPoint = mRecPoint;
                UdpClient server = mServer;

                if (server.Client != null)
                {
                    // The ref argument receives the sender's address in the local copy only.
                    byte[] buf = server.EndReceive(Result, ref endPoint);
                    // Encoding.ASCII decodes bytes above 127 as '?'.
                    String recData = Encoding.ASCII.GetString(buf, 0, buf.Length);

                    // One datagram may carry several lines: "a\r\nb\r\n" splits into "a\r", "b\r"
                    // and "", which trim to "a", "b" and an empty string that is dropped.
                    String[] lines = recData.Split('\n');

                    foreach (String s in lines)
                    {
                        String line = s.Trim(mWhiteSpaceDelimiters);
                        if (line.Length > 0) 
                        {
                            OutputText(line, endPoint);
                        }
                    }
                    // The next receive starts only after every line is shown, so a slow UI thread
                    // delays it.
                    mServer.BeginReceive(new AsyncCallback(CallBack), this);
                }
            }
            catch (ArgumentException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch(Win32Exception)
            {
                // A socket error, such as the reset an unreachable device causes, loses only this
                // datagram: receiving goes on, unless the form has closed the socket meanwhile.
                try
                {
                    mServer.BeginReceive(new AsyncCallback(CallBack), this);
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        /// <summary>
        /// A datagram from an address not in mAddressList is dropped. Invoke blocks the receive
        /// thread until the row is added on the UI thread.
        /// </summary>
        private void OutputText(String Text, IPEndPoint End)
        {
            try
            {
                // The lookup runs before the thread check, so an unknown sender is dropped without
                // reaching the UI thread.
                ListViewNF l = mOutputList[End.Address.ToString()];

                // The form is asked, not the list: the list of a tab not yet shown has no handle,
                // and then claims no Invoke is needed.
                if (InvokeRequired)
                {
                    // Re-enters this method on the UI thread with the same arguments, where the
                    // lookup repeats.
                    Invoke(mOutputDelegate, Text, End);
                }
                else
                {

                    DateTime Now = DateTime.Now;
                    // Post-increment: a device's first row is numbered 0.
                    String Count = mEventCounters[End.Address.ToString()]++.ToString();
                    String Time = Now.ToLongTimeString();

                    if (mOutputToListView)
                    {
                        ListViewItem item = new ListViewItem(Count);
                        item.SubItems.Add(Time);
                        item.SubItems.Add(Text);
                        l.Items.Add(item);
                        // Scrolls so that the newest row is visible.
                        l.EnsureVisible(l.Items.Count - 1);
                    }

                }

            }
            catch (ArgumentException)
            {
            }
            catch (KeyNotFoundException)
            {
            }
        }

        private void DebugOut_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox refTB = sender as TextBox;

            if (refTB != null && '\r' == e.KeyChar)
            {
                // Sends the text exactly as typed, with no line ending added, and leaves it in the
                // box; an empty box sends a zero-length datagram.
                mOutBuffer = Encoding.ASCII.GetBytes(refTB.Text);
                mHistory.AddItem(refTB.Text);
                // The endpoint was stored in Tag by Load for this tab.
                mServer.Send(mOutBuffer, mOutBuffer.Length, (IPEndPoint)refTB.Tag);
                return;
            }
        }

        private void HistoryScroller(object sender, KeyEventArgs e)
        {
            TextBox refTB = sender as TextBox;

            if (refTB != null)
            {
                // KeyData includes modifiers, so Shift+Up does not match.
                if (Keys.Up == e.KeyData)
                {
                    Console.WriteLine("Previous");
                    refTB.Text = mHistory.GetPrevious();
                }
                else if (Keys.Down == e.KeyData)
                {
                    Console.WriteLine("Next");
                    refTB.Text = mHistory.GetNext();
                    Console.WriteLine(Text);
                }
            }
            return;
        }

        private void UdpDebugForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing ends the pending receive with an exception that CallBack catches.
            mServer.Close();
        }

        private void startCaptureToolStripMenuItem_Click(Object sender, EventArgs e)
        {
        }

        private void startCaptureBlindToolStripMenuItem_Click(Object sender, EventArgs e)
        {
        }

        private void stopCaptureToolStripMenuItem_Click(Object sender, EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                if (mServer != null)
                {
                    // Setting mServer to null keeps Dispose from closing it a second time.
                    mServer.Close();
                    mServer = null;
                }
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Forms Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UdpDebugForm));
            this.tbControl = new System.Windows.Forms.TabControl();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startCaptureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startCaptureBlindToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopCaptureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbControl
            // 
            this.tbControl.Location = new System.Drawing.Point(11, 26);
            this.tbControl.Name = "tbControl";
            this.tbControl.SelectedIndex = 0;
            this.tbControl.Size = new System.Drawing.Size(813, 353);
            this.tbControl.TabIndex = 1;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(835, 24);
            this.menuStrip1.TabIndex = 2;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startCaptureToolStripMenuItem,
            this.startCaptureBlindToolStripMenuItem,
            this.stopCaptureToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // startCaptureToolStripMenuItem
            // 
            this.startCaptureToolStripMenuItem.Name = "startCaptureToolStripMenuItem";
            this.startCaptureToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.startCaptureToolStripMenuItem.Text = "Start Capture";
            this.startCaptureToolStripMenuItem.Click += new System.EventHandler(this.startCaptureToolStripMenuItem_Click);
            // 
            // startCaptureBlindToolStripMenuItem
            // 
            this.startCaptureBlindToolStripMenuItem.Name = "startCaptureBlindToolStripMenuItem";
            this.startCaptureBlindToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.startCaptureBlindToolStripMenuItem.Text = "Start Capture Blind";
            this.startCaptureBlindToolStripMenuItem.Click += new System.EventHandler(this.startCaptureBlindToolStripMenuItem_Click);
            // 
            // stopCaptureToolStripMenuItem
            // 
            this.stopCaptureToolStripMenuItem.Name = "stopCaptureToolStripMenuItem";
            this.stopCaptureToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.stopCaptureToolStripMenuItem.Text = "Stop Capture";
            this.stopCaptureToolStripMenuItem.Click += new System.EventHandler(this.stopCaptureToolStripMenuItem_Click);
            // 
            // UdpDebugForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(835, 388);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.tbControl);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "UdpDebugForm";
            this.Text = "UdpDebugForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UdpDebugForm_FormClosing);
            this.Load += new System.EventHandler(this.UdpDebugForm_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
