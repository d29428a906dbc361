/*
 * Forwards each UDP datagram received on LocalEndPoint to two remote endpoints. Open binds the
 * receiving socket, creates a separate sending socket with broadcast allowed, and starts an
 * asynchronous receive whose callback sends the datagram to both endpoints and then re-arms
 * itself. Close and the callback coordinate through isClosing and canClose. Close closes the
 * receiver, waits up to a second for the callback to acknowledge, then closes the sender.
 * LocalEndPoint and both remote endpoints must be set before Open.
 */
using Draberia.ProgramUpdater;
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace DeskPcWs
{
    /// <summary>
    /// Receive datagram packets on a local port and send them on to two remote endpoints
    /// </summary>
    public class Rebroadcast : IDisposable
    {
        public IPEndPoint RebroadcastLocalEndPoint { get; set; }
        /// <summary>
        /// Bound to LocalEndPoint in Open and null after Close or Dispose.
        /// </summary>
        private UdpClient client = null;
        private UdpClient rebroadcastClient = null;

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sockets are released only when disposing is true. Each field is nulled, so Dispose after
        /// Close, or a second Dispose, skips it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)  //All managed resources are available
            {
                if (client != null)
                {
                    client.Client.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                    client.Close();
                    client = null;
                }
                if (rebroadcastClient != null)
                {
                    rebroadcastClient.Client.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                    rebroadcastClient.Close();
                    rebroadcastClient = null;
                }
            }
        }

        /// <summary>
        /// Dispose(false) releases nothing here, so an undisposed instance relies on the sockets'
        /// own finalization.
        /// </summary>
        ~Rebroadcast()
        {
            Dispose(false);
        }

        #endregion

        public IPEndPoint LocalEndPoint;
        public IPEndPoint RebroadcastRemoteEndPoint1;
        public IPEndPoint RebroadcastRemoteEndPoint2;

        /// <summary>
        /// Resets both flags, so the object can be opened again after Close. Binding throws
        /// SocketException if the local port is unavailable.
        /// </summary>
        public void Open()
        {
            TelnetDebugServer.Instance.WriteLine(string.Format("Rebroadcast Open {0}", LocalEndPoint.Address));

            isClosing = false;
            canClose = false;
            client = new UdpClient(LocalEndPoint);

            rebroadcastClient = new UdpClient();
            rebroadcastClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
            // Lets either remote endpoint be a broadcast address.
            rebroadcastClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
            rebroadcastClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

            client.BeginReceive(OnReceive, null);
        }

        private void OnReceive(IAsyncResult result)
        {
            // Close may clear the field while this callback runs.
            UdpClient receiver = client;
            try
            {
                if (!isClosing)
                {
                    // EndReceive fills this with the datagram's source, which the forwarding
                    // ignores.
                    IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        byte[] buffer = receiver.EndReceive(result, ref sender);

                        rebroadcastClient.Send(buffer, buffer.Length, RebroadcastRemoteEndPoint1);
                        rebroadcastClient.Send(buffer, buffer.Length, RebroadcastRemoteEndPoint2);
                    }
                    catch (SocketException ex)
                    {
                        // The datagram is dropped; forwarding goes on with the next one.
                        TelnetDebugServer.Instance.WriteLine(string.Format("Draberia rebroadcast thread exception..{0}", ex));
                    }

                    // Re-armed only after both sends, so one receive is outstanding at a time.
                    receiver.BeginReceive(OnReceive, null);
                }
                else
                {
                    // Tells Close that the callback has seen the shutdown and will not re-arm.
                    canClose = true;
                }
            }
            catch (SocketException ex)
            {
                TelnetDebugServer.Instance.WriteLine(string.Format("Draberia rebroadcast thread exception..{0}", ex));
            }
            catch (ObjectDisposedException)
            {
                // Close closed the socket after the isClosing check above.
                canClose = true;
            }
        }

        bool isClosing = false;
        bool canClose = false;

        public void Close()
        {
            isClosing = true;
            // A millisecond budget spent in 100 ms steps, so the wait runs at most ten sleeps.
            int time = 1000;
            // Closing the socket completes the pending receive, which runs OnReceive and lets it
            // set canClose.
            client.Close();
            client = null;

            for (; !canClose && time > 0; time -= 100)
            {
                Thread.Sleep(100);
            }


            // Zero means the budget ran out before canClose was set. If canClose is set after
            // three sleeps, time stays at 700.
            if (time == 0)
            {
                Draberia.Diagnostics.Logging.WriteLine(Draberia.Diagnostics.LogLevel.Debug, "Close failed.");
            }

            // The sender is closed only after the wait, so a callback still forwarding has time to
            // finish its sends.
            rebroadcastClient.Close();
            rebroadcastClient = null;
        }
    }
}
