/*
 * Sets up the About page and shows an image, loaded from the Images folder under the application's
 * base directory, in its AboutImage control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TelroTor
{
    /// <summary>
    /// Interaction logic for AboutPage.xaml
    /// </summary>
    public partial class AboutPage : Page
    {
        public AboutPage()
        {
            InitializeComponent();
            String imagePath = AppDomain.CurrentDomain.BaseDirectory + "Images\\aboutvaltedor.png";
            ImageSource src = new BitmapImage(new Uri(imagePath));
            AboutImage.Source = src;
        }
    }
}
