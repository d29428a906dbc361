/*
 * Sends a local file through the TFTPClient.Send base class. Start opens the file, enlarges
 * MaxPayloadSize until the file fits in at most 32767 blocks, hooks the base events and starts the
 * transfer. The base asks for each block through ReadBlock, and OnReadBlock fills it from the
 * file. On completion, or on an error that is not retried, the file is closed before this class
 * raises its own Complete or Error event.
 */
using System;
using TFTPClient;
using System.IO;
using System.Diagnostics;

namespace Draberia.ProgramUpdater
{
    class SendFile : TFTPClient.Send
    {
        private FileStream fileStream = null;
        /// <summary>
        /// Port that OnError moves to once the retry count on the current port has come down to 2.
        /// </summary>
        private int altPort;

        public event EventHandler<SendFileErrorEventArgs> Error;
        public event EventHandler<System.EventArgs> Complete;

        private String Rfilename;

        public int AltPort
        {
            get
            {
                return altPort;
            }
            set
            {
                altPort = value;
            }
        }

        public TFTPClient.Result Start(string localFileName, string remoteFileName)
        { 
            if (localFileName != null)
            {
                // With a null localFileName no file is opened and every block read reports zero
                // bytes.
                fileStream = File.OpenRead(localFileName);
                this.TotalBytes = (int)fileStream.Length;
                // Doubles the payload until 32767 blocks cover the file; e.g. if it were 512 and
                // the file 20,000,000 bytes, 512 × 32767 = 16,776,704 is too small, so it becomes
                // 1024.
                while (this.MaxPayloadSize * 32767 < this.TotalBytes)
                {
                    this.MaxPayloadSize *= 2;
                }
                Trace.WriteLine(String.Format("Send file: {0} - {1} ({2} byte payload)", localFileName, fileStream.Length, MaxPayloadSize));
            }
            Rfilename = remoteFileName;
            Trace.WriteLine(String.Format("Start {0}", Rfilename));
            this.ReadBlock += new EventHandler<DataBlockEventArgs>(OnReadBlock);
            base.Complete += new EventHandler<System.EventArgs>(this.OnComplete);
            base.Error += new EventHandler<TFTPClient.ErrorEventArgs>(this.OnError);

            return base.Start(remoteFileName);
        }
        private void OnReadBlock(Object sender, DataBlockEventArgs e)
        {
            if (fileStream != null)
            {
                // Block numbers start at 1, so block 1 is read from offset 0, and block 3 with a
                // 512-byte payload from offset 1024.
                fileStream.Seek((e.BlockNumber - 1) * this.MaxPayloadSize, SeekOrigin.Begin);
                int bytesRequired = e.GetData().Length;
                int bytesRead = 0;

                // Read may return fewer bytes than asked for, so this loops; it stops at end of
                // file, which makes the last block shorter.
                while (bytesRequired > 0 && (fileStream.Position < fileStream.Length))
                {
                    int actualBytesRead = fileStream.Read(e.GetData(), bytesRead, bytesRequired);
                    bytesRead += actualBytesRead;
                    bytesRequired -= actualBytesRead;
                }
                e.DataLength = bytesRead;
            }
            else
            {
                e.DataLength = 0;
            }
        }
        private void OnError(Object sender, TFTPClient.ErrorEventArgs e)
        {
            bool retry = false;

            Trace.WriteLine(String.Format("OnError {0}", Rfilename));
            
            if (e.Result == TFTPClient.Result.ConnectFailed && (RetryCount > 0))
            {
                // At RetryCount 2 the next try goes to AltPort with a fresh retry count; if the
                // port is already AltPort, no retry happens and the error is reported.
                if (RetryCount == 2)
                {
                    if (Port != altPort)
                    {
                        Port = altPort;
                        ResetRetryCount();
                        retry = true;
                    }
                }
                else
                {
                    retry = true;
                }
            }
            if (!retry)
            {
                Cleanup();

                if (this.Error != null)
                {
                    this.Error( this, new SendFileErrorEventArgs(e.Message));
                }
            }
            else
            {
                TryConnect();
            }
        }
        private void OnComplete(Object sender, System.EventArgs e)
        {
            Cleanup();
            Trace.WriteLine(String.Format("OnComplete {0}", Rfilename));
            if (this.Complete != null)
            {
                this.Complete(this, System.EventArgs.Empty);
            }

        }
        private void Cleanup()
        {
            if (fileStream != null)
            {
                fileStream.Close();
                fileStream = null;
            }
        }
    }
}
