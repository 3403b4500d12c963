/*
 * Shows one Windows user's web filter state and links to the web filter, app blocker and user
 * selection pages, passing the same user list and child list along. The constructor sets the
 * slider from the user's child id and then checks checkBox1. checkBox1_Checked asks the service
 * for the child list and for the map from SID to child. It then writes a child id and a child name
 * into every WinUser and sets the slider again for the user shown. The static webSliderState and
 * webSliderStateChanged are set around each programmatic slider change and are shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Management;
using System.ServiceProcess;

namespace TelroTor
{
    /// <summary>
    /// Interaction logic for SetupValtedorFilter.xaml
    /// </summary>
    public partial class SetupValtedorFilter : Page
    {
        /// <summary>
        /// Unlike the copy in ReplaceDevice, only a missing separator gives "". A record that
        /// starts with "," yields an empty first field, and parsing goes on.
        /// </summary>
        public string before(string input, string pos)
        {
            int index = input.IndexOf(pos);
            if (index == -1) return "";
            return input.Substring(0, index);
        }
        public string after(string input, string pos)
        {
            int index = input.IndexOf(pos);
            if (index == -1) return "";
            return input.Substring(index + pos.Length);
        }

        /// <summary>
        /// Static, so every instance of the page shares it. It holds 0, or 100 when the user shown
        /// is filtered.
        /// </summary>
        public static int webSliderState = 0;
        /// <summary>
        /// Set to true just before each change that the code makes to webSlider.Value.
        /// </summary>
        public static bool webSliderStateChanged = false;
        private string imagePath;
        private WinUser winUser;
        private List<WinUser> winUserList;
        private Button selectedNodeButton;
        private Brush previousBrush;
        /// <summary>
        /// Maps child id to child name. The constructor replaces it with the caller's dictionary,
        /// so entries added here are seen by every page the dictionary is passed to.
        /// </summary>
        private Dictionary<int, string> childList = new Dictionary<int,string>();
        private Button previousButton = null;

        public SetupValtedorFilter(List<WinUser> wUserList, WinUser wUser, string imagePath, Dictionary<int, string> childList)
        {
            winUser = wUser;
            this.imagePath = imagePath;
            winUserList = wUserList;
            this.childList = childList;
            InitializeComponent();
            ImageBrush myBrush = new ImageBrush();
            ImageBrush backBrush = new ImageBrush();
            string backImagePath = AppDomain.CurrentDomain.BaseDirectory + @"Images\ic_back.png";
            backBrush.ImageSource = new BitmapImage(new Uri(backImagePath));
            backImage.Fill = backBrush;
            string webfiltericon = AppDomain.CurrentDomain.BaseDirectory + @"Images\ic_webfilter.png";
            ImageSource iconwebfilter = new BitmapImage(new Uri(webfiltericon));
            web_filter_image.Source = iconwebfilter;
            selectedUserLabel.Content = winUser.getUserName();
            selectedUserType.Content = winUser.getUserType();
            myBrush.ImageSource = new BitmapImage(new Uri(imagePath));
            selectedUserImage.Fill = myBrush;
            // Child id "-1" shows a loading state at the slider's midpoint, 50. An empty child
            // user or id "0" means not filtered, 0. Any other value means filtered, 100.
            if (winUser.getChildId().Equals("-1"))
            {
                webFilterStatus.Content = "loading...please wait";
                SetupValtedorFilter.webSliderStateChanged = true;
                webSlider.Value = 50;
                SetupValtedorFilter.webSliderState = 0;
                webSlider.IsEnabled = false;
                // Setting IsChecked to true raises the box's Checked event.
                checkBox1.IsChecked = true;
            }
            else if (winUser.getChildUser().Equals("") || winUser.getChildId().Equals("0"))
            {
                webFilterStatus.Content = "Web is not filtered";
                SetupValtedorFilter.webSliderStateChanged = true;
                webSlider.Value = 0;
                SetupValtedorFilter.webSliderState = 0;
                webSlider.IsEnabled = false;
                checkBox1.IsChecked = true;

            }
            else
            {
                webFilterStatus.Content = "Web is filtered";
                SetupValtedorFilter.webSliderStateChanged = true;
                webSlider.Value = 100;
                SetupValtedorFilter.webSliderState = 100;
                webSlider.IsEnabled = false;
                checkBox1.IsChecked = true;
            }
        }

        /// <summary>
        /// The back and select handlers all return to SelectUser with the same lists, so child ids
        /// written here go back with them.
        /// </summary>
        private void back_left_button_click(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new SelectUser(winUserList, childList));
        }

        private void back_right_button_click(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new SelectUser(winUserList, childList));
        }

        private void select_user_click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new SelectUser(winUserList, childList));
        }

        private void web_slider_value_changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            
        }

        private void app_blocker_slider_value_changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            
        }

        private void web_configure_left_down(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new ChangeWebFilterNew(winUserList, winUser, imagePath, childList));
        }

        private void web_configure_right_down(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new ChangeWebFilterNew(winUserList, winUser, imagePath, childList));
        }

        private void app_configure_left_down(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new ChangeAppBlocker(winUserList, winUser, imagePath, childList));
        }

        private void checkBox1_Checked(object sender, RoutedEventArgs e)
        {
            // A non-empty child list means the data is already loaded, so the box is unchecked and
            // nothing is fetched.
            if (childList.Count > 0)
            {
                checkBox1.IsChecked = false;
                return;
            }
            ChildListCommand command = new ChildListCommand();
            CommandResponse response = command.execute();
            // Child records have the form "id,field,name;", and the middle field is skipped. For
            // "3,x,Kid;", childList gets 3 → "Kid". "EMPTY" stops the loop, and a record with no
            // name adds nothing. A non-numeric id makes Convert.ToInt32 throw a FormatException,
            // and a repeated id makes Add throw.
            string reply = response.getArgumentForIndex("ChildList");
            Dictionary<string, int> userMap = new Dictionary<string, int>();
            string uArgs = reply;
            string arg, key, data;
            while (uArgs.Length != 0 && !uArgs.Equals("EMPTY"))
            {
                arg = before(uArgs, ";");
                key = before(arg, ",");
                arg = after(arg, ",");
                arg = after(arg, ",");
                data = arg;
                if (data.Length != 0)
                    childList.Add(Convert.ToInt32(key), data);
                uArgs = after(uArgs, ";");
            }
            
            GetSysMobiUserMapCommand userMapCommand = new GetSysMobiUserMapCommand();
            response = userMapCommand.execute();
            reply = response.getArgumentForIndex("UserMap");
            int filteringMode = 0;
            // A reply of "Disabled" skips the map and marks every user unfiltered below.
            if (reply.Equals("Disabled"))
            {
                filteringMode = 1;
            }
            else
            {
                // Map records are "sid,childId;". As in the child list loop, "EMPTY" or a last
                // record with no ";" gives an empty id and adds nothing.
                while (reply.Length != 0)
                {
                    arg = before(reply, ";");
                    key = before(arg, ",");
                    data = after(arg, ",");
                    if (data.Length != 0)
                        userMap.Add(key, Convert.ToInt32(data));
                    reply = after(reply, ";");
                }
            }
            // For each user, childId comes from userMap by SID, and the name comes from childList
            // by that id. A miss in either throws KeyNotFoundException, and the user is then
            // marked unfiltered with id "0". With userMap["sidA"] = 3 and childList[3] = "Kid",
            // the user with SID "sidA" gets child id "3" and child user "Kid".
            int childId;
            int i = 0;
            for (i= 0; i<winUserList.Count; i++)
            {
                // In this mode the slider is set to 0 on every pass, whichever user is shown.
                if(filteringMode == 1)
                {
                    winUserList[i].setChildId("0");
                    winUserList[i].setChildUser(" DISABLE WEB FILTERING");
                    SetupValtedorFilter.webSliderStateChanged = true;
                    webFilterStatus.Content = "Web is not filtered";
                    webSlider.Value = 0;
                    SetupValtedorFilter.webSliderState = 0;
                }
                else
                {
                    try
                    {
                        childId = userMap[winUserList[i].getUserSid()];
                        winUserList[i].setChildId(Convert.ToString(childId));
                        winUserList[i].setChildUser(childList[childId]);
                        // Only the user this page shows drives the slider and the status label.
                        if (winUser.getUserSid().Equals(winUserList[i].getUserSid()))
                        {
                            SetupValtedorFilter.webSliderStateChanged = true;
                            webFilterStatus.Content = "Web is filtered";
                            webSlider.Value = 100;
                            SetupValtedorFilter.webSliderState = 100;
                        }
                    }
                    catch (KeyNotFoundException)
                    {
                        winUserList[i].setChildId("0");
                        winUserList[i].setChildUser(" DISABLE WEB FILTERING");
                        if (winUser.getUserSid().Equals(winUserList[i].getUserSid()))
                        {
                            SetupValtedorFilter.webSliderStateChanged = true;
                            webFilterStatus.Content = "Web is not filtered";
                            webSlider.Value = 0;
                            SetupValtedorFilter.webSliderState = 0;
                        }
                    }
                }
                // The index is the position in winUserList, and each user's app blocker status is
                // reset to false.
                winUserList[i].setIndex(i);
                winUserList[i].setAppBlockerStatus(false);
            }
            // Unchecking raises Unchecked rather than Checked.
            checkBox1.IsChecked = false;
        }
    }
}
