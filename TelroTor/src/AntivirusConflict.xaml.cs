/*
 * Sets up a warning page that shows two images from the Images folder under the application's base
 * directory. Each image is built in its own try block. If building either one throws, the
 * application ends with exit code -1 and the constructor returns before it sets any later image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TelroTor
{
    /// <summary>
    /// Interaction logic for AntivirusConflict.xaml
    /// </summary>
    public partial class AntivirusConflict : Page
    {
        public AntivirusConflict()
        {
            InitializeComponent();
            ImageSource src = null;
            String imagePath;
            try
            {
                imagePath = AppDomain.CurrentDomain.BaseDirectory + "Images\\kaspersky_logo.png";
                src = new BitmapImage(new Uri(imagePath));
            }
            catch (Exception ex) {
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Application.Current.Shutdown(-1);
                return;
            }
            // This line runs only when the first image was built, so the second image is never
            // tried after a failure.
            kasLogo.Source = src;
            try
            {
                imagePath = AppDomain.CurrentDomain.BaseDirectory + "Images\\valtedorWarning.png";
                src = new BitmapImage(new Uri(imagePath));
            }
            catch (Exception ex)
            {
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Application.Current.Shutdown(-1);
                return;
            }
            valtedorWarning.Source = src;
        }
    }
}
