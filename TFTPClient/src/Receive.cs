namespace TFTPClient
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// Class used for receieve/reading/getting files from a server
    /// </summary>
    public class Receive : Client
    {
        /// <summary>
        /// Event WriteBlock EvenHandler 
        /// </summary>
        public event EventHandler<DataBlockEventArgs> WriteBlock;

        /// <summary>
        /// The File Name on the remote server to extract 
        /// </summary>
        private string remoteFileName;

        /// <summary>
        /// The server's transfer port: it answers the request from a port of its own, and the
        /// acks go there
        /// </summary>
        private int transferPort;

        /// <summary>
        /// Constructor
        /// </summary>
        public Receive()
        {
        }

        /// <summary>
        /// Start the transfer
        /// </summary>
        /// <param name="remoteFileName">File to get from the server</param>
        /// <returns>Result.Success/Error</returns>
        public Result Start(string remoteFileName)
        {
            try
            {
                this.remoteFileName = remoteFileName;

                this.TryConnect();

                return Result.Success;
            }
            catch (SocketException ex)
            {
                OnError(Result.ConnectFailed, ex.Message);
                return Result.Error;
            }
        }

        /// <summary>
        /// Try Connect to the server sending Read Request
        /// </summary>
        protected void TryConnect()
        {
            if (UdpSocket != null)
            {
                Packet readRequest = new RrqPacket(remoteFileName, RequestPacket.TransferMode.Binary, DefaultOptionString(), "filesize=0");

                DebugWriteLine(string.Format("Try Connect {0} {1}", Address, Port));
                transferPort = Port;
                this.StartTimer(ConnectionTimeout, this.connectTimeoutDelay);
                UdpSocket.BeginSend(readRequest.GetRawData(), readRequest.GetRawData().Length, Address, Port, new AsyncCallback(RequestSent), this);
            }
        }

        /// <summary>
        /// Connection Attempt timeout
        /// </summary>
        /// <param name="o">Sender</param>
        private void ConnectionTimeout(object o)
        {
            DebugWriteLine("ConnectionTimeout In Receive");
            ConnectionRetry();
        }

        /// <summary>
        /// Retry to connect 
        /// </summary>
        private void ConnectionRetry()
        {
            DebugWriteLine(string.Format("Retry {0}", RetryCount));
            if(RetryCount-- > 0)
            {
                OnMessage(string.Format("Retry {0}", RetryCount));
            }

            this.OnError(Result.ConnectFailed, "Receive Can't connect");
        }

        /// <summary>
        /// A request to Tftp Server has been sent
        /// </summary>
        /// <param name="result">Result</param>
        private void RequestSent(IAsyncResult result)
        {
            if (IsClosing)
            {
                return;
            }

            Receive c = (Receive)result.AsyncState;

            DebugWriteLine("RequestSent");
            c.StopTimer();

            try
            {
                c.UdpSocket.EndSend(result);
            }
            catch (SocketException ex)
            {
                OnError(Result.ConnectFailed, ex.Message);
                return;
            }

            if (StopTransfer)
            {
                OnError(Result.Cancelled, "Cancelled");
                return;
            }

            try
            {
                DebugWriteLine("waiting for data");
                this.StartTimer(ConnectionTimeout, this.connectTimeoutDelay);
                UdpSocket.BeginReceive(new AsyncCallback(ReceiveRequest), this);
            }
            catch (SocketException ex)
            {
                StopTimer();
                DebugWriteLine(string.Format("Socket Exception: {0}", ex.Message));

                if (ex.SocketErrorCode == SocketError.ConnectionReset)
                {
                    ConnectionRetry();
                }
                else
                {
                    OnError(Result.ConnectFailed, ex.Message);
                }
            }
        }

        /// <summary>
        /// A response has come from the server, either Ack/OAck or Error
        /// </summary>
        /// <param name="result">Result</param>
        private void ReceiveRequest(IAsyncResult result)
        {
            if (IsClosing)
            {
                return;
            }

            Receive c = (Receive)result.AsyncState;

            DebugWriteLine("ReceiveRequest");
            c.StopTimer();

            if (StopTransfer)
            {
                OnError(Result.Cancelled, "Cancelled");
                return;
            }

            try
            {
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);

                byte[] data = c.UdpSocket.EndReceive(result, ref endPoint);
                transferPort = endPoint.Port;

                Packet receivedPacket = Packet.Create(data, this.MaxPayloadSize);
                if (receivedPacket == null)
                {
                    OnError(Result.Error, "Unknown packet");
                    return;
                }

				if(receivedPacket.Opcode == Packet.Type.Data)
				{
					// first block arrived without an option ack
					ProcessData(receivedPacket);
				}
				else if(receivedPacket.Opcode == Packet.Type.OAck)
				{
					DecodeOptions(receivedPacket);
					SendAck(0);
				}
				else if (receivedPacket.Opcode == Packet.Type.Error)
				{
					ErrorPacket epacket = receivedPacket as ErrorPacket;
					OnError(Result.ConnectFailed, epacket.ErrorString);
				}
				else
				{
					OnError(Result.Error, "Ack or OAck not received");
				}
            }
            catch (SocketException ex)
            {
                StopTimer();
                DebugWriteLine(string.Format("Socket Exception: {0}", ex.Message));
                OnError(Result.ConnectFailed, ex.Message);
            }
            catch (Exception ex)
            {
                DebugWriteLine(string.Format("Socket Exception: {0}", ex.Message));
                OnError(Result.ConnectFailed, ex.Message);
            }
        }

        /// <summary>
        /// Decode Options like file size and block size from the option ack
        /// </summary>
        /// <param name="receivePacket">Response packet</param>
        protected override void DecodeOptions(Packet receivePacket)
        {
            DebugWriteLine("OACK Decode Options");
            base.DecodeOptions(receivePacket);

            OAckPacket ack = receivePacket as OAckPacket;

            string fileSizeOption = ack.Option("filesize");
            if (fileSizeOption != null)
            {
                TotalBytes = Convert.ToInt32(fileSizeOption);
            }
        }

        /// <summary>
        /// Block receive time out
        /// </summary>
        /// <param name="obj">Sender</param>
        private void ReceiveTimeout(object obj)
        {
            DebugWriteLine(string.Format("ReceiveTimeout {0}", Address));
            try
            {
                ReceiveBlockRetry();
            }
            catch (Exception ex)
            {
                DebugWriteLine(string.Format("ReceiveTimeout:{0}", ex.ToString()));
                OnError(Result.ConnectFailed, ex.Message);
            }
        }
        
        /// <summary>
        /// Retry to receieve last block again, resend the ACK
        /// </summary>
        private void ReceiveBlockRetry()
        {
            if (RetryCount-- > 0)
            {
                SendAck(BlockNumber);
            }
            else
            {
                OnError(Result.ConnectFailed, "Block Receive Timeout");
            }
        }

        /// <summary>
        /// Receieve next block from the server
        /// </summary>
        private void ReceiveBlock()
        {
            try
            {
                DebugWriteLine("ReceiveBlock");
                this.StartTimer(ReceiveTimeout, blockTimeoutDelay);
                UdpSocket.BeginReceive(new AsyncCallback(ReceiveBlock), this);
            }
            catch (SocketException ex)
            {
                OnError(Result.ConnectFailed, ex.Message);
            }
        }

        /// <summary>
        /// A Block of data has been received
        /// </summary>
        /// <param name="result">Result</param>
        private void ReceiveBlock(IAsyncResult result)
        {
            if (IsClosing)
            {
                return;
            }

            try
            {
                Receive c = (Receive)result.AsyncState;
                c.StopTimer();

                IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);

                byte[] data = c.UdpSocket.EndReceive(result, ref endPoint);

                Packet receivedPacket = Packet.Create(data, MaxPayloadSize);

                ProcessData(receivedPacket);
            }
            catch(Exception e)
            {
                DebugWriteLine(e.ToString());
                OnError(Result.ConnectFailed, e.Message);
            }
        }

        /// <summary>
        /// Raise WriteBlock Event 
        /// </summary>
        /// <param name="blockNumber">Block number</param>
        /// <param name="data">Data</param>
        private void OnWriteBlock(int blockNumber,byte[] data)
        {
            if (WriteBlock != null)
            {
                WriteBlock(this, new DataBlockEventArgs(blockNumber, data));
            }
        }

        /// <summary>
        /// Data has been received lets ask the parent what to do with it
        /// </summary>
        /// <param name="receivePacket">Packet</param>
        private void ProcessData(Packet receivePacket)
        {
            DebugWriteLine("Receive ProcessData");
            if (receivePacket.Opcode != Packet.Type.Data)
            {
                ErrorPacket error = receivePacket as ErrorPacket;
                if (error != null)
                {
                    OnError(Result.Error, error.ErrorString);
                }
                else
                {
                    OnError(Result.ConnectFailed, "ProcessData");
                }

                return;
            }

            DataPacket dataPacket = receivePacket as DataPacket;
            BlockNumber = dataPacket.BlockNumber;

            // write block
            OnWriteBlock(this.BlockNumber, dataPacket.GetData());
            OnBlockComplete(this.BlockNumber, dataPacket.GetData().Length,0,0,0);

            if (dataPacket.IsLastBlock)
            {
                DebugWriteLine("Receive OnComplete");
                // all done
                OnComplete();
                return;
            }
            else
            {
                // need to send an ACK for the last packet
                SendAck(BlockNumber);
            }
        }

        /// <summary>
        /// Send an ACK for @param blockNumber 
        /// </summary>
        /// <param name="blockNumber">Ack block number</param>
        private void SendAck(int blockNumber)
        {
            DebugWriteLine("Receive SendAck");
            AckPacket ack = new AckPacket(blockNumber);
            this.StartTimer(this.GeneralTimeout, this.blockTimeoutDelay);

            UdpSocket.BeginSend(
                ack.GetRawData(), ack.GetRawData().Length,
                Address, transferPort, new AsyncCallback(AckSent), this);
        }

        /// <summary>
        /// Ack has been sent, let get the data for the block
        /// </summary>
        /// <param name="result">Result</param>
        private void AckSent(IAsyncResult result)
        {
            if (IsClosing)
            {
                return;
            }

            if (UdpSocket != null)
            {
                DebugWriteLine("Receive Ack Sent");
                Receive c = (Receive)result.AsyncState;

                try
                {
                    c.UdpSocket.EndSend(result);
                }
                catch (SocketException ex)
                {
                    OnError(Result.ConnectFailed, ex.Message);
                    return;
                }

                c.StopTimer();

                ReceiveBlock();
            }
        }
    }
}
