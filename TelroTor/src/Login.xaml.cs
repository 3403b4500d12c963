/*
 * Runs the login page: it checks the typed credentials, runs an AuthenticationCommand on a
 * BackgroundWorker, and on success gathers local Windows accounts through WMI and NetUserEnum,
 * pairs each with a filtering profile from the service, and navigates to SelectUser. The first
 * command-line argument changes the flow: "-u" checks uninstall authorization, kills a named
 * process and exits; "-i" forces the sign-up layout; "Update:" and uptodate arguments jump to
 * update pages. The fields authenticationCommand and cResponse carry state from login_click
 * through the worker thread to the completion handler. winUserList must be filled before
 * getChildList reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Net.NetworkInformation;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Interop;
using System.ServiceProcess;

namespace TelroTor
{
    public partial class Login : Page
    {
        /// <summary>
        /// Runs authentication off the UI thread so the page stays responsive while the service
        /// answers.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Set by login_click just before the worker starts, then read by worker_DoWork.
        /// </summary>
        private AuthenticationCommand authenticationCommand = null;
        /// <summary>
        /// Written on the worker thread and read in worker_RunWorkerCompleted. Null means execute
        /// returned nothing.
        /// </summary>
        private CommandResponse cResponse = null;
        /// <summary>
        /// Filled by getWindowsUsersList, then given child ids and labels by getChildList.
        /// </summary>
        private List<WinUser> winUserList = new List<WinUser>();
        /// <summary>
        /// Maps child id to child name, parsed from the service's ChildList reply.
        /// </summary>
        private Dictionary<int, string> childList = new Dictionary<int, string>();
        /// <summary>
        /// Returns the text before the first pos, or "" when pos is absent. For example,
        /// before("a,b", ",") gives "a".
        /// </summary>
        public string before(string input, string pos)
        {
            int index = input.IndexOf(pos);
            if (index == -1)
                return "";
            return input.Substring(0, index);
        }


        /// <summary>
        /// Returns the text after the first pos, or "" when pos is absent. For example,
        /// after("a,b,c", ",") gives "b,c".
        /// </summary>
        public string after(string input, string pos)
        {

            int index = input.IndexOf(pos);
            if (index == -1)
                return "";
            return input.Substring(index + pos.Length);
        }

        /// <summary>
        /// Adds one WinUser per enabled local account, taking the display name and SID from WMI and
        /// the privilege from NetUserEnum, matched by account name. Any exception ends the scan
        /// silently, keeping the users added so far.
        /// </summary>
        public void getWindowsUsersList(ref List<WinUser> winuser)
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_UserAccount");
                ManagementObjectCollection collection = searcher.Get();
                string admindomain = "";
                int read, total;

                int iresume = 0;
                IntPtr bufptr;
                // Level 1 returns USER_INFO_1 records, and a prefmaxlen of -1 lets the API
                // allocate a buffer big enough for every entry in one call.
                NetworkAPI.NetUserEnum(null,1,0,out bufptr, -1, out read, out total, out iresume);
                NetworkAPI.USER_INFO_1[] userlist = new NetworkAPI.USER_INFO_1[read];
                if (read > 0)
                {
                    IntPtr tmp = bufptr;
                    // Copies each native record into a managed struct, moving the pointer by the
                    // struct's marshalled size.
                    for (int i = 0; i < read; i++)
                    {
                        userlist[i] = (NetworkAPI.USER_INFO_1)Marshal.PtrToStructure(tmp, typeof(NetworkAPI.USER_INFO_1));

                        tmp = (IntPtr)((long)tmp + Marshal.SizeOf(typeof(NetworkAPI.USER_INFO_1)));
                    }
                    // Frees the buffer only after all records are copied, because the marshalled
                    // strings are read from it.
                    NetworkAPI.NetApiBufferFree(bufptr);
                }
                WinUser user;
                foreach (ManagementObject mObj in collection)
                {
                    user = new WinUser();
                    // Skips Administrator, HomeGroupUser$, accounts whose AccountType is not
                    // "512", non-local accounts and disabled accounts. Administrator's domain is
                    // recorded on the way.
                    if (mObj["Name"].ToString() == "Administrator" || mObj["Name"].ToString() == "HomeGroupUser$" || mObj["AccountType"].ToString() != "512" || mObj["LocalAccount"].ToString() == "False" || mObj["Disabled"].ToString() == "True")
                    {
                        if (mObj["Name"].ToString() == "Administrator")
                            admindomain = mObj["Domain"].ToString();
                    }
                    else
                    {
                        // Uses FullName as the display name when it is set, and the login name
                        // otherwise.
                        if (mObj["FullName"].Equals(""))
                            user.setUserName(mObj["Name"].ToString());
                        else
                            user.setUserName(mObj["FullName"].ToString());

                        for (int i = 0; i < read; i++)
                        {
                            if (userlist[i].usri1_name.Equals(mObj["Name"]))
                            {
                                // Privilege 0, 1 and 2 map to Guest, Standard and Admin. Any other
                                // value, or no matching NetUserEnum entry, leaves the type unset.
                                if (userlist[i].usri1_priv == 0)
                                {
                                    user.setUserType("Guest User");
                                }else if (userlist[i].usri1_priv == 1){
                                    user.setUserType("Standard User");
                                }else if (userlist[i].usri1_priv == 2)
                                {
                                    user.setUserType("Admin User");
                                }
                            }
                        }
                        user.setUserSid(mObj["SID"].ToString());
                        // Defaults that getChildList replaces with the user's filtering profile.
                        user.setChildId("-1");
                        user.setChildUser("");
                        winuser.Add(user);
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Parses the service's child list into the childList argument, then maps Windows SIDs to
        /// child ids from the user map. It then gives every entry in winUserList a child id and
        /// label and numbers the entries in order.
        /// </summary>
        public void getChildList(ref Dictionary<int,string> childList)
        {
            ChildListCommand childListCommand = new ChildListCommand();
            CommandResponse cResponseChildList = childListCommand.execute();
            string tmp = cResponseChildList.getArgumentForIndex("ChildList");
            Dictionary<string, int> mapWSUserSIDToChildId = new Dictionary<string, int>();

            string nextval = tmp,tmpChildId;
            try
            {
                // "EMPTY" or an empty string means there are no children.
                while (nextval.Length != 0 && !nextval.Equals("EMPTY"))
                {
                    // Each entry is "id,x,name;". For example, "3,x,Ann;" gives id 3 and name
                    // "Ann". Only the first and third fields are used, and a name containing
                    // commas keeps everything after the second comma.
                    tmp = before(nextval, ";");
                    tmpChildId = before(tmp, ",");
                    tmp = after(tmp, ",");
                    tmp = after(tmp, ",");
                    String childName = tmp;
                    // Entries with no name are skipped. A last entry without ';' gives an empty
                    // segment and ends the loop.
                    if (childName.Length != 0)
                        childList.Add(Convert.ToInt32(tmpChildId), childName);
                    // A bad id or a duplicate id throws, and the catch stops parsing, keeping the
                    // children added so far.
                    nextval = after(nextval, ";");
                }
            }
            catch (Exception e)
            {

            }
            GetSysMobiUserMapCommand sysCommand = new GetSysMobiUserMapCommand();
            cResponseChildList = sysCommand.execute();
            nextval = cResponseChildList.getArgumentForIndex("UserMap");
            string tmpWinSid;
            int configDisabled = 0;
            // "Disabled" turns filtering off for every user, so no user map is parsed.
            if (nextval.Equals("Disabled"))
            {
                configDisabled = 1;
            }
            else
            {
                // Entries are "SID,childId;". For example, "S-1-5-21-1,3;" maps that SID to child
                // 3. Entries with an empty child id are skipped. This loop has no catch, so a
                // duplicate SID or a non-numeric id throws to the caller.
                while (nextval.Length != 0)
                {
                    tmp = before(nextval, ";");
                    tmpWinSid = before(tmp, ",");
                    tmpChildId = after(tmp, ",");
                    if (tmpChildId.Length != 0)
                        mapWSUserSIDToChildId.Add(tmpWinSid, Convert.ToInt32(tmpChildId));
                    nextval = after(nextval, ";");
                }
            }
            int childId;
            int i = 0;
            // Sets each user's profile: "0" and the disable label when filtering is off or no
            // mapping exists, otherwise the mapped id and child name.
            for (int index = 0; index < winUserList.Count; index++)
            {
                if (configDisabled == 1)
                {
                    winUserList[index].setChildId("0");
                    winUserList[index].setChildUser(" DISABLE WEB FILTERING");
                }
                else
                {
                    try
                    {
                        // Throws KeyNotFoundException when the SID is unmapped or the mapped child
                        // id is not in childList. In the second case the id set here is then reset
                        // to "0".
                        childId = mapWSUserSIDToChildId[winUserList[index].getUserSid()];
                        winUserList[index].setChildId(Convert.ToString(childId));
                        winUserList[index].setChildUser(childList[childId]);

                    }
                    catch (KeyNotFoundException e)
                    {
                        winUserList[index].setChildId("0");
                        winUserList[index].setChildUser(" DISABLE WEB FILTERING");
                    }
                }
                // Numbers users from 0 in list order and starts each with app blocking off.
                winUserList[index].setIndex(i);
                winUserList[index].setAppBlockerStatus(false);
                i++;
            }
        }

        public Login()
        {
            String[] clParam = Environment.GetCommandLineArgs();
            if (clParam.Length >= 2)
            {
                // With "-u", an uninstall that is already authorized skips the page entirely.
                if (clParam.ElementAt(1).Equals("-u"))
                {
                    GetUninstallAuthStatusCommand statusCommand = new GetUninstallAuthStatusCommand();
                    CommandResponse uninstallAuthResponse = statusCommand.execute();
                    if (uninstallAuthResponse.getStatus() == 1)
                    {
                        if (uninstallAuthResponse.getArgumentForIndex("Status") == "PASSED")
                        {
                            // Kills every running process with this name before exiting with code
                            // 0.
                            Process[] notifier = Process.GetProcessesByName("SynoTec");
                            for (int i = 0; i < notifier.Length; i++)
                            {
                                Process p = notifier[i];
                                p.Kill();
                            }
                            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                            Application.Current.Shutdown(0);
                            return;
                        }
                    }
                }
            }
            // Wires the worker handlers once per page, before any login can start it.
            InitializeComponent();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            FocusManager.SetFocusedElement(this, UsernameBox);
            ImageSource imgSource1 = null;
            // A missing logo image shuts the application down with code -1 before the page is
            // shown.
            try
            {
                string imgPath = AppDomain.CurrentDomain.BaseDirectory + @"Images\valtedor_new_logo.png";
                imgSource1 = new BitmapImage(new Uri(imgPath));
            }catch(Exception ex){
                Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                Application.Current.Shutdown(-1);
                return;
            }
            valtedorLogo.Source = imgSource1;
            ImageBrush imgbrush = new ImageBrush();
            string imgPath1 = AppDomain.CurrentDomain.BaseDirectory + @"Images\img_login.png";
            imgbrush.ImageSource = new BitmapImage(new Uri(imgPath1));
            loginellipse.Fill = imgbrush;
            // Default layout for a configured account: sign-up controls hidden and a wide login
            // button.
            createAccountLabel.Visibility = Visibility.Hidden;
            Signupbutton.Visibility = Visibility.Hidden;
            haveValtedorAccountLabel.Visibility = Visibility.Hidden;
            border1.Height = 230;
            border1.Margin = new Thickness(355, 165, 0, 0);
            LoginButton.Width = 268;
            LoginButton.Margin = new Thickness(387, 335, 0, 0);
            // The AdminInfo key is checked first under Wow6432Node, then in the native path. Its
            // presence alone means an account is configured, and no values are read.
            RegistryKey adminInfo = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Valtedor\AdminInfo");
            bool emailConfigured = false;
            if (adminInfo!=null){
                emailConfigured = true;
            }else
            {
                adminInfo = Registry.LocalMachine.OpenSubKey(@"Software\Valtedor\AdminInfo");
                if (adminInfo != null)
                {
                    emailConfigured = true;
                }else{
                    emailConfigured = false;
                }
            }
            if (adminInfo != null)
                adminInfo.Close();
            // With no account configured, the page switches to the sign-up layout with a narrower
            // login button beside the sign-up button.
            if (!emailConfigured)
            {
                createAccountLabel.Visibility = Visibility.Visible;
                Signupbutton.Visibility = Visibility.Visible;
                haveValtedorAccountLabel.Visibility = Visibility.Visible;
                loginellipse.Visibility = Visibility.Hidden;
                border1.Height = 256;
                border1.Margin = new Thickness(355, 139, 0, 0);
                ellipselabel.Visibility = Visibility.Hidden; ellipselabel2.Visibility = Visibility.Hidden;
                LoginButton.Width = 120;
                LoginButton.Margin = new Thickness(537, 335, 0, 0);
            }
            if (clParam.Length >= 2)
            {
                // "-i" forces the sign-up layout even when an account is configured, but unlike
                // the branch above it leaves ellipselabel2 visible.
                if (clParam.ElementAt(1).Equals("-i"))
                {
                    createAccountLabel.Visibility = Visibility.Visible;
                    Signupbutton.Visibility = Visibility.Visible;
                    haveValtedorAccountLabel.Visibility = Visibility.Visible;
                    loginellipse.Visibility = Visibility.Hidden;
                    border1.Height = 256;
                    border1.Margin = new Thickness(355, 139, 0, 0);
                    ellipselabel.Visibility = Visibility.Hidden;
                    LoginButton.Width = 120;
                    LoginButton.Margin = new Thickness(537, 335, 0, 0);
                }
                // Reached only when "-u" authorization was not already granted, so the user must
                // log in to uninstall.
                if (clParam.ElementAt(1).Equals("-u"))
                {
                    haveValtedorAccountLabel.Visibility = Visibility.Visible;
                    haveValtedorAccountLabel.Content = "Login to UnInstall";
                }
            }
        }
        /// <summary>
        /// Shows the page with an error message. It skips the command-line checks, the registry
        /// check and the layout changes.
        /// </summary>
        public Login(string error)
        {
            InitializeComponent();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            string imgPath1 = AppDomain.CurrentDomain.BaseDirectory + @"Images\valtedor_new_logo.png";
            ImageSource imgSource1 = new BitmapImage(new Uri(imgPath1));
            valtedorLogo.Source = imgSource1;
            Login_failure_message_box.Content = error;
        }
        /// <summary>
        /// Runs on a worker thread and only stores the response, leaving all UI updates to
        /// worker_RunWorkerCompleted.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {

            cResponse = authenticationCommand.execute();
           
        }

        /// <summary>
        /// Runs on the UI thread after authentication, so it can touch controls and navigate.
        /// Status 1 means success, and any exception while building the user list is shown as a
        /// communication failure.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string[] clParam = Environment.GetCommandLineArgs();
            try
            {
                if (cResponse == null)
                {
                    Login_failure_message_box.Content = "Communication failure..Try Again.!";
                    UsernameBox.Text = "";
                    passwordBox.Password = "";
                }
                else if (cResponse.getStatus() == 1)
                {
                    // After a successful "-u" login, it kills the named process and exits. Any
                    // other or absent argument goes on to user selection.
                    if (clParam.Length >= 2)
                    {
                        if (clParam.ElementAt(1).Equals("-u"))
                        {
                            Process[] notifier = Process.GetProcessesByName("SynoTec");
                            for (int x = 0; x < notifier.Length; x++)
                            {
                                Process p = notifier[x];
                                p.Kill();
                            }
                            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                            Application.Current.Shutdown(0);
                        }
                        else { 
                            // Order matters: getChildList reads the winUserList filled by
                            // getWindowsUsersList.
                            getWindowsUsersList(ref winUserList);getChildList(ref childList);
                            NavigationService.Navigate(new SelectUser(winUserList,childList));
                        }
                    }
                    else
                    {
                        getWindowsUsersList(ref winUserList); getChildList(ref childList);
                        NavigationService.Navigate(new SelectUser(winUserList,childList));

                    }
                }
                else
                {
                    // On failure, the service's Status text is shown as the message.
                    Login_failure_message_box.Content = cResponse.getArgumentForIndex("Status");
                    UsernameBox.Text = "";
                    passwordBox.Password = "";
                }
            }
            catch (Exception e1)
            {
                Login_failure_message_box.Content = "Communication failure..Try Again.!";
                UsernameBox.Text = "";
                passwordBox.Password = "";
            }
        }

        /// <summary>
        /// Parses the first command-line argument for update information and navigates to the
        /// matching update page. login_loaded ticks the box only when that argument exists.
        /// </summary>
        private void checkBox1_Checked(object sender, RoutedEventArgs e)
        {
            string[] clParam = Environment.GetCommandLineArgs();
            if (clParam.ElementAt(1).Contains("ValtedorUptodate:"))
            {
                string data = after(clParam.ElementAt(1), "ValtedorUptodate:");
                if (!data.Equals(""))
                {
                    // Uses the text up to the first "::" after the prefix.
                    string cu = before(data, "::");
                    NavigationService.Navigate(new ValtedorUptodate(null,null,cu,true));
                }

            }
            if (clParam.ElementAt(1).Contains("Update:"))
            {
                string data = after(clParam.ElementAt(1), "Update:");
                if (!data.Equals(""))
                {
                    // The argument has the form "Update:status::version::links::notes::". For
                    // example, "Update:1::2.0::a_x86.msi,a_x64.msi::Fixes::" gives status "1",
                    // version "2.0" and notes "Fixes".
                    string updateStatus = before(data, "::");
                    data = after(data, "::");
                    string appVersion = before(data, "::");
                    data = after(data, "::");
                    string dlLink = before(data, "::");
                    bool osArch = Environment.Is64BitOperatingSystem;
                    // Picks the first link containing "x64" on a 64-bit OS, or "x86" otherwise.
                    // With the example, a 64-bit OS gives "a_x64.msi". If no link matches, dlLink
                    // keeps the whole comma-separated list.
                    string[] dlLinks = dlLink.Split(',');
                    foreach (string val in dlLinks)
                    {
                        if (osArch == true)
                        {
                            if (val.Contains("x64"))
                            {
                                dlLink = val;
                                break;
                            }
                        }
                        else
                        {
                            if (val.Contains("x86"))
                            {
                                dlLink = val;
                                break;
                            }
                        }

                    }
                    data = after(data, "::");
                    string releaseNotes = before(data, "::");
                    // Empty release notes fall back to "Bug Fixes".
                    if (releaseNotes.Equals(""))
                    {
                        releaseNotes = "Bug Fixes";
                    }

                    NavigationService.Navigate(new NewUpdateAvailable(null,dlLink,appVersion,releaseNotes,updateStatus));
                }

            }
        }

        /// <summary>
        /// Validates input, then starts background authentication. The "Authenticating" message
        /// stays until worker_RunWorkerCompleted replaces it.
        /// </summary>
        private void login_click(object sender, RoutedEventArgs e)
        {
            Login_failure_message_box.Content = "Authenticating...please wait...";
            Login_failure_message_box.Visibility = Visibility.Visible;
            if (UsernameBox.Text.Equals("") || passwordBox.Password.Equals("")){
                Login_failure_message_box.Content = "UserName or Password can't be Empty";
                UsernameBox.Text = ""; passwordBox.Password = "";
            }else if(!UsernameBox.Text.Contains("@")){
                Login_failure_message_box.Content = "Invalid UserName or Password";
                UsernameBox.Text = ""; passwordBox.Password = "";
            }
            else {
                authenticationCommand = new AuthenticationCommand();
                authenticationCommand.setArgument("UserName", UsernameBox.Text);
                authenticationCommand.setArgument("Password", passwordBox.Password);
                // Command "0" is the plain login request, and S3 is sent empty.
                authenticationCommand.setArgument("S3", "");
                authenticationCommand.setArgument("Command", "0");
                // A login already in progress is not restarted, so extra clicks only update the
                // message.
                if (!worker.IsBusy)
                    worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Opens the sign-up pricing page in the default browser.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.vendor.example/pricing");
        }
        /// <summary>
        /// Enter in the password box acts like the login button. The null arguments are safe
        /// because login_click does not read them.
        /// </summary>
        private void passwordKeyDown(object sender,System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                login_click(null,null);
            }
        }

        /// <summary>
        /// Ticking checkBox1 raises checkBox1_Checked, which navigates to an update page when
        /// update information was passed.
        /// </summary>
        private void login_loaded(object sender, RoutedEventArgs e)
        {
            String[] clParam = Environment.GetCommandLineArgs();
            if (clParam.Length >= 2)
            {
                if (clParam.ElementAt(1).Contains("Update:") || clParam.ElementAt(1).Contains("ValtedorUptodate:"))
                {
                    checkBox1.IsChecked = true;
                }
            }
        }
        
    }
}
