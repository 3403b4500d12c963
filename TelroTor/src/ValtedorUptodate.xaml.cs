using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TelroTor
{
    /// <summary>
    /// Says the program is up to date and shows its current version.
    /// </summary>
    public partial class ValtedorUptodate : Page
    {
        private List<WinUser> winUserList;
        private Dictionary<int, string> childList;

        /// <summary>
        /// fromNotifier: opened by the notifier's "ValtedorUptodate:" argument. Without a user
        /// list there is no user selection to return to, so the back control is hidden.
        /// </summary>
        public ValtedorUptodate(List<WinUser> winUserList, Dictionary<int, string> childList, string currentVersion, bool fromNotifier)
        {
            InitializeComponent();
            this.winUserList = winUserList;
            this.childList = childList;
            ImageBrush brush = new ImageBrush();
            String backimagePath = AppDomain.CurrentDomain.BaseDirectory + "Images\\ic_back.png";
            brush.ImageSource = new BitmapImage(new Uri(backimagePath));
            backImage.Fill = brush;
            if (this.winUserList == null)
            {
                backImage.Visibility = Visibility.Hidden;
            }
            this.currentVersion.Content = "current version " + currentVersion;
        }

        private void back_left_button_click(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new SelectUser(winUserList, childList));
        }
    }
}
