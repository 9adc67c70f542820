/*
 * Converts colors between RGB and HSL, with every component in the range 0 to 1, and turns a GDI+
 * bitmap into a frozen WPF image. The enhancement filters send each pixel through both
 * conversions.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;

public static class ColorConversion
{
	// Convert RGB to HSL
	public static void RgbToHsl(double r, double g, double b, out double h, out double s, out double l)
	{
		double max = Math.Max(r, Math.Max(g, b));
		double min = Math.Min(r, Math.Min(g, b));
		// Example: r=1, g=0.5, b=0 gives max 1, min 0, l 0.5, s 1/(1+0)=1 and h (0.5/1)/6 ≈ 0.083.
		l = (max + min) / 2;

		if (max == min)
		{
			// Achromatic case (no color)
			h = 0;
			s = 0;
		}
		else
		{
			double delta = max - min;
			s = l > 0.5 ? delta / (2 - max - min) : delta / (max + min);

			if (max == r)
				h = ((g - b) / delta + (g < b ? 6 : 0));
			else if (max == g)
				h = ((b - r) / delta + 2);
			else
				h = ((r - g) / delta + 4);

			h /= 6; // Normalize to [0, 1]
		}
	}

	// Helper function to convert Hue to RGB
	private static double HueToRgb(double p, double q, double t)
	{
		// One wrap is enough for the ±1/3 offsets HslToRgb adds to a hue in 0 to 1.
		if (t < 0) t += 1;
		if (t > 1) t -= 1;
		if (t < 1.0 / 6) return p + (q - p) * 6 * t;
		if (t < 1.0 / 2) return q;
		if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6;
		return p;
	}

	// Convert HSL back to RGB
	public static void HslToRgb(double h, double s, double l, out double r, out double g, out double b)
	{
		if (s == 0)
		{
			r = g = b = l; // Achromatic
		}
		else
		{
			double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
			double p = 2 * l - q;
			r = HueToRgb(p, q, h + 1.0 / 3);
			g = HueToRgb(p, q, h);
			b = HueToRgb(p, q, h - 1.0 / 3);
		}
	}

	// Convert Bitmap to ImageSource
	public static ImageSource ConvertToImageSource(System.Drawing.Bitmap bitmap)
	{
		using (var stream = new MemoryStream())
		{
			bitmap.Save(stream, ImageFormat.Bmp);
			stream.Position = 0;
			var imageSource = new BitmapImage();
			imageSource.BeginInit();
			imageSource.StreamSource = stream;
			// OnLoad decodes during EndInit, so the stream can be disposed on return. Freeze lets
			// an image built on the capture thread be used on the UI thread.
			imageSource.CacheOption = BitmapCacheOption.OnLoad;
			imageSource.EndInit();
			imageSource.Freeze();
			return imageSource;
		}
	}
}
