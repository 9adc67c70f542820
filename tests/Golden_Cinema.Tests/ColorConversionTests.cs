using Xunit;

namespace Golden_Cinema.Tests
{
    public class ColorConversionTests
    {
        [Theory]
        // Dark and blue-dominant: l = 0.3 uses delta / (max + min).
        [InlineData(0.2, 0.2, 0.4, 2.0 / 3, 0.3)]
        // Light and green-dominant: l = 0.7 uses delta / (2 - max - min).
        [InlineData(0.6, 0.8, 0.6, 1.0 / 3, 0.7)]
        public void RgbToHsl_KeepsSaturationTrueOnEachSideOfHalfLightness(double r, double g, double b, double hue, double lightness)
        {
            ColorConversion.RgbToHsl(r, g, b, out double h, out double s, out double l);

            Assert.Equal(hue, h, 6);
            Assert.Equal(1.0 / 3, s, 6);
            Assert.Equal(lightness, l, 6);
        }

        [Fact]
        public void RgbToHsl_WrapsRedDominantHueWithBlueAboveGreen()
        {
            ColorConversion.RgbToHsl(1, 0, 0.5, out double h, out double s, out double l);

            Assert.Equal(11.0 / 12, h, 6);
            Assert.Equal(1, s, 6);
            Assert.Equal(0.5, l, 6);
        }

        [Fact]
        public void GreyHasNoHueOrSaturationAndComesBackGrey()
        {
            ColorConversion.RgbToHsl(0.4, 0.4, 0.4, out double h, out double s, out double l);
            Assert.Equal((0.0, 0.0, 0.4), (h, s, l));

            ColorConversion.HslToRgb(h, s, l, out double r, out double g, out double b);
            Assert.Equal((0.4, 0.4, 0.4), (r, g, b));
        }

        [Theory]
        // Blue's hue offset goes below 0 and wraps; l = 0.5 takes the l + s - l*s branch.
        [InlineData(0.8, 0.4, 0.2)]
        // Red's hue offset goes above 1 and wraps; blue falls on the falling ramp before 2/3.
        [InlineData(1, 0, 0.5)]
        // l < 0.5 takes the l * (1 + s) branch.
        [InlineData(0.2, 0.2, 0.4)]
        public void HslToRgb_GivesBackTheColourThatRgbToHslTook(double red, double green, double blue)
        {
            ColorConversion.RgbToHsl(red, green, blue, out double h, out double s, out double l);
            ColorConversion.HslToRgb(h, s, l, out double r, out double g, out double b);

            Assert.Equal(red, r, 6);
            Assert.Equal(green, g, 6);
            Assert.Equal(blue, b, 6);
        }
    }
}
