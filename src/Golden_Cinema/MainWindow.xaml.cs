/*
 * Captures the desktop of output 0 on adapter 0 through DXGI desktop duplication, applies the
 * color effect chosen by one of three buttons and streams the result to a FullscreenWindow. Each
 * button click stores the effect name, replaces the fullscreen window and queues a new capture
 * loop on the thread pool behind the previous one. The loop copies each new frame through a
 * CPU-readable staging texture into a 32-bit bitmap, runs the effect over managed byte arrays,
 * converts the result with ColorConversion and posts it to the window's dispatcher. The Direct3D
 * objects are created once in the constructor and shared by every loop. They are released when
 * this window closes, after the last loop has finished.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using Device = SharpDX.Direct3D11.Device;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using SharpDX.Direct3D;

namespace Golden_Cinema
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The window the newest capture loop draws into; it is replaced on every effect button
        /// click.
        /// </summary>
        private FullscreenWindow _fullscreenWindow;
        /// <summary>
        /// Read by the capture loop on every frame. "3D", "Movie" and "Sport" select a filter, and
        /// any other value passes frames through unchanged.
        /// </summary>
        private string _selectedEffect = "";
        private Factory1 _factory;
        private Adapter _adapter;
        private Output _output;
        private Output1 _output1;
        private Device _device;
        /// <summary>
        /// Frames are acquired from this duplication one at a time, and each must be released
        /// before the next acquire.
        /// </summary>
        private OutputDuplication _duplicatedOutput;
        /// <summary>
        /// CPU-readable copy target. It is created on first use and recreated when the frame size
        /// changes.
        /// </summary>
        private Texture2D _stagingTexture;
        /// <summary>
        /// Starts completed so the first loop has nothing to wait for; each new loop is chained
        /// after the task stored here.
        /// </summary>
        private Task _captureTask = Task.CompletedTask;

        public MainWindow()
        {
            InitializeComponent();
            // Runs before any button can be clicked, so every capture loop finds the duplication
            // objects already created.
            InitializeDirect3D();
        }

        /// <summary>
        /// Each effect button sets the name the loop reads and then reopens the fullscreen window.
        /// </summary>
        private void ThreeDDisplayButton_Click(object sender, RoutedEventArgs e)
        {
            _selectedEffect = "3D";
            OpenWindow();
        }

        private void MovieDisplayButton_Click(object sender, RoutedEventArgs e)
        {
            _selectedEffect = "Movie";
            OpenWindow();
        }

        private void SportDisplayButton_Click(object sender, RoutedEventArgs e)
        {
            _selectedEffect = "Sport";
            OpenWindow();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Shutting down closes this window as well, which runs the cleanup in OnClosed.
            Application.Current.Shutdown();
        }

        private void OpenWindow()
        {
            // Closing the old window makes its loop see IsVisible false and finish, which lets the
            // loop queued below start.
            _fullscreenWindow?.Close();
            _fullscreenWindow = new FullscreenWindow();
            _fullscreenWindow.Show();
            // Started after Show, because a loop ends as soon as its window is not visible.
            RestartCaptureProcess();
        }

        private void RestartCaptureProcess()
        {
            if (_fullscreenWindow != null)
            {
                // The capture loop runs on a thread pool thread and serves only this window. Each
                // click starts a new loop once the previous one has ended, failed or not, so only
                // one loop uses the duplication, the context and the staging texture.
                var window = _fullscreenWindow;
                // Copied into locals so that a later click, which replaces both fields, cannot
                // change what this loop waits for or draws into.
                var previousLoop = _captureTask;
                _captureTask = Task.Run(async () =>
                {
                    // WhenAny completes when the previous loop does and does not rethrow that
                    // loop's exception.
                    await Task.WhenAny(previousLoop);
                    await CaptureAndProcessScreenAsync(window);
                });
            }
        }

        private void InitializeDirect3D()
        {
            _factory = new Factory1();
            // Adapter 0 and its output 0 are used. The device is created on that same adapter
            // because desktop duplication needs a device from the adapter the output belongs to.
            _adapter = _factory.GetAdapter(0);
            _output = _adapter.Outputs[0];
            _output1 = _output.QueryInterface<Output1>();

            // BgraSupport lets the device work with BGRA surfaces, the four-byte layout the
            // capture copies pixel for pixel.
            _device = new Device(_adapter, DeviceCreationFlags.BgraSupport);

            _duplicatedOutput = _output1.DuplicateOutput(_device);
        }

        // ===================== Async capture & display =====================
        private async Task CaptureAndProcessScreenAsync(FullscreenWindow window)
        {
            // Restarted each frame so the delay below covers only the time left in a 16 ms slot.
            var stopwatch = new System.Diagnostics.Stopwatch();

            // Repeats until the window is hidden or closed, by its exit button or by OpenWindow.
            while (window.IsVisible)
            {
                stopwatch.Restart(); // Start timing this frame

                // Null when no new desktop frame was ready or the capture failed. That iteration
                // then skips processing, but the delay still applies.
                using var screenshot = CaptureScreenWithDirect3D();
                if (screenshot != null)
                {
                    try
                    {
                        // Apply selected effect
                        using var processed = ApplyEnhancement(screenshot, _selectedEffect);

                        // Each effect returns a new bitmap, and with no effect chosen the
                        // screenshot itself comes back. The BMP bytes are decoded here, so both
                        // bitmaps can be disposed at the end of the iteration.
                        var imageSource = ColorConversion.ConvertToImageSource(processed);

                        // Update the image on the UI thread asynchronously
                        _ = window.Dispatcher.InvokeAsync(() =>
                        {
                            // The returned operation is discarded, so the loop does not wait for
                            // the UI thread to apply the image.
                            window.UpdateImageSource(imageSource);
                        });
                    }
                    catch (Exception)
                    {
                        // Ignore processing errors without blocking capture
                    }
                }

                // Calculate delay to maintain ~60 FPS (16 ms per frame)
                var elapsed = (int)stopwatch.ElapsedMilliseconds;
                // Example: a frame that took 10 ms waits 6 ms more; a frame that took 16 ms or
                // longer starts the next one at once.
                int delay = 16 - elapsed;
                if (delay > 0)
                {
                    await Task.Delay(delay);
                }
            }
        }

        // Direct3D screen capture
        private Bitmap CaptureScreenWithDirect3D()
        {
            Bitmap bitmap = null;

            // A zero timeout returns at once. When no desktop update has arrived since the last
            // frame, the call reports failure and the frame is skipped.
            var result = _duplicatedOutput.TryAcquireNextFrame(0, out var frameInfo, out var desktopResource);

            // Only a successful acquire that yields a resource reaches the try block, whose
            // finally releases the frame.
            if (!result.Success || desktopResource == null)
                return null;

            try
            {
                using (desktopResource)
                using (var texture = desktopResource.QueryInterface<Texture2D>())
                {
                    var desc = texture.Description;

                    // The staging texture is rebuilt only when the desktop size changes, such as
                    // after a resolution switch, since CopyResource needs matching dimensions.
                    if (_stagingTexture == null ||
                        _stagingTexture.Description.Width != desc.Width ||
                        _stagingTexture.Description.Height != desc.Height)
                    {
                        _stagingTexture?.Dispose();
                        // Starts from the frame's description so format and size match, then turns
                        // it into an unbound resource the CPU can read and the GPU can copy into.
                        var stagingDesc = desc;
                        stagingDesc.Usage = ResourceUsage.Staging;
                        stagingDesc.CpuAccessFlags = CpuAccessFlags.Read;
                        stagingDesc.BindFlags = BindFlags.None;
                        stagingDesc.OptionFlags = ResourceOptionFlags.None;
                        _stagingTexture = new Texture2D(_device, stagingDesc);
                    }

                    // The acquired desktop texture is not CPU-readable, so the GPU copies it into
                    // the staging texture first.
                    _device.ImmediateContext.CopyResource(texture, _stagingTexture);

                    // Mapping waits for that copy and exposes the texture memory, whose rows are
                    // RowPitch bytes apart.
                    var dataBox = _device.ImmediateContext.MapSubresource(
                        _stagingTexture,
                        0,
                        MapMode.Read,
                        SharpDX.Direct3D11.MapFlags.None);

                    int width = _stagingTexture.Description.Width;
                    int height = _stagingTexture.Description.Height;
                    int bytesPerPixel = 4; // BGRA

                    // Format32bppArgb stores each pixel in memory as blue, green, red, alpha, so
                    // BGRA texels copy over byte for byte without reordering.
                    bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);

                    var bitmapRect = new Rectangle(0, 0, width, height);
                    var bitmapData = bitmap.LockBits(bitmapRect, ImageLockMode.WriteOnly, bitmap.PixelFormat);

                    try
                    {
                        // When both row strides agree, the whole image moves in one block through
                        // a managed buffer.
                        if (dataBox.RowPitch == bitmapData.Stride)
                        {
                            int totalBytes = dataBox.RowPitch * height;
                            byte[] buffer = new byte[totalBytes];
                            Marshal.Copy(dataBox.DataPointer, buffer, 0, totalBytes);
                            Marshal.Copy(buffer, 0, bitmapData.Scan0, totalBytes);
                        }
                        else
                        {
                            // Otherwise only width * 4 bytes of each row are copied, skipping any
                            // row padding; for example, a 1920-pixel row copies 7680 bytes
                            // whatever either pitch is.
                            byte[] rowBuffer = new byte[width * bytesPerPixel];
                            for (int row = 0; row < height; row++)
                            {
                                int sourceOffset = row * dataBox.RowPitch;
                                int destOffset = row * bitmapData.Stride;

                                Marshal.Copy(
                                    IntPtr.Add(dataBox.DataPointer, sourceOffset),
                                    rowBuffer,
                                    0,
                                    rowBuffer.Length);

                                Marshal.Copy(
                                    rowBuffer,
                                    0,
                                    IntPtr.Add(bitmapData.Scan0, destOffset),
                                    rowBuffer.Length);
                            }
                        }
                    }
                    finally
                    {
                        // Both unlocks run even if a copy throws; the frame itself is released in
                        // the outer finally.
                        bitmap.UnlockBits(bitmapData);
                        _device.ImmediateContext.UnmapSubresource(_stagingTexture, 0);
                    }

                    return bitmap;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on every path after a successful acquire, including the return inside the
                // try. DXGI does not hand out the next frame while this one is still held.
                _duplicatedOutput.ReleaseFrame();
            }

            // Reached only after an exception. The bitmap is null unless the failure came after it
            // was created.
            return bitmap;
        }

        private Bitmap ApplyEnhancement(Bitmap screenshot, string effect)
        {
            // A null screenshot gives null, but the capture loop only calls this with a non-null
            // bitmap.
            if (screenshot == null) return null;

            switch (effect)
            {
                case "Movie":
                    return ApplyMovieEnhancement(screenshot);
                case "Sport":
                    return ApplySportEnhancement(screenshot);

                case "3D":
                    return Apply3DEnhancement(screenshot, depthFactor: 2.0f, colorBoost: 1.3f, sharpness: 1.0f);

                // Any other name, including the initial empty string, returns the input bitmap
                // itself.
                default:
                    return screenshot;
            }
        }

        // ===================== 3D Enhancement =====================
        public static Bitmap Apply3DEnhancement(Bitmap sourceImage,
            float depthFactor = 2.0f, float colorBoost = 1.3f, float sharpness = 1.0f)
        {
            // Builds a stereo-style image: red comes from pixels shifted one way and blue and
            // green from pixels shifted the other way. The combined image is then color-boosted
            // and sharpened.
            int width = sourceImage.Width;
            int height = sourceImage.Height;
            // Locking the 32-bit capture as Format24bppRgb makes GDI+ provide converted data with
            // three bytes per pixel in blue, green, red order, which every index below assumes.
            Bitmap enhancedImage = new Bitmap(width, height, PixelFormat.Format24bppRgb);

            // Lock bits for direct memory access
            BitmapData srcData = sourceImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            BitmapData dstData = enhancedImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

            // One stride sizes all buffers and indexes both images, since both are 24-bit and
            // equally wide.
            int stride = srcData.Stride;
            int byteCount = stride * height;
            byte[] srcBuffer = new byte[byteCount];
            byte[] leftBuffer = new byte[byteCount];
            byte[] rightBuffer = new byte[byteCount];
            byte[] stereoBuffer = new byte[byteCount];

            // Copy source image to managed buffer
            Marshal.Copy(srcData.Scan0, srcBuffer, 0, byteCount);
            // The source is unlocked once its bytes are copied; the destination stays locked until
            // the final copy.
            sourceImage.UnlockBits(srcData);

            // Precompute sine & cosine tables
            double[] sinTable = new double[width];
            for (int x = 0; x < width; x++)
            {
                // The table spans one full sine period across the width: 0 at the left edge, 1 a
                // quarter of the way in, -1 at three quarters.
                double angle = (x / (double)width) * Math.PI * 2;
                sinTable[x] = Math.Sin(angle);
            }
            double[] cosTable = new double[height];
            for (int y = 0; y < height; y++)
            {
                double angle = (y / (double)height) * Math.PI * 2;
                cosTable[y] = Math.Cos(angle);
            }

            // Create stereo channels (can be parallelized by row)
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    // idx points at blue, idx + 1 at green and idx + 2 at red. Example with
                    // depthFactor 2: a white pixel a quarter of the way across shifts 2 * 0.5 * 10
                    // * 1 = 10 columns, mid-grey 0 columns, black -10 columns.
                    int idx = y * stride + x * 3;

                    // Calculate combined brightness
                    float luminance = (srcBuffer[idx] + srcBuffer[idx + 1] + srcBuffer[idx + 2]) / 765f;

                    // Calculate horizontal shift based on brightness
                    int shiftAmount = (int)(depthFactor * (luminance - 0.5f) * 10 * sinTable[x]);

                    // Shift coordinates using precomputed sine table
                    int leftX = Clamp(x + shiftAmount, 0, width - 1);
                    // leftX was clamped to the row, so large shifts near the edges reuse the first
                    // or last column.
                    int idxLeft = y * stride + leftX * 3;

                    // The left buffer keeps this pixel's blue and green and takes red from the
                    // shifted pixel.
                    leftBuffer[idx] = srcBuffer[idx];
                    leftBuffer[idx + 1] = srcBuffer[idx + 1];
                    leftBuffer[idx + 2] = srcBuffer[idxLeft + 2];

                    // Right channel: Shift in the opposite direction
                    int rightX = Clamp(x - shiftAmount, 0, width - 1);
                    int idxRight = y * stride + rightX * 3;

                    // The right buffer takes blue and green from the opposite shift and keeps this
                    // pixel's own red.
                    rightBuffer[idx] = srcBuffer[idxRight];
                    rightBuffer[idx + 1] = srcBuffer[idxRight + 1];
                    rightBuffer[idx + 2] = srcBuffer[idx + 2];
                }
            }

            // Combine stereo pair and apply color boost
            for (int y = 0; y < height; y++)
            {
                // Only width * 3 bytes per row are written. Blue and green come from rightBuffer
                // and red from leftBuffer, each multiplied by colorBoost and capped at 255; for
                // example, 200 * 1.3 = 260 becomes 255.
                for (int i = y * stride; i < y * stride + width * 3; i += 3)
                {
                    stereoBuffer[i] = (byte)Math.Min(255, (rightBuffer[i] * colorBoost));
                    stereoBuffer[i + 1] = (byte)Math.Min(255, (rightBuffer[i + 1] * colorBoost));
                    stereoBuffer[i + 2] = (byte)Math.Min(255, leftBuffer[i + 2] * colorBoost);
                }
            }

            // Apply sharpness filter
            byte[] sharpenedBuffer = new byte[byteCount];

            // First copy edges directly
            for (int y = 0; y < height; y++)
            {
                // The first and last pixel of each row are copied unfiltered, because the 3x3
                // kernel would read outside the image there.
                int rowIdx = y * stride;
                int lastColIdx = y * stride + (width - 1) * 3;

                for (int i = 0; i < 3; i++)
                {
                    sharpenedBuffer[rowIdx + i] = stereoBuffer[rowIdx + i];
                    sharpenedBuffer[lastColIdx + i] = stereoBuffer[lastColIdx + i];
                }
            }

            // Top and bottom rows are copied the same way; colIdx is the pixel's offset within row
            // 0.
            for (int x = 0; x < width; x++)
            {
                int colIdx = x * 3;
                int lastRowIdx = (height - 1) * stride + x * 3;

                for (int i = 0; i < 3; i++)
                {
                    sharpenedBuffer[colIdx + i] = stereoBuffer[colIdx + i];
                    sharpenedBuffer[lastRowIdx + i] = stereoBuffer[lastRowIdx + i];
                }
            }

            // Apply kernel to inner pixels
            int[,] kernel = new int[,]
            {
                { -1, -1, -1 },
                { -1,  9, -1 },
                { -1, -1, -1 }
            };

            // The kernel weights sum to 1 (9 - 8), so a flat area keeps its value, for example 9 *
            // 100 - 8 * 100 = 100. A pixel that differs from its neighbors is pushed further from
            // them.
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    int idx = y * stride + x * 3;
                    int b = 0, g = 0, r = 0;

                    for (int ky = -1; ky <= 1; ky++)
                    {
                        for (int kx = -1; kx <= 1; kx++)
                        {
                            int neighborIdx = (y + ky) * stride + (x + kx) * 3;
                            int weight = kernel[ky + 1, kx + 1];

                            b += stereoBuffer[neighborIdx] * weight;
                            g += stereoBuffer[neighborIdx + 1] * weight;
                            r += stereoBuffer[neighborIdx + 2] * weight;
                        }
                    }

                    // Sums can be negative or above 255, so they are scaled by sharpness and
                    // clamped; with sharpness 1.0 the kernel result is used as is.
                    sharpenedBuffer[idx] = (byte)Clamp((int)(b * sharpness), 0, 255);
                    sharpenedBuffer[idx + 1] = (byte)Clamp((int)(g * sharpness), 0, 255);
                    sharpenedBuffer[idx + 2] = (byte)Clamp((int)(r * sharpness), 0, 255);
                }
            }

            // Copy final result to destination image
            Marshal.Copy(sharpenedBuffer, 0, dstData.Scan0, byteCount);
            // The caller owns the returned bitmap; sourceImage is left to the caller as well.
            enhancedImage.UnlockBits(dstData);

            return enhancedImage;
        }

        private static int Clamp(int value, int min, int max)
        {
            // Bounds are inclusive: Clamp(-3, 0, 255) is 0 and Clamp(300, 0, 255) is 255.
            return value < min ? min : (value > max ? max : value);
        }

        // ===================== Movie Enhancement =====================
        private Bitmap ApplyMovieEnhancement(Bitmap bitmap)
        {
            // Raises contrast by 1.1 around mid-grey, then multiplies HSL saturation by 1.2 and
            // caps it at 1. With brightnessShift 0 and gammaCorrection 1, those two steps leave
            // values unchanged.
            int width = bitmap.Width;
            int height = bitmap.Height;

            Bitmap enhancedImage = new(width, height, PixelFormat.Format32bppArgb);
            Rectangle rect = new(0, 0, width, height);

            BitmapData srcData = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData dstData = enhancedImage.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            int bytesPerPixel = 4;
            // The whole locked area, row padding included, is copied in and out, but only the four
            // bytes of each pixel are computed.
            int byteCount = srcData.Stride * height;
            byte[] pixels = new byte[byteCount];
            byte[] result = new byte[byteCount];

            Marshal.Copy(srcData.Scan0, pixels, 0, byteCount);

            double saturationFactor = 1.2;
            double contrast = 1.1;
            double brightnessShift = 0.0;
            double gammaCorrection = 1.0;

            for (int y = 0; y < height; y++)
            {
                int rowStart = y * srcData.Stride;
                for (int x = 0; x < width; x++)
                {
                    int idx = rowStart + (x * bytesPerPixel);

                    // Read original RGB, then apply contrast/brightness
                    double rOrig = pixels[idx + 2] / 255.0;
                    double gOrig = pixels[idx + 1] / 255.0;
                    double bOrig = pixels[idx] / 255.0;

                    // Example: a channel at 0.8 becomes (0.3 * 1.1) + 0.5 = 0.83. Results outside
                    // 0 to 1 are clamped next, so the HSL conversion gets valid input.
                    double r = ((rOrig - 0.5) * contrast) + 0.5 + brightnessShift;
                    double g = ((gOrig - 0.5) * contrast) + 0.5 + brightnessShift;
                    double b = ((bOrig - 0.5) * contrast) + 0.5 + brightnessShift;

                    // Clamp RGB
                    r = Math.Min(Math.Max(r, 0.0), 1.0);
                    g = Math.Min(Math.Max(g, 0.0), 1.0);
                    b = Math.Min(Math.Max(b, 0.0), 1.0);

                    // Convert from RGB to HSL
                    ColorConversion.RgbToHsl(r, g, b, out double h, out double s, out double l);

                    // Boost saturation in HSL
                    s *= saturationFactor;
                    // The cap keeps saturation within the range HslToRgb expects. Grey pixels have
                    // s 0 and stay grey.
                    if (s > 1f)
                    {
                        s = 1f;
                    }

                    // Convert back from HSL to RGB
                    ColorConversion.HslToRgb(h, s, l, out double newR, out double newG, out double newB);

                    // Apply gamma correction
                    if (gammaCorrection != 1.0)
                    {
                        newR = Math.Pow(newR, 1.0 / gammaCorrection);
                        newG = Math.Pow(newG, 1.0 / gammaCorrection);
                        newB = Math.Pow(newB, 1.0 / gammaCorrection);
                    }

                    // Scale back to 0-255
                    result[idx] = (byte)(Math.Min(Math.Max(newB * 255, 0), 255)); // Blue
                    result[idx + 1] = (byte)(Math.Min(Math.Max(newG * 255, 0), 255)); // Green
                    result[idx + 2] = (byte)(Math.Min(Math.Max(newR * 255, 0), 255)); // Red
                    result[idx + 3] = 255; // Alpha
                }
            }

            Marshal.Copy(result, 0, dstData.Scan0, byteCount);
            bitmap.UnlockBits(srcData);
            enhancedImage.UnlockBits(dstData);

            return enhancedImage;
        }

        // ===================== Sports Enhancement =====================
        private Bitmap ApplySportEnhancement(Bitmap bitmap)
        {
            // Applies a stronger contrast of 1.5 to byte values around 128, then the same HSL
            // saturation boost as the movie effect.
            int width = bitmap.Width;
            int height = bitmap.Height;

            Bitmap enhancedImage = new(width, height, PixelFormat.Format32bppArgb);
            Rectangle rect = new(0, 0, width, height);

            BitmapData srcData = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData dstData = enhancedImage.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            int bytesPerPixel = 4;
            int byteCount = srcData.Stride * height;
            byte[] pixels = new byte[byteCount];
            byte[] result = new byte[byteCount];

            Marshal.Copy(srcData.Scan0, pixels, 0, byteCount);

            float contrastFactor = 1.5f;
            double saturationFactor = 1.2;

            for (int y = 0; y < height; y++)
            {
                int rowStart = y * srcData.Stride;
                for (int x = 0; x < width; x++)
                {
                    int idx = rowStart + (x * bytesPerPixel);
                    // Example: 200 becomes (72 * 1.5) + 128 = 236, and 40 becomes -4, which is
                    // clamped to 0 next.
                    int r = (int)(((pixels[idx + 2] - 128) * contrastFactor) + 128);
                    int g = (int)(((pixels[idx + 1] - 128) * contrastFactor) + 128);
                    int b = (int)(((pixels[idx] - 128) * contrastFactor) + 128);

                    r = Math.Min(Math.Max(r, 0), 255);
                    g = Math.Min(Math.Max(g, 0), 255);
                    b = Math.Min(Math.Max(b, 0), 255);

                    var rF = r / 255.0;
                    var gF = g / 255.0;
                    var bF = b / 255.0;

                    // Convert to HSL
                    ColorConversion.RgbToHsl(rF, gF, bF, out double hue, out double sat, out double light);

                    // Boost saturation
                    sat *= saturationFactor;
                    if (sat > 1f) sat = 1f;

                    // Convert back to RGB
                    ColorConversion.HslToRgb(hue, sat, light, out double newR, out double newG, out double newB);

                    // The cast to int truncates, so 0.999 * 255 = 254.7 becomes 254; the clamp
                    // keeps the value within a byte.
                    result[idx + 2] = (byte)Math.Min(Math.Max((int)(newR * 255), 0), 255);
                    result[idx + 1] = (byte)Math.Min(Math.Max((int)(newG * 255), 0), 255);
                    result[idx] = (byte)Math.Min(Math.Max((int)(newB * 255), 0), 255);
                    result[idx + 3] = 255; // Alpha
                }
            }

            Marshal.Copy(result, 0, dstData.Scan0, byteCount);
            bitmap.UnlockBits(srcData);
            enhancedImage.UnlockBits(dstData);

            return enhancedImage;
        }

        // ===================== Cleanup =====================
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The capture loop stops once its window closes. It is waited for so that it no longer
            // uses these objects when they are released.
            _fullscreenWindow?.Close();
            // WaitAny blocks until the loop ends and does not throw if the loop faulted.
            Task.WaitAny(_captureTask);
            // Resources are released in reverse order of creation, starting with the staging
            // texture that belongs to the device.
            _stagingTexture?.Dispose();
            _duplicatedOutput?.Dispose();
            _device?.Dispose();
            _output1?.Dispose();
            _output?.Dispose();
            _adapter?.Dispose();
            _factory?.Dispose();
        }
    }
}
