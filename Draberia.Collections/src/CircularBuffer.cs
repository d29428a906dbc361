using System;
using System.Collections;
using System.Collections.Generic;

namespace Draberia.Collections
{
    /// <summary>
    /// Wraps an array into a circular buffer
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CircularBuffer<T> : IEnumerable<T>, IEnumerable, IEnumerator<T>
    {
        public enum Options
        {
            FullCircle,             // Iterate through the whole buffer
            StopAtInsert            // Stop at the insert point when browsing forward
        }

        /// <summary>
        /// Buffer size
        /// </summary>
        public int Size { get { return mBuffer.Length; } }

        /// <summary>
        /// Indexer, wraps if index greater than the buffer size
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public T this[int Index]
        {
            get
            {
                // A negative Index gives a negative remainder and throws IndexOutOfRangeException.
                return mBuffer[Index % Size];
            }
            set
            {
                mCurrentIndex = Index % Size;
                // Put the browse position one slot before the written slot, wrapping from 0 to
                // Size - 1. With Size 4 and Index 4, it writes slot 0 and sets the browse position
                // to 3.
                mBrowseIndex = mCurrentIndex == 0 ? Size - 1 : mCurrentIndex - 1 ;
                mBuffer[mCurrentIndex] = value;
            }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Size">Size of buffer (default 32)</param>
        public CircularBuffer(int Size, Options Option)
        {
            // A size of zero would make every modulo in the indexer divide by zero.
            if(Size <= 0)
            {
                throw new ArgumentException("Size must be greater than 0");
            }
            mBuffer = new T[Size];
            mCurrentIndex = 0;
            mBrowseIndex = 0;
            mIterIndex = -1;
            mOption = Option;
        }

        public CircularBuffer() : this(32, Options.FullCircle)
        {
        }

        /// <summary>
        /// Inserts Item in to the buffer
        /// </summary>
        /// <param name="Item"></param>
        public void AddItem(T Item)
        {
            if(mCurrentIndex == Size)
            {
                mCurrentIndex = 0;
            }
            mBuffer[mCurrentIndex] = Item;
            // mCurrentIndex may equal Size after this, and AddItem wraps it to 0 on the next call.
            // Browsing starts just past the newest item, so the first GetPrevious returns that
            // item.
            mBrowseIndex = mCurrentIndex = mCurrentIndex + 1;
        }

        /// <summary>
        /// Gets the previous item in the buffer, wrapping round if necessary
        /// </summary>
        /// <returns></returns>
        public T GetPrevious()
        {
            if (mBrowseIndex == 0)
            {
                mBrowseIndex = Size - 1;
                if (mBuffer[mBrowseIndex] == null)
                {
                    // Slot Size - 1 still holds null, so the buffer has not wrapped yet; stay at
                    // slot 0 rather than return an empty slot. This only applies when T is
                    // nullable.
                    mBrowseIndex = 0;
                }
            }
            else
            {
                mBrowseIndex--;
            }
            return mBuffer[mBrowseIndex];
        }

        /// <summary>
        /// Gets the next item in the buffer, returns the default value when it has reached the insert point
        /// if Option is Options.StopAtInsert
        /// </summary>
        /// <returns></returns>
        public T GetNext()
        {
            // When the next step would land on the insert point, FullCircle keeps mBrowseIndex
            // where it is and returns the same item again.
            if (mBrowseIndex + 1 != mCurrentIndex)
            {
                mBrowseIndex++;
                if (mBrowseIndex >= Size)
                {
                    mBrowseIndex = 0;
                }
            }
            else if(mOption == Options.StopAtInsert)
            {
                return default(T);
            }
            return mBuffer[mBrowseIndex];
        }

        #region IEnumerable Members

        /// <summary>
        /// Yields raw array order from slot 0, not oldest to newest, and includes slots that were
        /// never written.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Size; ++i)
            {
                yield return mBuffer[i];
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            for (int i = 0; i < Size; ++i)
            {
                yield return mBuffer[i];
            }
        }

        #endregion

        #region IEnumerator<T> Members

        public T Current
        {
            get { return this[mIterIndex]; }
        }

        #endregion

        #region IEnumerator Members

        object IEnumerator.Current
        {
            get { return this[mIterIndex]; }
        }

        public bool MoveNext()
        {
            ++mIterIndex;
            // Once past the end, the index resets to -1, so the next MoveNext starts again at slot
            // 0.
            bool HadNext = mIterIndex < Size;
            if(!HadNext)
            {
                Reset();
            }
            return HadNext;
        }

        public void Reset()
        {
            mIterIndex = -1;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        #region Private Fields

        T[] mBuffer;
        int mCurrentIndex;
        int mIterIndex;
        int mBrowseIndex;
        Options mOption;

        #endregion
    }
}
