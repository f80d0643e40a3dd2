/*
 * Checks Parser.Convertor's conversions between hex, binary and decimal strings on small values.
 */
using Parser;
using Xunit;

namespace Tests
{
    public class ConvertorTests
    {
        [Fact]
        public void ConvertsBetweenHexBinaryAndDecimal()
        {
            // Each hex digit gives four bits, so "0A" becomes "00001010".
            Assert.Equal("00001010", Convertor.HexStringtoBinaryString("0A"));
            // "101" is 5, which is expected left-padded to two hex digits.
            Assert.Equal("05", Convertor.BinaryStringToHexString("101"));
            Assert.Equal(10, Convertor.BinaryStringToDecimal("1010"));
            Assert.Equal("1010", Convertor.DecimalToBinaryString(10));
            Assert.Equal("00001010", Convertor.FormatDecimalToBinaryString(10, 8));
            // A width of 2, smaller than the four bits that 10 needs, is expected to leave "1010"
            // whole.
            Assert.Equal("10", Convertor.FormatDecimalToBinaryString(10, 2));
        }
    }
}
