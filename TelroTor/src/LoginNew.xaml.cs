/*
 * Runs a login page that authenticates synchronously on the UI thread. After a successful login,
 * it checks whether this device is already registered: if none is listed it repeats authentication
 * with Command "1" and opens SelectUser, and if devices are listed it opens ReplaceDevice. When
 * started with the "installer" argument, a successful login simply exits the application.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Net.NetworkInformation;
using System.Management;
using Microsoft.Win32;
using System.Diagnostics;

namespace TelroTor
{
    public partial class LoginNew : Page
    {
        public LoginNew()
        {
            InitializeComponent();
        }

        private void signup_left_down(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://www.vendor.example/pricing");
        }

        /// <summary>
        /// Same input checks as Login.login_click, but each service call here blocks the UI until
        /// it returns.
        /// </summary>
        private void login_click(object sender, RoutedEventArgs e)
        {
            Login_failure_message_box.Content = "Authenticating...please wait...";
            Login_failure_message_box.Visibility = Visibility.Visible;
            if (UsernameBox.Text.Equals("") || passwordBox.Password.Equals(""))
            {
                Login_failure_message_box.Content = "UserName or Password can't be Empty";
                UsernameBox.Text = ""; passwordBox.Password = "";
            }
            else if (!UsernameBox.Text.Contains("@"))
            {
                Login_failure_message_box.Content = "Invalid UserName or Password";
                UsernameBox.Text = ""; passwordBox.Password = "";
            }
            else
            {
                AuthenticationCommand authenticationCmd = new AuthenticationCommand();
                authenticationCmd.setArgument("UserName", UsernameBox.Text);
                authenticationCmd.setArgument("Password", passwordBox.Password);
                authenticationCmd.setArgument("S3", "");
                authenticationCmd.setArgument("Command", "0");
                // Status 1 means the credentials were accepted. Any other status shows the
                // service's Status text.
                CommandResponse cResponse = authenticationCmd.execute();
                String[] clParam = Environment.GetCommandLineArgs();
                if (cResponse.getStatus() == 1)
                {
                    // With any first argument other than "installer", a successful login leaves
                    // the page as it is.
                    if (clParam.Length >= 2)
                    {
                        if (clParam.ElementAt(1).Equals("installer"))
                        {
                            Application.Current.ShutdownMode=ShutdownMode.OnMainWindowClose;
                            Application.Current.Shutdown(0);
                        }
                    }
                    else
                    {
                        // Asks the service which devices are registered to the account.
                        GetDeviceListCommand getDeviceListCmd = new GetDeviceListCommand();
                        cResponse = getDeviceListCmd.execute();
                        if (cResponse.getStatus() == 1)
                        {
                            string devicelist = cResponse.getArgumentForIndex("DeviceList");
                            // "NIL" means no device is registered, so this device is registered by
                            // repeating authentication with Command "1".
                            if (devicelist.Equals("NIL"))
                            {
                                // Reuses the same command object, and setArgument overwrites the
                                // existing keys.
                                authenticationCmd.setArgument("UserName", UsernameBox.Text);
                                authenticationCmd.setArgument("Password", passwordBox.Password);
                                authenticationCmd.setArgument("Command", "1");
                                authenticationCmd.setArgument("S3", "");
                                cResponse = authenticationCmd.execute();
                                if (cResponse.getStatus() == 1)
                                {
                                    NavigationService.Navigate(new Uri("SelectUser.xaml", UriKind.Relative));
                                }
                                else
                                {
                                    Login_failure_message_box.Content = cResponse.getArgumentForIndex("Status");
                                    UsernameBox.Text = ""; passwordBox.Password = "";
                                }
                            }
                            else
                            {
                                // Passes the device list and credentials so ReplaceDevice can make
                                // its own request.
                                NavigationService.Navigate(new ReplaceDevice(devicelist, UsernameBox.Text, passwordBox.Password));
                            }
                        }
                        else
                        {
                            Login_failure_message_box.Content = "Communication failure..Try Again.!";
                            UsernameBox.Text = ""; passwordBox.Password = "";
                        }
                    }
                }
                else
                {
                    Login_failure_message_box.Content =cResponse.getArgumentForIndex("Status");
                    UsernameBox.Text = ""; passwordBox.Password = "";
                }
            }
        }

    }
}
