using System;
using System.Drawing;
using System.Windows.Forms;

namespace System.Diagnostics
{
    /// <summary>
    /// Singleton debug output: each line goes to the console and, once a window exists, to a small
    /// window of lines. Without Init or Show there is no window, so it works in a service with no
    /// message loop.
    /// </summary>
    public sealed class DebugConsole
    {
        private readonly object mLock = new object();
        private DebugWindow mWindow;
        private bool mWriteToConsole = true;

        private DebugConsole()
        {
        }

        public static DebugConsole Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        /// <summary>
        /// Call on the UI thread: with createWindow the (hidden) window is made on this thread, so
        /// lines written from any thread are kept in it until it is shown. writeToConsole says
        /// whether lines also go to the console (they do until Init says otherwise).
        /// </summary>
        public void Init(bool createWindow, bool writeToConsole)
        {
            lock (mLock)
            {
                mWriteToConsole = writeToConsole;
                if (createWindow && mWindow == null)
                {
                    mWindow = new DebugWindow();
                    IntPtr handle = mWindow.Handle;
                }
            }
        }

        /// <summary>
        /// Shows or hides the window; showing makes it on this thread when Init has not.
        /// </summary>
        public void Show(bool show)
        {
            lock (mLock)
            {
                if (show && mWindow == null)
                {
                    mWindow = new DebugWindow();
                }
            }
            OnWindow(delegate
            {
                if (show)
                {
                    mWindow.Show();
                    mWindow.BringToFront();
                }
                else
                {
                    mWindow.Hide();
                }
            });
        }

        public void WriteLine(string line)
        {
            if (mWriteToConsole)
            {
                Console.WriteLine(line);
            }
            OnWindow(delegate { mWindow.AddLine(line); });
        }

        public void Clear()
        {
            OnWindow(delegate { mWindow.ClearLines(); });
        }

        /// <summary>
        /// Runs the action on the window's thread (queued, so a busy UI thread blocks no writer);
        /// does nothing when there is no window.
        /// </summary>
        private void OnWindow(MethodInvoker action)
        {
            DebugWindow window = mWindow;
            if (window == null)
            {
                return;
            }
            if (window.IsHandleCreated && window.InvokeRequired)
            {
                window.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// The window of lines; closing it only hides it.
        /// </summary>
        private sealed class DebugWindow : Form
        {
            private ListBox mLines;

            public DebugWindow()
            {
                mLines = new ListBox();
                mLines.Dock = DockStyle.Fill;
                mLines.IntegralHeight = false;
                mLines.HorizontalScrollbar = true;
                mLines.Font = new Font(FontFamily.GenericMonospace, 8.25f);
                Controls.Add(mLines);
                ClientSize = new Size(600, 300);
                Text = "Debug Console";
            }

            public void AddLine(string line)
            {
                mLines.Items.Add(line);
                mLines.TopIndex = mLines.Items.Count - 1;
            }

            public void ClearLines()
            {
                mLines.Items.Clear();
            }

            protected override void OnFormClosing(FormClosingEventArgs e)
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Hide();
                }
                base.OnFormClosing(e);
            }
        }

        class Nested
        {
            static Nested()
            {
            }

            internal static readonly DebugConsole instance = new DebugConsole();
        }
    }
}
