/*
 * The constructor starts an asynchronous WebClient download and returns at once. The client's
 * progress events drive the progress bar, and its completion event calls download_completed, which
 * starts the file at the filePath set in the constructor. A failure to start the download and a
 * failure to finish it both end in showError. The back button, shown there only when a user list
 * exists, goes back to user selection with that same list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TelroTor
{
    /// <summary>
    /// Downloads the update into the temp folder with its progress shown, then starts it and ends
    /// this program with 0. A failure shows the error, and a way back when there is a user list.
    /// </summary>
    public partial class DownloadingUpdates : Page
    {
        private List<WinUser> winUserList;
        private string filePath;

        public DownloadingUpdates(List<WinUser> winUserList, string downloadUrl, string curVersion)
        {
            InitializeComponent();
            this.winUserList = winUserList;
            ImageBrush brush = new ImageBrush();
            String backimagePath = AppDomain.CurrentDomain.BaseDirectory + "Images\\ic_back.png";
            brush.ImageSource = new BitmapImage(new Uri(backimagePath));
            backImage.Fill = brush;
            currentVersion.Content = "current version " + curVersion;
            try
            {
                Uri url = new Uri(downloadUrl);
                // The file keeps the last segment of the URL's path as its name, so a URL ending
                // in /setup.exe gives the temp folder plus setup.exe.
                filePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(url.LocalPath));
                WebClient client = new WebClient();
                // WebClient raises these events through the synchronization context captured when
                // the download began, here the UI thread's, so the bar can be set directly.
                client.DownloadProgressChanged += (sender, e) => downloadProgress.Value = e.ProgressPercentage;
                client.DownloadFileCompleted += download_completed;
                client.DownloadFileAsync(url, filePath);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void download_completed(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // The download's own error is rethrown so that it lands in the same catch as a
                // failure to start the file.
                if (e.Error != null)
                    throw e.Error;
                Process.Start(filePath);
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Application.Current.Shutdown(0);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void showError(string message)
        {
            statusLabel.Content = "Download failed: " + message;
            if (winUserList != null)
                backImage.Visibility = Visibility.Visible;
        }

        private void back_left_button_click(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new SelectUser(winUserList));
        }
    }
}
