/*
 * Sends a file to a TFTP server over UDP as a chain of asynchronous callbacks, taking each block's
 * data from the ReadBlock event. Start calls TryConnect, which sends a write request.
 * ConnectionReceiveRequest then awaits the server's Ack or OAck, settles the payload size, takes
 * the server's reply port and sends block 1. Each block goes through SendBlock, SendBlockAgain,
 * BlockSent and ReceivePacket, which loops back to SendBlock until a block shorter than the
 * payload size is acknowledged. Each callback stops the shared timer on entry and restarts it
 * before the next network wait.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;

namespace TFTPClient
{
    /// <summary>
    /// TFTP client class providing methods to send a file to a TFTP server.
    /// </summary>
    public class Send : Client
    {

        #region Private Fields
        /// <summary>
        /// The packet for the block in flight, kept so that a timeout can resend the same bytes
        /// without raising ReadBlock again.
        /// </summary>
        private DataPacket currentDataPacket;
        /// <summary>
        /// Set by Start and read by TryConnect to build the write request.
        /// </summary>
        private String remoteFileName;
        private object tag;
        // The server's transfer port: it answers the request from a port of its own, and the
        // blocks go there.
        private int transferPort;
        #endregion


        #region Public Events

        /// <summary>
        /// Event fired when the data for a block is needed before it is sent.
        /// </summary>
        public event EventHandler<DataBlockEventArgs> ReadBlock;


        #endregion

        /// <summary>
        /// User supplied object associated with the transfer.
        /// </summary>
        public object Tag
        {
            // Held for the caller only; the transfer code never reads it.
            get { return tag; }
            set { tag = value; }
        }


        #region Public Methods

        /// <summary>
        /// Start to send a file to a TFTP server.
        /// </summary>
        /// <param name="remoteFileName">Path and name of file to send</param>
        public Result Start(String remoteFileName)
        {
            // Only the write request is sent here, so Success means the transfer has started; its
            // outcome arrives later through OnError or OnComplete.
            try
            {
                this.remoteFileName = remoteFileName;
                TryConnect();

                return Result.Success;
            }
            catch (SocketException sex)
            {
                OnError(Result.Error, sex.Message);
                return Result.Error;
            }
        }
        #endregion

        #region WRQ

        protected void TryConnect()
        {
            DebugWriteLine("Send TryConnect");

            // Binary mode plus the default option string; an OAck reply is how the server answers
            // those options.
            WrqPacket wrq = new WrqPacket(remoteFileName, RequestPacket.TransferMode.Binary, new string[] { DefaultOptionString() });

            // Until the server replies from its own port, block traffic is aimed at the request
            // port.
            transferPort = Port;
            // The timer covers both sending the request and waiting for the reply;
            // ConnectionRequestSent stops it and starts a fresh one for the wait.
            StartTimer(new TimerCallback(ConnectionTimeout), connectTimeoutDelay);
            // This instance is passed as the async state, and the callbacks cast it back to Send.
            UdpSocket.BeginSend(wrq.GetRawData(), wrq.GetRawData().Length, Address, Port, new AsyncCallback(ConnectionRequestSent), this);
        }

        private void ConnectionTimeout(object obj)
        {
            DebugWriteLine("ConnectionTimeout");
            ConnectionRetry();
        }

        /// <summary>
        /// RetryCount is decremented after the test, and the message is raised only while it was
        /// still above zero. ConnectFailed is reported in every case; nothing is resent from here.
        /// </summary>
        private void ConnectionRetry()
        {
            DebugWriteLine(string.Format("Retry {0}", RetryCount));

            if (RetryCount-- > 0)
            {
                OnMessage(string.Format("Retry {0}", RetryCount));
            }
            OnError(Result.ConnectFailed, "Can't connect Transmit");
        }

        private void ConnectionRequestSent(IAsyncResult result)
        {
            Send state = (Send)result.AsyncState;
            state.StopTimer();

            // With no socket the callback ends quietly, with no timer running and no error raised.
            if (state.UdpSocket != null)
            {
                try
                {
                    state.UdpSocket.EndSend(result);
                }
                catch (SocketException sex)
                {
                    OnError(Result.Error, sex.Message);
                    return;
                }

                // Cancellation is checked only after the send has completed, so the request has
                // already gone out.
                if (StopTransfer)
                {
                    OnError(Result.Cancelled, "Cancelled");
                    return;
                }

                DebugWriteLine("RequestSent");

                try
                {
                    StartTimer(new TimerCallback(ConnectionTimeout), connectTimeoutDelay);
                    state.UdpSocket.BeginReceive(new AsyncCallback(ConnectionReceiveRequest), this);
                }
                catch (SocketException sex)
                {
                    StopTimer();
                    DebugWriteLine(string.Format("Socket Exception: {0}", sex.Message));
                    // A reset is handled as a connection retry; any other socket error ends the
                    // transfer.
                    if (sex.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        ConnectionRetry();
                    }
                    else
                    {
                        OnError(Result.Error, sex.Message);
                    }
                }
            }
        }

        private void ConnectionReceiveRequest(IAsyncResult result)
        {
            // If the client is closing, the callback returns before EndReceive or any timer or
            // event.
            if (IsClosing)
                return;

            Send state = (Send)result.AsyncState;
            state.StopTimer();

            if (StopTransfer)
            {
                OnError(Result.Cancelled, "Cancelled");
                return;
            }

            DebugWriteLine("ConnectionReceiveRequest");

            try
            {
                // Filled in by EndReceive with the sender's address; the reply source is not
                // checked against Address, and its port becomes the transfer port.
                IPEndPoint incomingEndPoint = new IPEndPoint(IPAddress.Any, 0);
                byte[] data = state.UdpSocket.EndReceive(result, ref incomingEndPoint);
                // MaxPayloadSize is passed before the options are decoded, so the reply is parsed
                // with the size in force when the request went out.
                Packet p = Packet.Create(data, MaxPayloadSize);

                if( p.Opcode != Packet.Type.Ack  &&  p.Opcode != Packet.Type.OAck )
                {
                    ErrorPacket ep = p as ErrorPacket;
                    if (ep != null)
                        OnMessage(ep.ErrorString);
                    else
                        OnMessage("Ack or OAck not received");

                    // A server Error packet fails the transfer only once no retries remain;
                    // otherwise it goes to ConnectionRetry, which also ends with ConnectFailed.
                    if (RetryCount == 0)
                    {
                        if (ep != null)
                            OnError(Result.Error, ep.ErrorString);
                        else
                            OnError(Result.Error, "Ack or OAck not received");
                    }
                    else
                    {
                        ConnectionRetry();
                    }
                }
                else
                {
                    DecodeOptions(p);

                    // A payload size of zero is rejected before TotalBlocks is computed, because
                    // it divides by this size.
                    if (MaxPayloadSize == 0)
                    {
                        OnMessage("Maximum payload size is 0");
                        if (RetryCount == 0)
                        {
                            OnError(Result.Error, "Maximum payload size is 0");
                            return;
                        }
                        ConnectionRetry();
                        return;
                    }

                    // The buffer is created only after the reply's options are decoded and the
                    // size is known to be nonzero.
                    CreateBuffer();

                    transferPort = incomingEndPoint.Port;
                    BlockNumber = 1;
                    // One block more than the whole payloads. With a 512-byte size, 1000 bytes
                    // gives 1 + 1 = 2 blocks (512 and 488), and 1024 bytes gives 2 + 1 = 3, the
                    // last one empty to mark the end.
                    TotalBlocks = (TotalBytes / MaxPayloadSize) + 1;
                    BytesTransferred = 0;

                    DebugWriteLine(string.Format("Payload length: {0}, TotalBlocks:{1}", MaxPayloadSize, TotalBlocks));

                    SendBlock();
                }
            }
            catch (SocketException sex)
            {
                StopTimer();
                DebugWriteLine(string.Format("Socket Exception: {0}", sex.Message));
                if (sex.SocketErrorCode == SocketError.ConnectionReset)
                {
                    ConnectionRetry();
                }
                else
                {
                    OnError(Result.Error, sex.Message);
                }
            }
            catch (NullReferenceException ex)
            {
                DebugWriteLine(ex.ToString());
                if (RetryCount == 0)
                {
                    OnError(Result.Error, ex.Message);
                }
                else
                {
                    ConnectionRetry();
                }
            }
            catch (ObjectDisposedException ex)
            {
                // A disposed socket ends the callback with only a debug line and no error event.
                DebugWriteLine(ex.ToString());
            }
            catch (Exception ex)
            {
                OnError(Result.Error, ex.Message);
            }
        }

        #endregion WRQ


        #region Data

        private void SendBlockAgain()
        {
            DebugWriteLine("SendBlockAgain");
            StartTimer(new TimerCallback(GeneralTimeout), blockTimeoutDelay);
            // Blocks go to the port the server answered from, not the request port.
            UdpSocket.BeginSend(currentDataPacket.GetRawData(), currentDataPacket.GetRawData().Length, Address, transferPort, new AsyncCallback(BlockSent), this);
        }

        private int OnReadBlock(int blockNumber)
        {
            int bytesRead = 0;
            if (ReadBlock != null)
            {
                // Every block reuses the buffer from GetBuffer; the handler fills it and sets the
                // data length.
                DataBlockEventArgs dbea = new DataBlockEventArgs(blockNumber, GetBuffer());
                ReadBlock(this, dbea);
                // With no handler, or no data set, the result is 0. The block is then sent empty,
                // which ends the transfer once it is acknowledged.
                if (dbea.GetData() != null)
                {
                    bytesRead = dbea.DataLength;
                }
            }
            DebugWriteLine(String.Format("Block: {0} - {1} bytes", blockNumber, bytesRead));
            return bytesRead;
        }

        private void SendBlock()
        {
            int bytesRead = OnReadBlock(BlockNumber);

            if (bytesRead > 0)
            {
                currentDataPacket = new DataPacket(BlockNumber, GetBuffer(), bytesRead, MaxPayloadSize);
                DebugWriteLine(string.Format("BytesRead={0}", bytesRead));
            }
            else
            {
                // An empty data packet still carries the block number, so the server can
                // acknowledge the end of the file.
                currentDataPacket = new DataPacket(BlockNumber, null, 0, MaxPayloadSize);
            }

            // Reset retry count, in case of failure during previous block.
            ResetRetryCount();

            SendBlockAgain();
        }

        private void BlockSent(IAsyncResult result)
        {
            if (IsClosing)
                return;

            Send state = (Send)result.AsyncState;
            state.StopTimer();
            try
            {
                state.UdpSocket.EndSend(result);
            }
            catch (Exception ex)
            {
                // A failed send or a closed socket ends the transfer with an error.
                OnError(Result.Error, ex.Message);
                return;
            }

            if (StopTransfer)
            {
                OnError(Result.Cancelled, "Cancelled");
                return;
            }

            // This timer covers the wait for this block's Ack; on expiry, SendBlockRetry resends
            // the same packet.
            StartTimer(new TimerCallback(BlockTimeoutOccured), blockTimeoutDelay);

            UdpSocket.BeginReceive(new AsyncCallback(ReceivePacket), this);
        }

        private void BlockTimeoutOccured(object obj)
        {
            DebugWriteLine("BlockTimeout");
            SendBlockRetry();
        }

        private void SendBlockRetry()
        {
            // Pre-decrement: starting from 3, resends happen at 2 and 1, and the transfer fails
            // when the count reaches 0.
            if (--RetryCount > 0)
            {
                OnMessage(string.Format("Send block ({0} tries remaining)", RetryCount));
                SendBlockAgain();
            }
            else
            {
                OnError(Result.Error, "Too many retries");
            }
        }

        private void ReceivePacket(IAsyncResult result)
        {
            if (IsClosing)
                return;

            Send state = (Send)result.AsyncState;
            state.StopTimer();

            if (StopTransfer)
            {
                OnError(Result.Cancelled, "Cancelled");
                return;
            }

            DebugWriteLine("ReceivePacket");

            try
            {
                IPEndPoint incomingEndPoint = new IPEndPoint(IPAddress.Any, 0);
                byte[] data = state.UdpSocket.EndReceive(result, ref incomingEndPoint);

                DebugWriteLine("EndReceive " + data.Length);

                Packet p = Packet.Create(data, MaxPayloadSize);

                // Anything other than an Ack fails the transfer at once, with no retry; an Error
                // packet adds its code and text.
                if (p.Opcode != Packet.Type.Ack)
                {
                    if (p.Opcode == Packet.Type.Error)
                    {
                        ErrorPacket ep = p as ErrorPacket;
                        OnError(Result.Error, string.Format("Error: {0} - {1}", ep.ErrorCode, ep.ErrorString));
                    }
                    else
                    {
                        OnError(Result.Error, string.Format("Ack not received: {0}", (int)p.Opcode));
                    }
                }
                else if (((AckPacket)p).BlockNumber != (BlockNumber & 0xFFFF))
                {
                    // A late or repeated Ack of an earlier block: wait on for this block's Ack.
                    StartTimer(new TimerCallback(BlockTimeoutOccured), blockTimeoutDelay);
                    // The timer restarts at its full delay on each stale Ack, so repeated stale
                    // Acks keep extending the wait.
                    UdpSocket.BeginReceive(new AsyncCallback(ReceivePacket), this);
                }
                else
                {
                    // Bytes are counted only after the matching Ack, so BytesTransferred reflects
                    // what the server has confirmed.
                    BytesTransferred += currentDataPacket.DataLength;


                    // Raise a block complete event at this point.
                    OnBlockComplete(BlockNumber, BytesTransferred, currentDataPacket.DataLength, TotalBlocks, TotalBytes);

                    ++BlockNumber;

                    // A short block ends the transfer. With 512-byte blocks, a 488-byte block
                    // completes it, while a full 512-byte block leads to another read, possibly an
                    // empty one.
                    if (currentDataPacket.DataLength < MaxPayloadSize)
                    {
                        if (result.CompletedSynchronously)
                        {
                            Trace.WriteLine("ReceivePacket OnComplete called syncronously");
                        }
                        OnComplete();
                    }
                    else
                    {
                        SendBlock();
                    }
                }
            }
            catch (NullReferenceException ex)
            {
                // Here a null reference fails the transfer directly, unlike during connection,
                // where it can lead to a retry.
                DebugWriteLine(ex.ToString());
                OnError(Result.Error, ex.Message);
            }
            catch (ObjectDisposedException ex)
            {
                DebugWriteLine(ex.ToString());
            }
            catch (Exception ex)
            {
                DebugWriteLine(ex.ToString());
                OnError(Result.Error, ex.Message);
            }
        }
        #endregion
    }
}
