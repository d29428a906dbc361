/*
 * Runs a Windows service that keeps a desk PC in step with a switch fabric. A worker thread waits
 * for FabricSetup to bring the link up. It then runs a one-second loop that applies pending flags,
 * recreates UDP sockets when asked and sends a 64-byte wake-up packet to the switch. Replies
 * arrive through an asynchronous receive whose callback decodes GO, PanelGo and MCS request
 * messages, updates console number, addresses, route and session id in FabricSetup, forwards MCS
 * details to a loopback client and sends the current time to the primary and secondary
 * controllers. The static network-change handler, the worker loop and the callback share static
 * flags and one 64-byte send buffer under a single static lock. MyUdp adds a close handshake so a
 * socket being replaced can wait for its pending callback, MyDateTime reads local time through
 * kernel32, and the installer registers the service to start automatically under LocalSystem.
 */
using Draberia;
using Draberia.Diagnostics;
using Draberia.ProgramUpdater;
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;

namespace DeskPcWs
{
    /// <summary>
    /// Service object driven either by the Service Control Manager through OnStart/OnStop or
    /// directly from Main in interactive mode; in both cases the real work runs in Worker on a
    /// separate thread.
    /// </summary>
    internal class DeskPcWs : ServiceBase
    {
        #region Constants

        /// <summary>
        /// Minimum gap in seconds between time sends, checked as cur_seconds - mPreviouslySentTime.
        /// With a send at 1000 seconds, a PanelGo at 1200 sends nothing and one at 1300 sends
        /// again.
        /// </summary>
        private const uint NetworkTimeTXFrequency = 300;        // Every 5 Minutes.
        /// <summary>
        /// Byte count waiting on the switch socket above which the worker loop starts an extra
        /// BeginReceive.
        /// </summary>
        private const int AutoReceiveStartThreshold = 500;
        /// <summary>
        /// Used twice: as the number of repeated sends in McsRequest, and as the wake-up count that
        /// an unchanged PanelGo must exceed before MCS details are sent again.
        /// </summary>
        private const int RESEND_MCS_LIMIT = 10;

        #endregion Constants

        #region Enums

        /// <summary>
        /// Cast to int and passed as the event id when LOG writes to the event log, so the values 0
        /// to 3 identify the kind of entry.
        /// </summary>
        public enum EventLogMode
        {
            Information,
            EndPointException,
            CallBackException,
            GeneralException,
        }

        #endregion Enums

        /// <summary>
        /// Static flags set by NetworkAddressChanged, ProcessPanelGo and CallBack and carried out
        /// by the worker loop under mlock. mCreateClients starts true so the first loop pass
        /// creates the sockets.
        /// </summary>
        private static bool mReconfigurePC = false;
        private static bool mDestroyClients = false;
        private static bool mCreateClients = true;
        /// <summary>
        /// Created in the constructor, so it exists before Worker hooks the static network-change
        /// handler that locks on it.
        /// </summary>
        private static object mlock;
        private static bool mSendTimeUpdates = true;
        /// <summary>
        /// Incremented for each wake-up sent to the switch and reset to 0 by each PanelGo that
        /// changes nothing.
        /// </summary>
        private static int mResendCount = 0;
        /// <summary>
        /// Starts as Dormant, so the first Up or Down seen for the adapter counts as a change.
        /// </summary>
        private static OperationalStatus mPreviousStatus = OperationalStatus.Dormant;

        #region Variables

        private Thread mWorkerThread;
        /// <summary>
        /// Reported in the start-up log line.
        /// </summary>
        private string mVersionString = "1.14.0";       // This is upgraded based on spec changes.
        /// <summary>
        /// Two bytes taken from bytes 1 and 2 of GO and PanelGo packets; they also form the first
        /// two octets of the switch and SBC addresses.
        /// </summary>
        private byte[] mConsoleNumber = new byte[2];
        /// <summary>
        /// Scratch buffers filled from PanelGo bytes 5 to 10 and 11 to 14.
        /// </summary>
        private byte[] mMacAddressRaw = new byte[6];
        private byte[] mIpAddressRaw = new byte[4];
        /// <summary>
        /// Allocated as 64 bytes in Worker before any socket exists. The wake-up, MCS and time
        /// messages share it, and each overwrites its leading bytes, so every writer rewrites byte
        /// 0 before sending.
        /// </summary>
        private byte[] mUdpBuffer;
        /// <summary>
        /// Filled from PanelGo bytes 16 to 31 and copied into bytes 5 to 20 of the MCS message sent
        /// to the loopback client.
        /// </summary>
        private byte[] mSessionId = new byte[16];
        /// <summary>
        /// Loop condition for both Worker loops; OnStop clears it to end the thread.
        /// </summary>
        private bool mServiceStarted;
        /// <summary>
        /// Template endpoint copied into a local that EndReceive overwrites with the sender's
        /// address.
        /// </summary>
        private IPEndPoint mRecEndPoint;
        private MyUdp mSwitchClient;
        private UdpClient mJavaClient;
        private UdpClient mTimeClient;
        private string mJavaIpAddress;
        /// <summary>
        /// Target of the wake-up packets, rebuilt from FabricSetup when clients are created and
        /// after a failed send.
        /// </summary>
        private IPEndPoint mSwitchEnd;
        /// <summary>
        /// Created or updated only by a PanelGo that changes address, route or session id; until
        /// then the time sends are skipped.
        /// </summary>
        private IPEndPoint mPriTimeEndPoint;
        private IPEndPoint mSecTimeEndPoint;
        /// <summary>
        /// Starts at 0, so the first interval check passes.
        /// </summary>
        private uint mPreviouslySentTime;
        /// <summary>
        /// Result of the most recent BeginReceive; the worker checks IsCompleted before starting
        /// another after a send error.
        /// </summary>
        private IAsyncResult mSwitchClientAsyncResult;

