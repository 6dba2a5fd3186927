/*
 * Checks the byte-array integer extensions: the two bytes FE FF from index 1 read as -2 signed but
 * 0xFFFE unsigned, while reads with a positive top byte come back unchanged.
 */
using CustomExtension1;
using Xunit;

namespace DVLFormat.Tests
{
    public class BitConverterExtensionTests
    {
        [Fact]
        public void ToExtInt64_SignExtendsShortNegativesOnly()
        {
            byte[] data = { 0x99, 0xFE, 0xFF, 0x34, 0x12, 0x88, 0x77, 0x66, 0x55, 0x44, 0x33 };

            Assert.Equal(-2L, data.ToExtInt64(data, 2, 1));
            Assert.Equal(0x1234L, data.ToExtInt64(data, 2, 3));
            Assert.Equal(0x3344556677881234L, data.ToExtInt64(data, 8, 3));
            Assert.Equal(0xFFFEUL, data.ToExtUInt64(data, 2, 1));
        }
    }
}
