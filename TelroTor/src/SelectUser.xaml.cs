/*
 * Shows the Windows users three at a time as picture cards, lets the parent page through them, and
 * opens the filter setup page for the card clicked. Users come from the caller or, through the
 * parameterless constructor, from the service's user list. currentUserListIndex counts the users
 * already placed, so the constructor and load_more_click fill the three slots in turn.
 * Updates_clicked downloads an update description, compares its version with the one
 * GetVersionCommand reports, and navigates to the update page or the up-to-date page. The user
 * list and child map are passed to each page so they can be handed back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Resources;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Net.NetworkInformation;
using System.Windows.Shapes;
using System.Text;


namespace TelroTor
{
    /// <summary>
    /// Interaction logic for SelectUser.xaml
    /// </summary>
    public partial class SelectUser : Page
    {
        /// <summary>
        /// Count of users placed so far; its value mod 3 picks the slot for the next user (0 left,
        /// 1 middle, 2 right), and load_more_click skips this many users before filling.
        /// </summary>
        public int currentUserListIndex;
        /// <summary>
        /// imagePath holds the picture being loaded; imagePath1 to imagePath3 and winUser1 to
        /// winUser3 remember what each slot shows, for the click handlers.
        /// </summary>
        public String imagePath;
        public String imagePath1;
        public String imagePath2;
        public String imagePath3;
        private WinUser winUser1;
        private WinUser winUser2;
        private WinUser winUser3;
        private Ellipse selectedNodeEllipse;
        private System.Windows.Media.Brush previousBrush;

        /// <summary>
        /// Returns the text ahead of the first occurrence of pos, or "" when it is missing; e.g.
        /// before("123;info", ";") gives "123".
        /// </summary>
        public String before(string input, string pos)
        {
            int index = input.IndexOf(pos);
            if (index == -1)
                return "";
                
            return input.Substring(0, index);
        }

        /// <summary>
        /// Returns the text after the first occurrence of pos, or "" when missing; e.g.
        /// after("123;info", ";") gives "info".
        /// </summary>
        public String after(string input, string pos)
        {
            int index = input.IndexOf(pos);
            if (index == -1)
                return "";

            return input.Substring(index + pos.Length);
        }

        /// <summary>
        /// Stays empty when only the list constructor runs; the two-argument constructor replaces
        /// it.
        /// </summary>
        private List<WinUser> winUserList = new List<WinUser>();
        private Dictionary<int, string> childList = new Dictionary<int, string>();
        private Ellipse previousEllipse = null;

        public SelectUser( List<WinUser> wUserList)
        {
            winUserList = wUserList;
            
            InitializeComponent();

            String moreFromValtedorPath = AppDomain.CurrentDomain.BaseDirectory + "Images\\" + "ic_more.png";
            ImageSource moreFromValtedorImageSource = new BitmapImage(new Uri(moreFromValtedorPath));
            moreFromValtedorImage.Source = moreFromValtedorImageSource;

            String checkForUpdatesPath = AppDomain.CurrentDomain.BaseDirectory + "Images\\" + "ic_checkforupdate.png";
            ImageSource checkForUpdatesImageSource = new BitmapImage(new Uri(checkForUpdatesPath));
            checkForUpdatesImage.Source = checkForUpdatesImageSource;

            // More than three users cannot fit the three slots, so the paging button is shown.
            if (winUserList.Count() > 3)
                loadMoreUsersButton.Visibility = Visibility.Visible;

            String basePath = "C:\\ProgramData\\Microsoft\\User Account Pictures\\";
            foreach (WinUser winUser in winUserList)
            {
                
                imagePath = basePath + winUser.getUserName() + ".bmp";
                ImageBrush tempImageBrush = new ImageBrush();
                if (File.Exists(imagePath))
                {
                    tempImageBrush.ImageSource = new BitmapImage(new Uri(imagePath));
                }
                else
                {
                    imagePath = AppDomain.CurrentDomain.BaseDirectory + "Images\\" + "user.bmp";
                    if (File.Exists(imagePath))
                    {
                        tempImageBrush.ImageSource = new BitmapImage(new Uri(imagePath));
                    }
                }
                // A single user goes in the middle slot with both side slots hidden; otherwise
                // users fill the slots left to right by index.
                if (winUserList.Count == 1)
                {
                    UserImage1.Visibility = Visibility.Hidden;
                    user1label.Visibility = Visibility.Hidden;
                    user1typelabel.Visibility = Visibility.Hidden;

                    UserImage3.Visibility = Visibility.Hidden;
                    user3label.Visibility = Visibility.Hidden;
                    user3typelabel.Visibility = Visibility.Hidden;
                    UserImage2.Fill = tempImageBrush;
                    user2label.Content = winUser.getUserName();
                    user2typelabel.Content = winUser.getUserType();

                    imagePath2 = imagePath;
                    winUser2 = winUser;
                }
                else if (currentUserListIndex % 3 == 0)
                {
                    UserImage1.Fill = tempImageBrush;
                    user1label.Content = winUser.getUserName();
                    user1typelabel.Content = winUser.getUserType();

                    imagePath1 = imagePath;
                    winUser1 = winUser;
                }
                else if (currentUserListIndex % 3 == 1)
                {
                    UserImage2.Fill = tempImageBrush;
                    user2label.Content = winUser.getUserName();
                    user2typelabel.Content = winUser.getUserType();
                    imagePath2 = imagePath;
                    winUser2 = winUser;
                    // With exactly two users the right slot is hidden.
                    if (winUserList.Count == 2)
                    {
                        UserImage3.Visibility = Visibility.Hidden;
                        user3label.Visibility = Visibility.Hidden;
                        user3typelabel.Visibility = Visibility.Hidden;
                    }
                }
                else if (currentUserListIndex % 3 == 2)
                {
                    UserImage3.Fill = tempImageBrush;
                    user3label.Content = winUser.getUserName();
                    user3typelabel.Content = winUser.getUserType();
                    imagePath3 = imagePath;
                    winUser3 = winUser;
                }
                currentUserListIndex++;
                // At most three users are placed here; with five users the loop stops at index 3
                // and load_more_click continues from the fourth.
                if (currentUserListIndex == 3)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Reached by Navigate(new Uri("SelectUser.xaml")) after a device sign-in: the Windows
        /// users come from the service, and SetupValtedorFilter loads the profiles of users whose
        /// child id is "-1".
        /// </summary>
        public SelectUser()
            : this(getWindowsUsers())
        {
        }

        /// <summary>
        /// A null reply or a status other than 1 gives an empty list, so no slot gets user data.
        /// </summary>
        private static List<WinUser> getWindowsUsers()
        {
            List<WinUser> users = new List<WinUser>();
            CommandResponse response = new GetWindowsUsersCommand().execute();
            if (response == null || response.getStatus() != 1)
                return users;
            // Records are "name,type,sid;".
            foreach (string record in response.getArgumentForIndex("UsersList").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Records with fewer than three fields are skipped and extra fields ignored;
                // "u1,Standard,S1" gives user u1 of type Standard with sid S1.
                string[] fields = record.Split(',');
                if (fields.Length < 3)
                    continue;
                WinUser winUser = new WinUser();
                winUser.setUserName(fields[0]);
                winUser.setUserType(fields[1]);
                winUser.setUserSid(fields[2]);
                winUser.setChildId("-1");
                winUser.setChildUser("");
                users.Add(winUser);
            }
            return users;
        }

        /// <summary>
        /// The list constructor runs first, so childList is assigned after the slots are filled;
        /// that body does not read it.
        /// </summary>
        public SelectUser(List<WinUser> wUserList, Dictionary<int, string> childList)
            : this(wUserList)
        {
            this.childList = childList;
        }

        /// <summary>
        /// Shows the next three users or fewer: skips the first currentUserListIndex users, then
        /// fills slots starting at currentUserListIndex mod 3. With five users and index 3, users
        /// four and five go left and middle, the right slot keeps its earlier user, and reaching
        /// the end resets the index to 0 so the next click restarts at the first user.
        /// </summary>
        private void load_more_click(object sender, RoutedEventArgs e)
        {
            
            String basePath = "C:\\ProgramData\\Microsoft\\User Account Pictures\\";
            // tmp counts down the users to skip; currentUserListIndexTmp marks where this click
            // began, limiting it to three users.
            int tmp = currentUserListIndex;
            int currentUserListIndexTmp = currentUserListIndex;
            foreach (WinUser winUser in winUserList)
            {
                if (tmp > 0)
                {
                    tmp--;
                    continue;
                }
                else
                {
                    imagePath = basePath + winUser.getUserName() + ".bmp";
                    ImageBrush tempImageBrush = new ImageBrush();
                    if (File.Exists(imagePath))
                    {
                        tempImageBrush.ImageSource = new BitmapImage(new Uri(imagePath));
                    }
                    else
                    { 
                        // The fallback here is user.bmp in the same account-pictures folder, not
                        // the Images folder used by the constructor.
                        imagePath = "C:\\ProgramData\\Microsoft\\User Account Pictures\\" + "user.bmp";
                        if (File.Exists(imagePath))
                        {
                            tempImageBrush.ImageSource = new BitmapImage(new Uri( imagePath));                       
                        }
                    }
                    if (currentUserListIndex % 3 == 0)
                    {
                        UserImage1.Fill = tempImageBrush;
                        user1label.Content = winUser.getUserName();
                        user1typelabel.Content = winUser.getUserType();

                        imagePath1 = imagePath;
                        winUser1 = winUser;
                    }
                    else if (currentUserListIndex % 3 == 1)
                    {
                        UserImage2.Fill = tempImageBrush;
                        user2label.Content = winUser.getUserName();
                        user2typelabel.Content = winUser.getUserType();
                        imagePath2 = imagePath;
                        winUser2 = winUser;
                    }
                    else if (currentUserListIndex % 3 == 2)
                    {
                        UserImage3.Fill = tempImageBrush;
                        user3label.Content = winUser.getUserName();
                        user3typelabel.Content = winUser.getUserType();
                        imagePath3 = imagePath;
                        winUser3 = winUser;
                    }
                    currentUserListIndex++;
                    if (currentUserListIndex >= winUserList.Count)
                    {
                        currentUserListIndex = 0;
                        break;
                    }
                    // Three users have been placed on this click.
                    if (currentUserListIndex >= currentUserListIndexTmp + 3)
                    {
                        break;
                    }
                }
                
            }
        }

        /// <summary>
        /// Each card opens the filter setup page for the user in that slot, with that user's
        /// picture path.
        /// </summary>
        private void left_button_down1(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new SetupValtedorFilter(winUserList, winUser1, imagePath1, childList));
        }

        private void left_button_down2(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new SetupValtedorFilter(winUserList, winUser2, imagePath2, childList));
        }

        private void left_button_down3(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new SetupValtedorFilter(winUserList, winUser3, imagePath3, childList));
        }
        
        /// <summary>
        /// Any failure while requesting or reading the update description shows a message and
        /// leaves the page as it is.
        /// </summary>
        private void Updates_clicked(object sender, RoutedEventArgs e)
        {
            String fileTxt = "";
            
            try
            {
                // Create a request for the URL. 
                WebRequest request = WebRequest.Create("https://portal.vendor.example/UpdateInfo.meta");
                request.Credentials = CredentialCache.DefaultCredentials;

                // Get the response.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                Console.WriteLine(response.StatusDescription);

                // Get the stream containing content returned by the server.
                Stream dataStream = response.GetResponseStream();

                // Open the stream using a StreamReader for easy access.
                StreamReader reader = new StreamReader(dataStream);

                // Read the content.
                fileTxt = reader.ReadToEnd();

                // Cleanup the streams and the response.
                reader.Close();
                dataStream.Close();
                response.Close();
            }
            catch (Exception)
            {
                MessageBox.Show("Connection Error.! Try Again.!");
                return;
            }

            int serverVersion = 0;
            int currentVersion = 0;
            String verText = "";
            String serverVerText = "";
            String versionInf = "";
            String verDisc = "";
            String url = "";
            
            // Fields are read in the order Version, VersionInfo, DownloadUrl, each search starting
            // past the previous line. "Version: 1.2.3\nVersionInfo: fixes\nDownloadUrl:
            // a_x86.msi,a_x64.msi\n" gives "1.2.3", "fixes" and the comma list. A missing key or a
            // value without a trailing newline comes out as "".
            fileTxt = after(fileTxt, "Version: ");
            verText = before(fileTxt, "\n");
            fileTxt = after(fileTxt, "\n");

            fileTxt = after(fileTxt, "VersionInfo: ");
            verDisc = before(fileTxt, "\n");
            fileTxt = after(fileTxt, "\n");

            fileTxt = after(fileTxt, "DownloadUrl: ");
            url = before(fileTxt, "\n");

            // Takes the first entry containing x64 on a 64-bit OS, x86 otherwise; in the example
            // above a 64-bit OS gets "a_x64.msi". Without a match url keeps the whole comma list.
            bool is64BitOS = Environment.Is64BitOperatingSystem;
            string[] urlArray = url.Split(',');

            foreach(string subUrl in urlArray)
            {
                if (is64BitOS)
                {
                    if (subUrl.Contains("x64") == true)
                    {
                        url = subUrl;
                        break;
                    }
                }
                else
                {
                    if (subUrl.Contains("x86") == true)
                    {
                        url = subUrl;
                        break;
                    }
                }
            }

            // Strips the dots so the version becomes one integer: "1.2.3" gives 123.
            for (int y = 0; y < verText.Length; y++)
            {
                if (verText.ElementAt<char>(y) != '.')
                {
                    serverVerText += verText.ElementAt<char>(y);
                }
            }

            // An empty version leaves serverVersion 0, which counts below as no update.
            if (serverVerText.Equals("") == false)
                serverVersion = Convert.ToInt32(serverVerText);

            // The service's VersionInfo reply is "<number>;<text>". The number is compared with
            // the server's, so local 122 against server 123 opens the update page, and the text is
            // passed on. A status other than 1 leaves the page unchanged.
            GetVersionCommand cVersion = new GetVersionCommand();
            CommandResponse pResponse = cVersion.execute();
            if (pResponse.getStatus() == 1)
            {
                String data = pResponse.getArgumentForIndex("VersionInfo");
                currentVersion = Convert.ToInt32(before(data, ";"));
                versionInf = after(data, ";");
                if(serverVersion != 0 && serverVersion > currentVersion)
                {
                    NavigationService.Navigate(new NewUpdateAvailable(winUserList, url, verText, verDisc, versionInf, childList));
                }
                else
                {
                    NavigationService.Navigate(new ValtedorUptodate(winUserList, childList, versionInf, false));
                }
            }
        }

        /// <summary>
        /// Opens the product page in the default browser through the shell.
        /// </summary>
        private void more_clicked(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/products");
        }

    }

    /// <summary>
    /// Requests the installed version by sending only the command code and ";"; Updates_clicked
    /// reads the reply's VersionInfo argument.
    /// </summary>
    class GetVersionCommand : Command
    {
        public override int getCommandBuffer(ref StringBuilder buffer)
        {
            buffer.Append(((int)COMMAND.GET_VERSION_INFO).ToString());
            buffer.Append(";");
            return 0;
        }

        public override CommandResponse execute()
        {
            return Service.Instance.SendCommand(this);
        }
    }
}
