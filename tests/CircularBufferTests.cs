using Draberia.Collections;
using Xunit;

namespace Draberia.Tests
{
    public class CircularBufferTests
    {
        [Fact]
        public void Placeholder() { Assert.NotNull(new CircularBuffer<string>()); }
    }
}
