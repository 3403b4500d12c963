/*
 * Lets a parent choose which child profile, or none, a Windows user is mapped to for web
 * filtering, then sends that mapping to the service and returns to the user-selection page. The
 * constructor builds one bordered radio button per option. The " DISABLE WEB FILTERING" entry
 * comes first, followed by the child names from childList, and the option matching the user's
 * current child is pre-checked. profile_checked records the chosen name and highlights its row.
 * save_Click turns that name into a child id, builds the map command and runs it on a
 * BackgroundWorker, whose completion handler navigates back. childList and winUserList are carried
 * through so SelectUser can be rebuilt with the same data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.ComponentModel; 

namespace TelroTor
{
    /// <summary>
    /// Interaction logic for ChangeWebFilterNew.xaml
    /// </summary>
    public partial class ChangeWebFilterNew : Page
    {
        public int currentChildUserIndex;
        /// <summary>
        /// User being edited; save_Click and the completion handler change its child id and name in
        /// place, so any holder of this object sees the change.
        /// </summary>
        private WinUser winUser;
        /// <summary>
        /// Full path of the user's picture; it is turned into a Uri for selectedUserImage, so it
        /// must be absolute.
        /// </summary>
        private String imagePath;
        private List<WinUser> winUserList;
        /// <summary>
        /// Caption of the option last checked; stays empty until a radio button is checked, and
        /// save_Click stores it as the child name.
        /// </summary>
        private String selectedChild = "";

        /// <summary>
        /// Returns the text ahead of the first occurrence of pos, or "" when pos is missing or
        /// starts the string; e.g. before("12;ab", ";") gives "12".
        /// </summary>
        public String before(string input, string pos)
        {
            int index = input.IndexOf(pos);
            if (index == -1 || index == 0)
                return "";

            return input.Substring(0, index);
        }

        /// <summary>
        /// Returns the text after the first occurrence of pos, or "" when pos is missing; e.g.
        /// after("12;ab", ";") gives "ab".
        /// </summary>
        public String after(string input, string pos)
        {
            int index = input.IndexOf(pos);
            if (index == -1)
                return "";

            return input.Substring(index + pos.Length);
        }

        /// <summary>
        /// Runs the service call off the UI thread; RunWorkerAsync is called from save_Click on the
        /// UI thread, so RunWorkerCompleted comes back on that thread, where controls and
        /// NavigationService may be touched.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Option captions in display order: the disable entry at index 0, then child names in
        /// childList's enumeration order.
        /// </summary>
        private List<String> childUserList = new List<string>();
        private Dictionary<int, string> childList = new Dictionary<int, string>();
        /// <summary>
        /// Filled in step with childUserList so profile_checked can reset every other row and
        /// uncheck every other button.
        /// </summary>
        private List<System.Windows.Controls.Border> borderList = new List<System.Windows.Controls.Border>(); 
        private List<System.Windows.Controls.RadioButton> radioButtonList = new List<System.Windows.Controls.RadioButton>();
        
        /// <summary>
        /// Set by save_Click before the worker starts and read by worker_DoWork; cResponse carries
        /// the reply across to worker_RunWorkerCompleted.
        /// </summary>
        private SetSysMobiUserMapCommand setSysMobiUserMapCommand = null;
        private CommandResponse cResponse = null;

        public ChangeWebFilterNew(List<WinUser> wUserList, WinUser winUser, String imagePath, Dictionary<int, string> childList)
        {
            this.winUser = winUser;
            this.imagePath = imagePath;
            this.childList = childList;
            winUserList = wUserList;
            InitializeComponent();

            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            ImageBrush tempImageBrush = new ImageBrush();
            String backImagePath = AppDomain.CurrentDomain.BaseDirectory + "Images\\" + "ic_back.png"; 
            tempImageBrush.ImageSource = new BitmapImage(new Uri(backImagePath));
            backImage.Fill = tempImageBrush;

            UserNameLabel.Content = winUser.getUserName();

            ImageBrush tempImageBrushProfile = new ImageBrush();
            selectedUserLabel.Content = winUser.getUserName();
            selectedUserType.Content = winUser.getUserType();

            tempImageBrushProfile.ImageSource = new BitmapImage(new Uri(imagePath));
            selectedUserImage.Fill = tempImageBrushProfile;

            // This entry is not a childList value, so saving it leaves child id "0" unless some
            // child has the identical name.
            childUserList.Add(" DISABLE WEB FILTERING");
            foreach (KeyValuePair<int, string> kvp in childList)
            {
                childUserList.Add(kvp.Value);
            }

            int verticalAlignmentIndex = 0;
            foreach (String childUser in childUserList)
            {
                ChildProfilePanel.Orientation = System.Windows.Controls.Orientation.Vertical;
                System.Windows.Controls.Border border = new System.Windows.Controls.Border();
                border.BorderBrush = new SolidColorBrush(Colors.Silver);
                border.BorderThickness = new Thickness(1);
                border.Height = 35;
                border.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                // Only the first row sits flush at the top; each later row gets a 21-unit top gap.
                if (verticalAlignmentIndex == 0)
                    border.Margin = new Thickness(2, 0, 0, 0);
                else
                    border.Margin = new Thickness(2, 21, 0, 0);
                border.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                border.Width = 356;
                border.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFEAF6F3"));
                borderList.Add(border);

                System.Windows.Controls.RadioButton radioButton = new System.Windows.Controls.RadioButton();
                radioButton.Content = childUser;
                radioButton.SetValue(RadioButton.FontWeightProperty, FontWeights.SemiBold);
                radioButton.Height = 35;
                radioButton.Width = 338;
                radioButton.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                radioButton.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                // The lambda captures this iteration's own border and radioButton, so each handler
                // highlights its own row.
                radioButton.Checked += new RoutedEventHandler((sender, e) => profile_checked(sender, e, border, radioButton));
                radioButton.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF5E5F6F"));
                radioButton.FontSize = 15;
                radioButton.Cursor = System.Windows.Input.Cursors.Hand; 
                // Setting IsChecked raises Checked at once, so profile_checked runs during
                // construction and sets selectedChild to the current child; at that moment
                // radioButtonList does not yet hold this button or later ones.
                if (childUser.Equals(winUser.getChildUser()))
                {
                    radioButton.IsChecked = true;
                }
                radioButtonList.Add(radioButton);
                border.Child = radioButton;
                // Each button has its own Border as parent, so WPF's default grouping by parent
                // does not make them exclusive; profile_checked unchecks the others by hand.
                ChildProfilePanel.Children.Add(border);
                ChildProfilePanel.Width = 358;
                verticalAlignmentIndex++;
            }
        }

        /// <summary>
        /// Runs on a worker thread; the reply is kept in cResponse rather than e.Result.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            cResponse = setSysMobiUserMapCommand.execute();
           
        }

        /// <summary>
        /// Status 1 means the map was accepted; any other status clears the user's child id and
        /// name before returning. Any exception, such as a null cResponse, keeps the page open with
        /// an error message.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (cResponse.getStatus() == 1)
                {
                    NavigationService.Navigate(new SelectUser(winUserList, childList));
                }
                else
                {
                    winUser.setChildId("");
                    winUser.setChildUser("");
                    NavigationService.Navigate(new SelectUser(winUserList, childList));
                }
            }
            catch (Exception)
            {
                savingSettings.Content = "Error in saving filter settings.!";
            }
        }

        /// <summary>
        /// Both back arrows and Cancel return to SelectUser without saving, passing the same user
        /// list and child map.
        /// </summary>
        private void back_left_button_click(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new SelectUser(winUserList, childList));
        }

        private void back_right_button_click(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new SelectUser(winUserList, childList));
        }

        /// <summary>
        /// Resolves the checked name to the key of the first childList entry with that value,
        /// defaulting to "0", then sends "sid, id;": a sid X mapped to child key 7 gives "X, 7;".
        /// </summary>
        private void save_Click(object sender, RoutedEventArgs e)
        {
            winUser.setChildUser(selectedChild);
            winUser.setChildId("0");
            
            foreach (KeyValuePair<int, string> kvp in childList)
            {
                if (winUser.getChildUser().Equals(kvp.Value))
                {
                    winUser.setChildId(kvp.Key.ToString());
                    break;
                }
            }
            savingSettings.Content = "Saving filter settings...please...wait";
            setSysMobiUserMapCommand = new SetSysMobiUserMapCommand();
            String userMapArg = winUser.getUserSid() + ", " + winUser.getChildId() + ";";
            setSysMobiUserMapCommand.setArgument("UserMap", userMapArg);
            // BackgroundWorker throws if started while busy, so a click during a running save does
            // not start a second run.
            if (!worker.IsBusy)
                worker.RunWorkerAsync();
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new SelectUser(winUserList, childList));
        }

        /// <summary>
        /// Highlights the checked row and button in ARGB 255,168,223,212, resets every other row to
        /// #FFEAF6F3 and unchecks the other buttons; unchecking raises Unchecked, not Checked, so
        /// this handler is not re-entered.
        /// </summary>
        private void profile_checked(object sender, RoutedEventArgs e, System.Windows.Controls.Border border, System.Windows.Controls.RadioButton radioButton)
        {
            selectedChild = radioButton.Content.ToString();

            // The starting color does not matter: all four channels are overwritten.
            Color color = Colors.Green;
            color.A = 255;
            color.R = 168;
            color.G = 223;
            color.B = 212;
            border.Background = new SolidColorBrush(color);
            radioButton.Background = new SolidColorBrush(color);

            foreach (System.Windows.Controls.Border borderTmp in borderList)
            {
                if (borderTmp != border)
                {
                    // All four channels are overwritten, giving the same shade as each row's
                    // initial background.
                    Color color1 = Colors.Blue; //#FFEAF6F3
                    color1.A = 255;
                    color1.R = 234;
                    color1.G = 246;
                    color1.B = 243;
                    borderTmp.Background = new SolidColorBrush(color1);
                }
            }
            foreach (System.Windows.Controls.RadioButton radioButtonTmp in radioButtonList)
            {
                if (radioButtonTmp != radioButton)
                {
                    radioButtonTmp.IsChecked = false;
                }
            }
        }
    }
}
