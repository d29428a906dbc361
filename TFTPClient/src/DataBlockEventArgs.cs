/*
 * Carries a received block number and its payload to WriteBlock handlers.
 */
namespace TFTPClient
{
    using System;

    public class DataBlockEventArgs : EventArgs
    {
        private int blockNumber;
        private byte[] data;
        private int dataLength;

        public DataBlockEventArgs(int blockNumber,byte[] data)
        {
            this.blockNumber = blockNumber;
            // The array is stored as passed and is not copied.
            this.data = data;
        }

        public int BlockNumber
        {
            get { return blockNumber; }
        }

        public byte[] GetData()
        {
            return data;
        }
        /// <summary>
        /// The constructor never sets DataLength, so it stays 0 unless a handler sets it.
        /// </summary>
        public int DataLength
        {
            get { return dataLength; }
            set { dataLength = value; }
        }

    }
}