        /// <summary>
        /// Recreated each time the loopback client is set up.
        /// </summary>
        private Rebroadcast mRebroadcast;

        /// <summary>
        /// Set only by Main when not started by the SCM; enables the Escape key exit in Worker.
        /// </summary>
        bool mInteractiveMode = false;
        #endregion Variables

        /// <summary>
        /// The service name set here matches the ServiceName used by DeskPcWsInstaller.
        /// </summary>
        public DeskPcWs()
            : base()
        {
            ServiceName = "Draberia Desk Pc Ip Service";
            EventLog.Log = "Application";
            CanShutdown = true;
            CanStop = true;
            mlock = new object();
        }

        /// <summary>
        /// The main entry point for the process
        /// </summary>
        private static void Main()
        {
            // Retrieve the identity of the parent process
            if (Draberia.ParentProcess.ProcessName == "services")
            {
                // If started by SCM then create a service object.
                Run(new DeskPcWs());
            }
            else
            {
                // Without the SCM the object is built directly, and ThreadTest blocks here until
                // Worker returns, for example after Escape is pressed.
                using (DeskPcWs ipSetup = new DeskPcWs())
                {
                    ipSetup.mInteractiveMode = true;
                    EventLog.WriteEntry(ipSetup.ServiceName, String.Format("DraberiaService not started by Service Control Manager. Running in interactive mode"));

                    // Run service code normally called in OnStart
                    ipSetup.ThreadTest();
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// indicator
        /// </param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Starts Worker as OnStart does, but joins it, so the calling thread waits for the whole
        /// service run.
        /// </summary>
        public void ThreadTest()
        {
            Console.WriteLine("ThreadTest");
            ThreadStart ts = new ThreadStart(this.Worker);
            this.mWorkerThread = new Thread(ts);
            // Set before the thread starts so Worker's loops do not see false and exit at once.
            mServiceStarted = true;
            this.mWorkerThread.Start();

            mWorkerThread.Join();
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Start command is sent to the service by the Service Control Manager (SCM) or when the operating system starts (for a service that starts automatically). Specifies actions to take when the service starts.
        /// </summary>
        /// <param name="args">
        /// Data passed by the start command.
        /// </param>
        protected override void OnStart(string[] args)
        {
            // Each argument is logged. "NoTimeUpdate" clears the static flag, so
            // SendCurrentTimeToMasterController sends nothing for the life of the process.
            for (int i = 0; i < args.Length; i++)
            {
                LOG(args[i], true);
                if (args[i] == "NoTimeUpdate")
                {
                    mSendTimeUpdates = false;
                }
            }
            LOG(String.Format("Draberia Windows Service Version {0} starting up TimeUpdates {1}", mVersionString, mSendTimeUpdates ? "ON" : "OFF"), true);

            ThreadStart ts = new ThreadStart(this.Worker);
            this.mWorkerThread = new Thread(ts);
            // Must be true before Start for the same reason as in ThreadTest.
            mServiceStarted = true;
            this.mWorkerThread.Start();

            base.OnStart(args);
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Stop command is sent to the service by the Service Control Manager (SCM). Specifies actions to take when a service stops running.
        /// </summary>
        protected override void OnStop()
        {
            LOG("Stopping service", true);
            // Worker sees this within about a second, after its current sleep, in either the link
            // wait loop or the main loop.
            mServiceStarted = false;

            // Allows five seconds for a normal exit, then aborts. Worker catches
            // ThreadAbortException and returns without logging.
            mWorkerThread.Join(new TimeSpan(0, 0, 5));

            if (mWorkerThread.IsAlive)
            {
                LOG("Thread didn't die.  Kill thread.", true);
                mWorkerThread.Abort();
                mWorkerThread.Join(new TimeSpan(0, 0, 30));
            }

            base.OnStop();
        }

        /// <summary>
        /// When implemented in a derived class, executes when the system is shutting down and specifies what should occur immediately prior to the system shutting down.
        /// </summary>
        protected override void OnShutdown()
        {
            // Only logs; CanShutdown being true is what makes the service receive this call.
            LOG("Draberia Windows Service System ShutDown.....", true);
            base.OnShutdown();
        }

        /// <summary>
        /// Replaces the switch socket under mlock. Because the field is typed MyUdp, Close here is
        /// MyUdp.Close, which waits up to a second for the pending receive callback to set
        /// CanClose. The callback sets CanClose before it takes mlock, so the wait can end while
        /// this method holds the lock.
        /// </summary>
        private void SetupSwitchUdpClient()
        {
            lock (mlock)
            {
                if (null != mSwitchClient)
                {
                    // Only reports whether unread packets will be lost when the socket closes.
                    if (0 < mSwitchClient.Available)
                    {
                        TelnetDebugServer.Instance.WriteLine("Data still available...");
                    }
                    else
                    {
                        TelnetDebugServer.Instance.WriteLine("No Data available...");
                    }

                    // A failed close is logged and a new socket is still created below.
                    try
                    {
                        mSwitchClient.Close();
                        mSwitchClient = null;
                    }
                    catch (Exception ex)
                    {
                        LOG(ex.Message, EventLogEntryType.Error, EventLogMode.CallBackException);
                    }
                }

                TelnetDebugServer.Instance.WriteLine(String.Format("Create Switch Client {0} {1}", FabricSetup.Instance.IpAddress.ToString(), FabricSetup.Instance.SwitchPort));
                // Binds to every local address on the switch port, even though the log line above
                // shows FabricSetup's address.
                mSwitchClient = new MyUdp(IPAddress.Any, FabricSetup.Instance.SwitchPort);
            }
        }

        /// <summary>
        /// Recreates the socket used to send time messages. The field is typed UdpClient, so Close
        /// here resolves to UdpClient.Close rather than the hiding MyUdp.Close and does not wait.
        /// </summary>
        private void SetupTimeUdpClient()
        {
            lock (mlock)
            {
                if (null != mTimeClient)
                {
                    if (0 < mTimeClient.Available)
                    {
                        TelnetDebugServer.Instance.WriteLine("Time Data still available...");
                    }
                    else
                    {
                        TelnetDebugServer.Instance.WriteLine("No Time Data available...");
                    }

                    mTimeClient.Close();
                    mTimeClient = null;
                }

                TelnetDebugServer.Instance.WriteLine(String.Format("Create Time Client {0} {1}", FabricSetup.Instance.IpAddress, FabricSetup.Instance.MCSApplicationPort));
                mTimeClient = new MyUdp(IPAddress.Any, FabricSetup.Instance.MCSApplicationPort);
            }
        }

        /// <summary>
        /// Rebuilds the loopback client that receives MCS details and, under the same lock,
        /// replaces the Rebroadcast object. Its endpoints are all assigned before Open is called.
        /// </summary>
        private void SetupJavaUdpClient()
        {
            lock (mlock)
            {
                if (null != mJavaClient)
                {
                    TelnetDebugServer.Instance.WriteLine("Shutdown java client");
                    mJavaClient.Close();
                    mJavaClient = null;
                }

                mJavaIpAddress = FabricSetup.Instance.IpAddress.ToString();

                // This constructor sets a default remote host, so McsRequest can call Send without
                // an endpoint and the packets go to the loopback JavaPort.
                mJavaClient = new UdpClient(IPAddress.Loopback.ToString(), FabricSetup.Instance.JavaPort);
                TelnetDebugServer.Instance.WriteLine(String.Format("Create Java Client {0}", mJavaIpAddress));

                if (mRebroadcast != null)
                {
                    TelnetDebugServer.Instance.WriteLine("Shutdown rebroadcast client");

                    // The old Rebroadcast is closed and disposed before a new one is created.
                    mRebroadcast.Close();
                    mRebroadcast.Dispose();
                    mRebroadcast = null;
                }

                TelnetDebugServer.Instance.WriteLine(String.Format("Try and create rebroadcast"));

                mRebroadcast = new Rebroadcast();

                TelnetDebugServer.Instance.WriteLine(String.Format("Rebroadcast Created"));

                mRebroadcast.LocalEndPoint = new IPEndPoint(IPAddress.Any, 49168);

                TelnetDebugServer.Instance.WriteLine(String.Format("Rebroadcast Create Endpoints"));

                // Port 0 lets the system pick the local port on the fabric address.
                mRebroadcast.RebroadcastLocalEndPoint = new IPEndPoint(FabricSetup.Instance.IpAddress, 0);
                mRebroadcast.RebroadcastRemoteEndPoint1 = new IPEndPoint(IPAddress.Loopback, 49169);
                mRebroadcast.RebroadcastRemoteEndPoint2 = new IPEndPoint(IPAddress.Loopback, 49170);

                TelnetDebugServer.Instance.WriteLine(String.Format("Rebroadcast Open"));

                mRebroadcast.Open();

                TelnetDebugServer.Instance.WriteLine(String.Format("Create rebroadcast client {0}->{1} && {2}", mRebroadcast.LocalEndPoint, mRebroadcast.RebroadcastRemoteEndPoint1, mRebroadcast.RebroadcastRemoteEndPoint2));
            }
        }

        /// <summary>
        /// Byte 1 is stored each time; MACs and ARP entries are refreshed only when byte 2 differs
        /// from the stored value. A packet with bytes 10 and 3 after start-up updates them, and
        /// repeats of it do not. A second byte of 0 matches the initial array and triggers no
        /// update.
        /// </summary>
        private void ProcessGo(byte[] receiveBytes)
        {
            mConsoleNumber[0] = receiveBytes[1];

            if (mConsoleNumber[1] != receiveBytes[2])
            {
                mConsoleNumber[1] = receiveBytes[2];

                FabricSetup.Instance.UpdateMACs(mConsoleNumber);
                FabricSetup.Instance.SetArps();
            }
        }

        /// <summary>
        /// Decodes a PanelGo packet: bytes 1 and 2 console number, 3 route, 5 to 10 MCS MAC, 11 to
        /// 14 MCS IPv4 address, and 16 to 31 session id when present. It then takes one of three
        /// branches: address changed, route or session changed, or nothing changed.
        /// </summary>
        private void ProcessPanelGo(byte[] receiveBytes)
        {
            // Consoles System Number.
            mConsoleNumber[0] = receiveBytes[1];

            // Same console number handling as ProcessGo.
            if (mConsoleNumber[1] != receiveBytes[2])
            {
                mConsoleNumber[1] = receiveBytes[2];

                FabricSetup.Instance.UpdateMACs(mConsoleNumber);
                FabricSetup.Instance.SetArps();
            }

            // The primary and secondary MCS servers are for the PC, but the node are different for pri and sec.
            RouteMode route = (RouteMode)receiveBytes[3];

            // New MCS Servers MAC Address.
            for (int i = 0; i < 6; ++i)
            {
                mMacAddressRaw[i] = receiveBytes[5 + i];
            }

            // New MCS Servers IP Address
            for (int i = 0; i < 4; ++i)
            {
                mIpAddressRaw[i] = receiveBytes[11 + i];
            }

            // New IP Address
            IPAddress newIpAddress = new IPAddress(mIpAddressRaw);

            // Session Id.
            byte[] sessionIdDest = new byte[16];
            // The session id is read only from packets of at least 32 bytes, which covers bytes 16
            // to 31.
            if (receiveBytes.Length > 31)
            {
                for (int i = 0; i < 16; ++i)
                {
                    sessionIdDest[i] = receiveBytes[16 + i];
                }
            }

            // Check that the mcs ip address has not changed
            if (FabricSetup.Instance.IpAddress.ToString() != newIpAddress.ToString())
            {
                LOG("Draberia Service Thread Address Change", true);
                TelnetDebugServer.Instance.WriteLine(String.Format("Ip Address Should be {0}\n", newIpAddress.ToString()));

                FabricSetup.Instance.IpAddress = newIpAddress;
                FabricSetup.Instance.MacAddress = mMacAddressRaw;

                FabricSetup.Instance.SwitchAddress = IPAddress.Parse(String.Format("{0}.{1}.0.1", mConsoleNumber[0], mConsoleNumber[1]));
                FabricSetup.Instance.PriSBCAddress = IPAddress.Parse(String.Format("{0}.{1}.1.0", mConsoleNumber[0], mConsoleNumber[1]));
                FabricSetup.Instance.SecSBCAddress = IPAddress.Parse(String.Format("{0}.{1}.2.0", mConsoleNumber[0], mConsoleNumber[1]));

                FabricSetup.Instance.Route = route;
                FabricSetup.Instance.SetArps();
                // The worker acts on these on its next pass. With mCreateClients true, CallBack
                // does not re-arm the receive on this socket because a new one will be created.
                mReconfigurePC = true;
                mCreateClients = true;

                // The endpoints are updated in place when they exist, keeping the same objects.
                if (mPriTimeEndPoint == null)
                {
                    mPriTimeEndPoint = new IPEndPoint(FabricSetup.Instance.PriSBCAddress, FabricSetup.Instance.MCSApplicationPort);
                }
                else
                {
                    mPriTimeEndPoint.Address = FabricSetup.Instance.PriSBCAddress;
                    mPriTimeEndPoint.Port = FabricSetup.Instance.MCSApplicationPort;
                }

                if (mSecTimeEndPoint == null)
                {
                    mSecTimeEndPoint = new IPEndPoint(FabricSetup.Instance.SecSBCAddress, FabricSetup.Instance.MCSApplicationPort);
                }
                else
                {
                    mSecTimeEndPoint.Address = FabricSetup.Instance.SecSBCAddress;
                    mSecTimeEndPoint.Port = FabricSetup.Instance.MCSApplicationPort;
                }
            }
            else if ((FabricSetup.Instance.Route != route) || (Convert.ToBase64String(mSessionId) != Convert.ToBase64String(sessionIdDest)))
            {
                if (Convert.ToBase64String(mSessionId) != Convert.ToBase64String(sessionIdDest))
                {
                    LOG("Session Id Change", true);
                }

                // Session Id.
                if (receiveBytes.Length > 31)
                {
                    for (int i = 0; i < 16; ++i)
                    {
                        mSessionId[i] = receiveBytes[16 + i];
                    }
                }

                FabricSetup.Instance.Route = route;
                // Sends the new route's MCS address and session id to the loopback client.
                McsRequest();

                if (mPriTimeEndPoint == null)
                {
                    mPriTimeEndPoint = new IPEndPoint(FabricSetup.Instance.PriSBCAddress, FabricSetup.Instance.MCSApplicationPort);
                }
                else
                {
                    mPriTimeEndPoint.Address = FabricSetup.Instance.PriSBCAddress;
                    mPriTimeEndPoint.Port = FabricSetup.Instance.MCSApplicationPort;
                }

                if (mSecTimeEndPoint == null)
                {
                    mSecTimeEndPoint = new IPEndPoint(FabricSetup.Instance.SecSBCAddress, FabricSetup.Instance.MCSApplicationPort);
                }
                else
                {
                    mSecTimeEndPoint.Address = FabricSetup.Instance.SecSBCAddress;
                    mSecTimeEndPoint.Port = FabricSetup.Instance.MCSApplicationPort;
                }
            }
            else // Still the same as before.
            {
                TelnetDebugServer.Instance.WriteLine(String.Format("Switch says....{0}", newIpAddress.ToString()));

                // The counter counts wake-ups since the previous unchanged PanelGo.
                // NetworkAddressChanged sets it to 10 when the link comes up, one wake-up makes it
                // 11, and the next unchanged PanelGo sees 11 > 10 and sends the MCS details again.
                if (mResendCount > RESEND_MCS_LIMIT)
                {
                    TelnetDebugServer.Instance.WriteLine(String.Format("ReSend MCS Info to JAVA"));
                    McsRequest();
                }
                mResendCount = 0;
            }
            // Attempted after every PanelGo; the interval check inside decides whether anything is
            // sent.
            SendCurrentTimeToMasterController();
        }

        /// <summary>
        /// Builds the MCS message in the shared buffer: byte 0 a message code, bytes 1 to 4 the SBC
        /// address chosen by route, and bytes 5 to 20 the session id. It sends all 64 bytes ten
        /// times, 100 ms apart, so the caller, usually CallBack holding mlock, is blocked for about
        /// a second.
        /// </summary>
        private void McsRequest()
        {
            if (mJavaClient != null)
            {
                if (RouteMode.NoLink != FabricSetup.Instance.Route)
                {
                    mUdpBuffer[0] = (byte)'\x9';

                    IPAddress tempMcsAddress = IPAddress.Any;

                    // Set the IP Address to be the new source of the MCS.
                    switch (FabricSetup.Instance.Route)
                    {
                        case RouteMode.PriSBCPriLink:
                        case RouteMode.PriSBCSecLink:
                            tempMcsAddress = FabricSetup.Instance.PriSBCAddress;
                            break;
                        case RouteMode.SecSBCSecLink:
                            tempMcsAddress = FabricSetup.Instance.SecSBCAddress;
                            break;
                    }

                    byte[] ipAddress = tempMcsAddress.GetAddressBytes();
                    for (int i = 0; i < 4; ++i)
                    {
                        mUdpBuffer[1 + i] = ipAddress[i];
                    }

                    for (int i = 0; i < 16; ++i)
                    {
                        mUdpBuffer[5 + i] = mSessionId[i];
                    }
                    int size = 0;
                    // Only the size returned by the last of the repeated sends is kept and checked
                    // for the log message.
                    for (int count = 0; count < RESEND_MCS_LIMIT; ++count)
                    {
                        size = mJavaClient.Send(mUdpBuffer, 64);
                        System.Threading.Thread.Sleep(100);
                    }

                    string message = "Error Sending to JAVA";
                    string SessionId = BitConverter.ToString(mSessionId);

                    if (64 == size)
                    {
                        message = String.Format("Send MCS Info [{0} Bytes] to Java [at {1}] McsAddress {2} SessionId {3}", size, mJavaClient.Client, tempMcsAddress, SessionId);
                    }

                    TelnetDebugServer.Instance.WriteLine(message);
                    LOG(message, true);
                }
            }
        }

        /// <summary>
        /// Sends seconds since 1970, taken from local wall-clock time rather than UTC, to both SBC
        /// time endpoints when at least NetworkTimeTXFrequency seconds have passed since the last
        /// successful send.
        /// </summary>
        private void SendCurrentTimeToMasterController()
        {
            if (mSendTimeUpdates)
            {
                System.TimeSpan ts = MyDateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0);
                // Convert.ToUInt32 rounds the fractional seconds to the nearest whole number.
                uint cur_seconds = Convert.ToUInt32(ts.TotalSeconds);

                // Unsigned subtraction: if the clock moves back below the last sent value, the
                // difference wraps to a large number and a send goes out at once.
                if ((cur_seconds - mPreviouslySentTime) >= NetworkTimeTXFrequency)
                {
                    mUdpBuffer[0] = (byte)'\x14';
                    for (byte b = 1; b < 5; ++b)
                    {
                        // Writes the seconds little-endian into bytes 1 to 4. For 0x5F5E1000 the
                        // bytes are 0x00, 0x10, 0x5E, 0x5F.
                        mUdpBuffer[b] = (byte)(cur_seconds >> (b - 1) * 8 & 0xFF);
                    }

                    int size = 0;

                    if (mPriTimeEndPoint != null)
                    {
                        // Only the first SizeOfNetworkTimeMsg bytes of the shared buffer are sent.
                        size = mTimeClient.Send(mUdpBuffer, FabricSetup.Instance.SizeOfNetworkTimeMsg, mPriTimeEndPoint);
                    }

                    System.Diagnostics.Debug.Assert((FabricSetup.Instance.SizeOfNetworkTimeMsg == size));

                    if (FabricSetup.Instance.SizeOfNetworkTimeMsg == size)
                    {
                        TelnetDebugServer.Instance.WriteLine(String.Format("Sent time {0} secs since 1970 to primary mcs", cur_seconds));
                        // Recorded after either successful send, so one destination succeeding
                        // restarts the interval for both.
                        mPreviouslySentTime = cur_seconds;
                    }

                    if (mSecTimeEndPoint != null)
                    {
                        size = mTimeClient.Send(mUdpBuffer, FabricSetup.Instance.SizeOfNetworkTimeMsg, mSecTimeEndPoint);
                    }

                    System.Diagnostics.Debug.Assert((FabricSetup.Instance.SizeOfNetworkTimeMsg == size));

                    if (FabricSetup.Instance.SizeOfNetworkTimeMsg == size)
                    {
                        TelnetDebugServer.Instance.WriteLine(String.Format("Sent time {0} secs since 1970 to 2ndary mcs", cur_seconds));
                        mPreviouslySentTime = cur_seconds;
                    }
                }
            }
        }

        private void CallBack(IAsyncResult Result)
        {
            // The state is the socket the receive was started on, which a network change may have replaced
            // since. Its Close waits for this callback while holding mlock, so it is told before the lock.
            MyUdp socket = (MyUdp)Result.AsyncState;
            if (socket.IsClosing)
            {
                socket.CanClose = true;
            }
            // The socket's Close may be waiting while another thread holds mlock; CanClose is
            // already set above, so that wait ends even though this callback blocks here.
            lock (mlock)
            {
                try
                {
                    // check wether we're closing.
                    if (!socket.IsClosing)
                    {
                        IPEndPoint remoteEndPoint = mRecEndPoint;
                        // The sender's endpoint is written into the local copy and not used
                        // afterwards.
                        byte[] receiveBytes = socket.EndReceive(Result, ref remoteEndPoint);
                        // The first byte selects the handler; unknown codes are ignored, but the
                        // receive is still re-armed below.
                        SwitchFabricMessages opCode = (SwitchFabricMessages)receiveBytes[0];

                        switch (opCode)
                        {
                            case SwitchFabricMessages.GO:
                            case SwitchFabricMessages.ROUTER_FIRST_GO:
                                TelnetDebugServer.Instance.WriteLine("Process GO Message");
                                ProcessGo(receiveBytes);
                                break;
                            case SwitchFabricMessages.PanelGo:
                                TelnetDebugServer.Instance.WriteLine("Process PanelGoMessage");
                                ProcessPanelGo(receiveBytes);
                                break;
                            case SwitchFabricMessages.McsRequestMessage:
                                TelnetDebugServer.Instance.WriteLine("Process McsRequestMessage");
                                McsRequest();
                                break;
                            default:
                                break;
                        }

                        // The receive is re-armed only on a socket that still has its Socket and
                        // only when no recreation is pending; otherwise the worker starts the
                        // receive on the new socket.
                        if (socket.Client != null && false == mCreateClients)
                        {
                            mSwitchClientAsyncResult = socket.BeginReceive(new AsyncCallback(this.CallBack), socket);
                        }
                    }
                    else
                    {
                        // Reached when the socket's receive completes after the socket has started
                        // closing; no further receive is started on it.
                        LOG("Receive called when resetting.", false);
                        socket.CanClose = true;
                    }
                }
                catch (ArgumentException ex)
                {
                    LOG(ex.Message, EventLogEntryType.Error, EventLogMode.CallBackException);
                    DestroyClients();
                    mCreateClients = true;
                }
                catch (Exception ex)
                {
                    LOG(ex.Message, EventLogEntryType.Error, EventLogMode.CallBackException);
                }
            }
        }

        /// <summary>
        /// Runs under the worker's mlock; the setup methods take the same lock again, which Monitor
        /// allows on the same thread.
        /// </summary>
        private void CreateClients()
        {
            TelnetDebugServer.Instance.WriteLine("Create Clients");

            SetupSwitchUdpClient();
            SetupTimeUdpClient();
            SetupJavaUdpClient();

            TelnetDebugServer.Instance.WriteLine("Clients Created");
        }

        /// <summary>
        /// Closes the switch socket through MyUdp.Close, with its wait, and the time and loopback
        /// clients through UdpClient.Close. mRebroadcast is left open.
        /// </summary>
        private void DestroyClients()
        {
            TelnetDebugServer.Instance.WriteLine("Destroy Clients");

            if (mSwitchClient != null)
            {
                mSwitchClient.Close();
                mSwitchClient = null;
            }

            if (mTimeClient != null)
            {
                mTimeClient.Close();
                mTimeClient = null;
            }

            if (mJavaClient != null)
            {
                mJavaClient.Close();
                mJavaClient = null;
            }
            TelnetDebugServer.Instance.WriteLine("Clients Destroyed");
        }

        /// <summary>
        /// Looks only at interfaces named FabricSetup.Instance.AdapterName and only when their
        /// status differs from the last one seen. Down requests socket teardown; Up requests
        /// recreation, reconfiguration and a prompt MCS resend. Other states are recorded without
        /// further action.
        /// </summary>
        private static void NetworkAddressChanged(object sender, EventArgs e)
        {
            foreach (NetworkInterface i in NetworkInterface.GetAllNetworkInterfaces())
            {
                // The body runs once per unicast address, but after the first pass mPreviousStatus
                // matches, so later addresses do nothing. An adapter with no unicast addresses is
                // not examined at all.
                foreach (UnicastIPAddressInformation info in i.GetIPProperties().UnicastAddresses)
                {
                    if (FabricSetup.Instance.AdapterName == i.Name)
                    {
                        if (DeskPcWs.mPreviousStatus != i.OperationalStatus)
                        {
                            lock (mlock)
                            {
                                if (i.OperationalStatus == OperationalStatus.Down)
                                {
                                    DeskPcWs.mDestroyClients = true;
                                }
                                else if (i.OperationalStatus == OperationalStatus.Up)
                                {
                                    DeskPcWs.mCreateClients = true;
                                    DeskPcWs.mReconfigurePC = true;
                                    mResendCount = RESEND_MCS_LIMIT;
                                }
                            }
                            // Updated after the flags, outside the lock.
                            mPreviousStatus = i.OperationalStatus;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets up the debug server, polls once a second until FabricSetup reports the PC
        /// initialised, sets ARPs and reconfigures if the IP-to-MAC mapping is invalid. It then
        /// hooks the network-change events and runs the one-second loop until the service stops or
        /// Escape is pressed.
        /// </summary>
        private void Worker()
        {
            try
            {
                Console.WriteLine("Worker Entry");

                TelnetDebugServer.Instance.Initialise(IPAddress.Any, 49200);
                Console.WriteLine("Waiting for link to come up");

                // If the service is stopped during this wait, the setup below still runs once
                // before the main loop condition ends the thread.
                while (false == FabricSetup.Instance.InitialisePC() && mServiceStarted)
                {
                    System.Threading.Thread.Sleep(1000);
                    GC.Collect();

                }

                LOG("First SetArps", true);
                FabricSetup.Instance.SetArps();

                LOG("Link is up", true);

                if (FabricSetup.Instance.IsIpToMacValid() == false)
                {
                    FabricSetup.Instance.ReconfigurePc();
                }

                mRecEndPoint = new IPEndPoint(IPAddress.Any, FabricSetup.Instance.SwitchPort);
                // Allocated before any client exists, because the receive callback and every send
                // write into it.
                mUdpBuffer = new byte[64];
                mUdpBuffer[0] = (byte)'\x7';

                TelnetDebugServer.Instance.WriteLine("Begin thread....");

                LOG("Draberia Service Thread Worker running", EventLogEntryType.Information, EventLogMode.Information);

                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkAddressChanged);
                // Under Mono a link going down or up raises only NetworkAvailabilityChanged.
                NetworkChange.NetworkAvailabilityChanged += delegate { NetworkAddressChanged(null, EventArgs.Empty); };

                // Flags are applied in this order each pass: reconfigure, destroy, then create. A
                // Down followed by an Up within the same second therefore ends with fresh sockets.
                while (mServiceStarted)
                {
                    if (mInteractiveMode && Console.KeyAvailable)
                    {
                        ConsoleKeyInfo ki = Console.ReadKey();
                        if (ki.Key == ConsoleKey.Escape)
                        {
                            LOG("Interactive mode.  Escape pressed.", false);
                            break;
                        }
                    }

                    lock (mlock)
                    {
                        if (mReconfigurePC == true)
                        {
                            LOG("From ReconfigurePc clients SetArps", true);
                            FabricSetup.Instance.ReconfigurePc();
                            mReconfigurePC = false;
                        }

                        if (mDestroyClients == true)
                        {
                            DestroyClients();
                            mDestroyClients = false;
                        }

                        // Creates the sockets, refreshes ARPs, rebuilds the switch endpoint and
                        // starts the first receive. The socket is passed as the async state so
                        // CallBack can tell a replaced socket from the current one.
                        if (mCreateClients == true)
                        {
                            CreateClients();
                            LOG("From create clients SetArps", true);
                            FabricSetup.Instance.SetArps();

                            mSwitchEnd = new IPEndPoint(FabricSetup.Instance.SwitchAddress, FabricSetup.Instance.SwitchPort);
                            mSwitchClientAsyncResult = mSwitchClient.BeginReceive(new AsyncCallback(this.CallBack), mSwitchClient);
                            mCreateClients = false;
                        }

                        if (mSwitchClient != null)
                        {
                            try
                            {
                                TelnetDebugServer.Instance.WriteLine("Send WakeUp To Switch");
                                // Byte 0 is set again because McsRequest and the time message
                                // overwrite it in the shared buffer.
                                mUdpBuffer[0] = (byte)'\x7';
                                mSwitchClient.Send(mUdpBuffer, 64, mSwitchEnd);
                                ++mResendCount;

                                // A large backlog starts an additional receive so queued packets
                                // are drained.
                                if (mSwitchClient.Available > DeskPcWs.AutoReceiveStartThreshold)
                                {
                                    // This is to ensure that data is still being received.
                                    mSwitchClientAsyncResult = mSwitchClient.BeginReceive(new AsyncCallback(this.CallBack), mSwitchClient);
                                    LOG("Draberia Service Thread Restarting listener", true);
                                }
                            }
                            catch (Exception ex)
                            {
                                // An abort from OnStop ends the thread without logging.
                                if (ex is ThreadAbortException)
                                {
                                    return;
                                }
                                string ErrorString = String.Format("End Point Error {0}", ex.ToString());
                                TelnetDebugServer.Instance.WriteLine(ErrorString);
                                LOG(ErrorString, EventLogEntryType.Error, EventLogMode.EndPointException);

                                // The endpoint is rebuilt from the current FabricSetup values in
                                // case the switch address has changed.
                                mSwitchEnd = new IPEndPoint(FabricSetup.Instance.SwitchAddress, FabricSetup.Instance.SwitchPort);
                                // Another receive only when none is pending, so failed sends do not pile them up.
                                if (mSwitchClientAsyncResult.IsCompleted)
                                {
                                    mSwitchClientAsyncResult = mSwitchClient.BeginReceive(new AsyncCallback(this.CallBack), mSwitchClient);
                                }
                            }
                        }
                    }
                    // Sleeps outside the lock so receive callbacks and the network-change handler
                    // can take mlock in between passes.
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException)
                {
                    return;
                }
                LOG(String.Format("Draberia Service Thread Exception..{0}", ex), EventLogEntryType.Error, EventLogMode.GeneralException);
            }
        }

        /// <summary>
        /// Writes the message to Logging, the telnet debug server and the event log, using the mode
        /// as the event id. The listed exception types from any of the three are logged through
        /// Logging instead of being thrown.
        /// </summary>
        private void LOG(String Message, EventLogEntryType EntryType, EventLogMode Mode)
        {
            try
            {
                Logging.WriteLine(LogLevel.INFO, Message, 2);
                TelnetDebugServer.Instance.WriteLine(Message);
                EventLog.WriteEntry(Message, EntryType, (int)Mode);
            }
            catch (ArgumentException ex)
            {
                Logging.WriteLine(LogLevel.ERROR, ex.ToString());
            }
            catch (InvalidOperationException ioe)
            {
                Logging.WriteLine(LogLevel.ERROR, ioe.ToString());
            }
            catch (System.ComponentModel.Win32Exception w32e)
            {
                Logging.WriteLine(LogLevel.ERROR, w32e.ToString());
            }
        }

        /// <summary>
        /// Same as the other overload, but writes to the event log only when asked and without an
        /// entry type or event id.
        /// </summary>
        private void LOG(String Message, bool ToEventLog)
        {
            try
            {
                Logging.WriteLine(LogLevel.INFO, Message);
                TelnetDebugServer.Instance.WriteLine(Message);

                if (ToEventLog)
                {
                    EventLog.WriteEntry(Message);
                }
            }
            catch (ArgumentException ex)
            {
                Logging.WriteLine(LogLevel.ERROR, ex.ToString());
            }
            catch (InvalidOperationException ioe)
            {
                Logging.WriteLine(LogLevel.ERROR, ioe.ToString());
            }
            catch (System.ComponentModel.Win32Exception w32e)
            {
                Logging.WriteLine(LogLevel.ERROR, w32e.ToString());
            }
        }
    }

    /// <summary>
    /// UdpClient bound at construction, with a pair of flags through which Close and the pending
    /// receive callback agree when the socket may be dropped.
    /// </summary>
    internal class MyUdp :  UdpClient
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MyUdp"/> class. 
        /// </summary>
        /// <param name="BindAddress">
        /// Ip Address of endpoint
        /// </param>
        /// <param name="Port">
        /// Port of endpoint
        /// </param>
        public MyUdp(IPAddress BindAddress, int Port)
        {
            // The default UdpClient constructor creates the socket unbound, so it is bound
            // explicitly to the given address and port.
            this.Client.Bind(new IPEndPoint(BindAddress, Port));
        }

        #endregion Public Constructors

        #region Properties

        /// <summary>
        /// Gets a value indicating whether IsClosing. 
        /// </summary>
        public bool IsClosing { get; private set; }
        /// <summary>
        /// Gets or sets a value indicating whether CanClose. 
        /// </summary>
        public bool CanClose { get; set; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Hides UdpClient.Close, so it runs only through references typed MyUdp. IsClosing is set
        /// before the socket closes, so the callback completed by the close sees it and sets
        /// CanClose. The wait then polls every 100 ms for at most 1000 ms.
        /// </summary>
        public new void Close()
        {
            // Cleared first so a CanClose left over from an earlier callback does not end the wait
            // early.
            CanClose = false;
            IsClosing = true;

            int timeout = 1000;
            base.Close();
            while ((false == CanClose) && (timeout > 0))
            {
                System.Threading.Thread.Sleep(100);
                timeout -= 100;
            }

            // The timeout reaches exactly 0 only when all ten waits pass without CanClose being
            // set.
            if (0 == timeout)
            {
                Logging.WriteLine(LogLevel.ERROR, "Close failed.");
            }
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Supplies the current local wall-clock time through the Windows GetLocalTime call;
    /// SendCurrentTimeToMasterController uses it.
    /// </summary>
    public static class MyDateTime
    {
        /// <summary>
        /// The field order matches the eight 16-bit fields the native call fills, and the struct's
        /// default sequential layout keeps that order.
        /// </summary>
        private struct SYSTEMTIME
        {
            public Int16 mYear;
            public Int16 mMonth;
            public Int16 mDayOfWeek;
            public Int16 mDay;
            public Int16 mHour;
            public Int16 mMinute;
            public Int16 mSecond;
            public Int16 mMilliseconds;
        }

        /// <summary>
        /// Gets the current desktop datetime
        /// </summary>
        public static DateTime Now
        {
            get
            {
                SYSTEMTIME st;
                GetLocalTime(out st);
                // Milliseconds are carried through, so the time is accurate below the second.
                return new DateTime(st.mYear, st.mMonth, st.mDay, st.mHour, st.mMinute, st.mSecond, st.mMilliseconds);
            }
        }

        /// <summary>
        /// Bound to kernel32, so this property works only on Windows.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern void GetLocalTime(out SYSTEMTIME st);
    }

    /// <summary>
    /// Process Installer.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class DeskPcWsInstaller : Installer
    {
        /// <summary>
        /// Registers the service under the same ServiceName the DeskPcWs constructor sets, so the
        /// SCM starts that service. It runs as LocalSystem with automatic start.
        /// </summary>
        public DeskPcWsInstaller()
        {
            // Instantiate installers for process and services.
            ServiceInstaller draberiaServiceInstaller = new ServiceInstaller();
            ServiceProcessInstaller draberiaServiceProcessInstaller = new ServiceProcessInstaller();

            // Service will run under system account
            draberiaServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            // A built-in account needs no username or password.
            draberiaServiceProcessInstaller.Username = null;
            draberiaServiceProcessInstaller.Password = null;

            // Service will have display name and follow start type
            draberiaServiceInstaller.DisplayName = "DraberiaService";
            draberiaServiceInstaller.Description = "Switch Fabric Service";
            draberiaServiceInstaller.StartType = ServiceStartMode.Automatic;
            draberiaServiceInstaller.ServiceName = "Draberia Desk Pc Ip Service";

            // Add installers to collection.
            this.Installers.Add(draberiaServiceProcessInstaller);
            this.Installers.Add(draberiaServiceInstaller);
        }
    }
}
