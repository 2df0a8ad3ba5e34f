/*
 * Checks Code 128 encoding and image drawing against fixed module strings, where each '1' is a
 * black module and each '0' a white one. BarCodeFactory builds a coder for a chosen set, while
 * Code128 picks the set from the data, and both are held to the same expected strings.
 * GenerateBarCode turns the pattern into a bitmap, which is then read back pixel by pixel.
 */
using System;
using System.Drawing;
using Branebex.Common.BarCode;
using Xunit;

namespace Branebex.Common.Tests
{
    public class BarCodeTests
    {
        // Expected patterns as GNU zint 2.11 encodes them (start, data, check symbol, stop).
        private const string ControlInSetA = "1101000010010100011000100010110001000011010010001000110111011101101100011101011";
        private const string HiInSetB = "110100100001100010100010000110100100111101001100011101011";
        private const string DigitsInSetC = "11010011100101100111001000101100011100010110100011011101100011101011";
        /// <summary>
        /// Two lower-case letters followed by eight digits; the dynamic coder has to produce
        /// exactly this longer pattern for "ab12345678".
        /// </summary>
        private const string LowerThenDigits = "1101001000010010110000100100001101011101111010110011100100010110001110001011011000010100110001011101100011101011";

        [Fact]
        public void EachSetEncodesTheStandardPattern()
        {
            Assert.Equal(ControlInSetA, BarCodeFactory.CreateBarCard(BarCodeType.Code128A, "AB\tC").EncodeValue);
            Assert.Equal(HiInSetB, BarCodeFactory.CreateBarCard(BarCodeType.Code128B, "Hi").EncodeValue);
            Assert.Equal(DigitsInSetC, BarCodeFactory.CreateBarCard(BarCodeType.Code128C, "123456").EncodeValue);
        }

        [Fact]
        public void DynamicChoosesTheSetFromTheData()
        {
            // Pure digits give the same pattern as forcing set C, and the tab in "AB\tC" gives the
            // same pattern as forcing set A, so the automatic choice lands on those sets.
            Assert.Equal(DigitsInSetC, BarCodeFactory.CreateBarCard(BarCodeType.Code128, "123456").EncodeValue);
            Assert.Equal(ControlInSetA, new Code128("AB\tC").EncodeCode());
            Assert.Equal(LowerThenDigits, new Code128("ab12345678").EncodeCode());
        }

        /// <summary>
        /// Each row is data that the chosen set can't encode: lower case in A, a tab in B, an odd
        /// digit count or a letter in C, and empty or non-ASCII text for the dynamic coder.
        /// </summary>
        [Theory]
        [InlineData(BarCodeType.Code128A, "abc")]
        [InlineData(BarCodeType.Code128B, "A\tB")]
        [InlineData(BarCodeType.Code128C, "123")]
        [InlineData(BarCodeType.Code128C, "12a4")]
        [InlineData(BarCodeType.Code128, "")]
        [InlineData(BarCodeType.Code128, "é")]
        public void BadDataRaisesBarCodeException(BarCodeType type, string data)
        {
            // The exception must carry the requested type, including Code128 for the dynamic
            // coder.
            var ex = Assert.Throws<BarCodeException>(() => BarCodeFactory.CreateBarCard(type, data).EncodeValue);
            Assert.Equal(type, ex.BarCodeType);
        }

        [Fact]
        public void ImageDrawsTheBarsWithLabelAndAlignment()
        {
            // 57 modules at 2 px each, 6 px left over.
            using (var image = new GenerateBarCode(120, 60, "Hi", BarCodeType.Code128B) { Alignment = AlignmentPosition.Right }.GetImage())
            {
                // Right alignment puts the 6 spare pixels before the bars, so module i spans x = 6
                // + 2i and 6 + 2i + 1; sampling the second pixel of each module at row 10 checks
                // both colour and placement.
                for (int i = 0; i < HiInSetB.Length; i++)
                {
                    var pixel = image.GetPixel(6 + 2 * i + 1, 10);
                    Assert.Equal(HiInSetB[i] == '1' ? Color.Black.ToArgb() : Color.White.ToArgb(), pixel.ToArgb());
                }
                // x = 2 lies in the left margin, which stays white.
                Assert.Equal(Color.White.ToArgb(), image.GetPixel(2, 10).ToArgb());
            }
            var labelled = new GenerateBarCode(120, 60, "Hi", BarCodeType.Code128B) { IncludeLabel = true };
            using (var image = labelled.GetImage())
            {
                // The label band at the bottom is cleared over the first bar (x = 3 centred).
                Assert.Equal(Color.Black.ToArgb(), image.GetPixel(4, 10).ToArgb());
                // Row 59 is inside the label band, so the column that is black at row 10 must be
                // white there.
                Assert.Equal(Color.White.ToArgb(), image.GetPixel(4, 59).ToArgb());
                // Text counts as drawn if any dark pixel shows in columns 40 to 79 across a band
                // one font height tall at the bottom.
                bool text = false;
                for (int x = 40; x < 80; x++)
                    for (int y = 60 - labelled.LabelFont.Height; y < 60; y++)
                        text |= image.GetPixel(x, y).GetBrightness() < 0.5;
                Assert.True(text);
            }
            // At 50 px wide the 57 modules don't fit even at 1 px each, and GetImage throws
            // exactly Exception with this message.
            var ex = Assert.Throws<Exception>(() => new GenerateBarCode(50, 60, "Hi", BarCodeType.Code128B).GetImage());
            Assert.Equal("宽度不够", ex.Message);
        }
    }
}
