using Draberia.Collections;
using Xunit;

namespace Draberia.Tests
{
    public class CircularBufferTests
    {
        private static CircularBuffer<string> Filled(int size, CircularBuffer<string>.Options option, params string[] items)
        {
            CircularBuffer<string> buffer = new CircularBuffer<string>(size, option);
            foreach (string item in items)
            {
                buffer.AddItem(item);
            }
            return buffer;
        }

        // The command history of the debug windows: Up walks back, Down walks forward and stops
        // at the insert point with an empty line.
        [Fact]
        public void History_BrowsesBackAndForward_StopAtInsertGivesDefault()
        {
            CircularBuffer<string> history = Filled(5, CircularBuffer<string>.Options.StopAtInsert, "one", "two", "three");

            Assert.Equal("three", history.GetPrevious());
            Assert.Equal("two", history.GetPrevious());
            Assert.Equal("one", history.GetPrevious());
            Assert.Equal("one", history.GetPrevious());   // not wrapped yet: stays on the oldest
            Assert.Equal("two", history.GetNext());
            Assert.Equal("three", history.GetNext());
            Assert.Null(history.GetNext());
        }

        [Fact]
        public void FullCircle_AtInsertPoint_RepeatsNewest()
        {
            CircularBuffer<string> history = Filled(5, CircularBuffer<string>.Options.FullCircle, "one", "two");

            Assert.Equal("two", history.GetPrevious());
            Assert.Equal("two", history.GetNext());
        }

        [Fact]
        public void Overfilled_OverwritesOldest_AndBrowsesRoundTheEnd()
        {
            CircularBuffer<string> history = Filled(3, CircularBuffer<string>.Options.StopAtInsert, "a", "b", "c", "d");

            Assert.Equal("d", history.GetPrevious());
            Assert.Equal("c", history.GetPrevious());
            Assert.Equal("b", history.GetPrevious());
            Assert.Equal("d", history.GetPrevious());
        }

        // Exactly full, the insert point is one past the last slot; Down there wraps to the oldest.
        [Fact]
        public void ExactlyFull_DownAtInsertPoint_WrapsToOldest()
        {
            CircularBuffer<string> history = Filled(3, CircularBuffer<string>.Options.StopAtInsert, "a", "b", "c");

            Assert.Equal("a", history.GetNext());
            Assert.Equal("b", history.GetNext());
            Assert.Equal("c", history.GetNext());
            Assert.Null(history.GetNext());
        }
    }
}
