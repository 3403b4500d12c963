/*
 * Offers an update by showing the current version, the new version and its notes, and lets the
 * user install, go back or quit. Both constructors keep the download link and the current version
 * for the DownloadingUpdates page. Only the six-argument one also stores childList. After the
 * five-argument one, childList stays the empty dictionary from the field initializer. When no user
 * list is given, the back arrow is hidden.
 */
namespace TelroTor
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Navigation;
    using System.Security.Permissions;
    using System.Security.Principal;
    using System.ServiceProcess;
    using System.IO.Pipes;
    using System.Security;
    using System.Security.Policy;
    using System.Security.Cryptography;
    using System.Management;
    using System.Net.Cache;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for NewUpdateAvailable.xaml
    /// </summary>
    public partial class NewUpdateAvailable : Page
    {
        private string downloadUrl;
        private string curVersion;
        private List<WinUser> winUserList;
        /// <summary>
        /// Replaced by the caller's dictionary only in the six-argument constructor.
        /// </summary>
        private Dictionary<int, String> childList = new Dictionary<int,string>();

        public NewUpdateAvailable(List<WinUser> winUserList, String downloadUrl, String newVersion, String versionInfo, String cVersion, Dictionary<int, String> childList)
        {
            InitializeComponent();
            this.downloadUrl = downloadUrl;
            this.curVersion = cVersion;
            this.winUserList = winUserList;
            this.childList = childList;
            ImageBrush brush = new ImageBrush();
            String backimagePath = AppDomain.CurrentDomain.BaseDirectory + "Images\\ic_back.png";
            brush.ImageSource = new BitmapImage(new Uri(backimagePath));
            backImage.Fill = brush;

            // With a null winUserList the arrow is hidden, since the back handlers would otherwise
            // pass that null list on to SelectUser.
            if (this.winUserList == null)
            {
                backImage.Visibility = System.Windows.Visibility.Hidden;
            }

            currentVersion.Content = "current verion " + cVersion;
            // The new version and its notes are appended to whatever text these labels already
            // hold from the markup.
            NewVersion.Content = NewVersion.Content + newVersion;
            VersionInfo.Content = VersionInfo.Content + versionInfo;
        }
        public NewUpdateAvailable(List<WinUser> winUserList, String downloadUrl, String newVersion, String versionInfo, String cVersion)
        {
            InitializeComponent();
            this.downloadUrl = downloadUrl;
            this.curVersion = cVersion;
            this.winUserList = winUserList;
            ImageBrush brush = new ImageBrush();
            String backimagePath = AppDomain.CurrentDomain.BaseDirectory + "Images\\ic_back.png";
            brush.ImageSource = new BitmapImage(new Uri(backimagePath));
            backImage.Fill = brush;

            if (this.winUserList == null)
            {
                backImage.Visibility = System.Windows.Visibility.Hidden;
            }

            currentVersion.Content = "current verion " + cVersion;
            NewVersion.Content = NewVersion.Content + newVersion;
            VersionInfo.Content = VersionInfo.Content + versionInfo;
        }

        /// <summary>
        /// Starts the download with no user list, unlike install_Click, which passes winUserList
        /// on.
        /// </summary>
        private void checkBox1_Checked(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new DownloadingUpdates(null, this.downloadUrl, this.curVersion));
        }

        /// <summary>
        /// Returns to SelectUser with the stored user list and child list; nothing is downloaded.
        /// </summary>
        private void back_left_button_click(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new SelectUser(winUserList, childList));
            return;
        }

        private void back_right_button_click(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new SelectUser(winUserList, childList));
            return;
        }

        /// <summary>
        /// Ends the application with exit code 0 without downloading. Explicit shutdown mode is set
        /// first, as on the other pages that exit.
        /// </summary>
        private void notnow_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Application.Current.Shutdown(0);
        }

        /// <summary>
        /// Hands the same user list, download link and current version to the download page.
        /// </summary>
        private void install_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new DownloadingUpdates(winUserList, this.downloadUrl, this.curVersion));
        }
    }
}
