/*
 * Shows enhanced frames in a borderless, topmost window sized to the first non-primary screen.
 * MainWindow's capture loop pushes each image through UpdateImageSource, and the loop ends once
 * this window closes and stops being visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;
using System.Linq;
using System.Windows.Interop;

namespace Golden_Cinema
{
    public partial class FullscreenWindow : Window
    {
        public FullscreenWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var secondaryScreen = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(s => !s.Primary);
            if (secondaryScreen != null)
            {
                // Screen bounds are in physical pixels while WPF positions use device-independent
                // units, so each value is divided by the DPI scale. At 150% scaling, a screen
                // starting at x=1920 gets Left 1280.
                var bounds = secondaryScreen.Bounds;
                double scaleX = 1.0, scaleY = 1.0;

                var source = PresentationSource.FromVisual(this);
                if (source?.CompositionTarget != null)
                {
                    scaleX = source.CompositionTarget.TransformToDevice.M11;
                    scaleY = source.CompositionTarget.TransformToDevice.M22;
                }

                Left = bounds.Left / scaleX;
                Top = bounds.Top / scaleY;
                Width = bounds.Width / scaleX;
                Height = bounds.Height / scaleY;

                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                Topmost = true;
            }
            else
            {
                // Without a second screen the window still opens, but without the borderless,
                // non-resizable, topmost settings.
                System.Windows.Forms.MessageBox.Show("No secondary display detected. Running on primary screen.");
            }
        }

        public void UpdateImageSource(ImageSource imageSource)
        {
            if (FullscreenImage != null)
            {
                FullscreenImage.Source = imageSource;
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
