/*
 * Carries progress figures for one finished block to BlockComplete handlers. The values are fixed
 * at construction and are read-only.
 */
namespace TFTPClient
{
    using System;

    public class BlockCompleteEventArgs : EventArgs
    {
        private int blockNumber;
        private int totalBlocks;
        private int bytesThisBlock;
        private int bytesTransferred;
        private int totalBytes;

        /// <summary>
        /// bytesTransferred comes before bytesThisBlock here, unlike the field order. The receiving
        /// client passes the block's payload length as bytesTransferred and zero for the last three
        /// arguments.
        /// </summary>
        public BlockCompleteEventArgs(int blockNumber, int bytesTransferred, int bytesThisBlock, int totalBlocks, int totalBytes)
        {
            this.blockNumber = blockNumber;
            this.bytesTransferred = bytesTransferred;
            this.totalBlocks = totalBlocks;
            this.totalBytes = totalBytes;
            this.bytesThisBlock = bytesThisBlock;
        }

        public int BlockNumber
        {
            get { return blockNumber; }
        }
        public int BytesTransferred
        {
            get { return bytesTransferred; }
        }
        public int TotalBlocks
        {
            get { return totalBlocks; }
        }
        public int TotalBytes
        {
            get { return totalBytes; }
        }
        public int BytesThisBlock
        {
            get { return bytesThisBlock; }
        }
    }
}
