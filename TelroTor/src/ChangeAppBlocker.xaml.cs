/*
 * Lets a parent pick which installed programs one Windows user may not run, and sends that choice
 * to the background service. The constructor reads installed programs from the registry into the
 * shared exeList as "Name ; InstallLocation" entries. It then asks the service which executables
 * are already blocked and fills AppTreeView with one check box per entry. Saving walks the tree in
 * exeList order and expands each ticked folder into every .exe beneath it. It then sends one
 * comma-separated block list, or a clear request when nothing is picked. Back and cancel return to
 * SelectUser without saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ServiceProcess;
using System.IO.Pipes;
using System.IO;
using Microsoft.Win32;


namespace TelroTor
{
    /// <summary>
    /// Interaction logic for ChangeAppBlocker.xaml
    /// </summary>
    public partial class ChangeAppBlocker : Page
    {
        /// <summary>
        /// The account being edited. Its name goes with every service request here, and its SID
        /// goes with the save requests as well.
        /// </summary>
        private WinUser winUser;
        /// <summary>
        /// winUserList and childList are used only to hand back to SelectUser when the page is
        /// left.
        /// </summary>
        private List<WinUser> winUserList;
        private String imagePath;
        /// <summary>
        /// Shared by all instances and refilled by getInstalledSoftwares. It holds "Name ;
        /// InstallLocation" entries, plus bare .exe paths added through browse_Click. save_Click
        /// relies on its order matching AppTreeView's top-level rows.
        /// </summary>
        private static List<String> exeList = new List<string>();
        private Dictionary<int, String> childList = new Dictionary<int, string>();


        /// <summary>
        /// Returns the text before the first pos, or "" when pos is missing. Unlike Service.before,
        /// a match at index 0 also gives "".
        /// </summary>
        public String before(string input, string pos)
        {
            int spos = input.IndexOf(pos);
            if (spos == -1 || spos == 0)
                return "";
            else
                return input.Substring(0, spos);
        }

        /// <summary>
        /// Returns the text after the first pos, or "" when pos is missing or at index 0. For "Foo
        /// ; C:\Foo" and "; " it returns "C:\Foo". save_Click treats "" as meaning the entry is a
        /// bare file path.
        /// </summary>
        public String after(string input, string pos)
        {
            int spos = input.IndexOf(pos);
            if (spos == -1 || spos == 0)
                return "";
            else
                return input.Substring(spos + pos.Length);
        }

        /// <summary>
        /// Collects every .exe path in targetDirectory and below, depth first, taking a folder's
        /// files before its subfolders. An exception ends only the call it occurs in: paths already
        /// added stay in eList, and the parent call goes on with its next subfolder.
        /// </summary>
        public static void ProcessDirectory(string targetDirectory, ref List<string> eList)
        {
            try
            {
                // Process the list of files found in the directory.
                string[] fileEntries = Directory.GetFiles(targetDirectory, "*.exe");
                foreach (string fileName in fileEntries)
                {
                    eList.Add(fileName);
                }
                // Recurse into subdirectories of this directory.
                string[] subdirectoryEntries = Directory.GetDirectories(targetDirectory);
                foreach (string subdirectory in subdirectoryEntries)
                {
                    ProcessDirectory(subdirectory, ref eList);
                }
            }catch(Exception ex){}
        }

        public static void getInstalledSoftwares()
        {
            String app = null;
            // Cleared first because exeList is static and would otherwise keep entries from an
            // earlier page.
            exeList.Clear();
            // Programs come from the machine-wide uninstall key. Each subkey with a DisplayName
            // and a non-empty InstallLocation becomes one "DisplayName ; InstallLocation" entry.
            const string keyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
            {
                foreach (String s in key.GetSubKeyNames())
                {
                    RegistryKey subkey = key.OpenSubKey(s);
                    try
                    {
                        if (subkey.GetValue("DisplayName") == null)
                        {
                            continue;
                        }
                        else
                        {
                            String InstallLocation = (String)subkey.GetValue("InstallLocation");
                            // A subkey without InstallLocation yields null here, so Equals throws
                            // and the catch skips that program.
                            if (!InstallLocation.Equals(""))
                            {
                                // app is null at this point, so += just produces the joined text.
                                // app is reset to null once the text has been used.
                                app += subkey.GetValue("DisplayName") + " ; " + InstallLocation;
                                if (!app.Contains("DefaultTab"))
                                    exeList.Add(app);
                                app = null;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    finally
                    {
                        // In finally so that each opened subkey is disposed, including after
                        // continue or an exception.
                        if (subkey != null)
                            subkey.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The registry scan runs before the tree is filled, because every row is built from
        /// exeList.
        /// </summary>
        public ChangeAppBlocker(List<WinUser> wUserList, WinUser winUser, String imagePath, Dictionary<int, String> childList)
        {
            this.winUser = winUser;
            this.imagePath = imagePath;
            this.winUserList = wUserList;
            this.childList = childList;
            InitializeComponent();
            ImageBrush brush = new ImageBrush();
            String backimagePath = AppDomain.CurrentDomain.BaseDirectory + "Images\\ic_back.png";
            brush.ImageSource = new BitmapImage(new Uri(backimagePath));
            backImage.Fill = brush;

            this.UserNameLabel.Content = this.winUser.getUserName();
            getInstalledSoftwares();
            GetBlockedExeListCommand blockedListCommand = new GetBlockedExeListCommand();
            blockedListCommand.setArgument("User", winUser.getUserName());
            // On any status other than 1 the constructor returns without adding rows.
            CommandResponse resp = blockedListCommand.execute();
            if (resp.getStatus() != 1)
                return;
            String strBlockedExeList = resp.getArgumentForIndex("BlockedExeList");
            // "NIL" means nothing is blocked, so the else branch shows every row unticked.
            if (!strBlockedExeList.Equals("NIL"))
            {
                // Service paths use '/', so they are normalised to '\' before each blocked path is
                // matched to the install folder that holds it.
                String blockedPaths = strBlockedExeList.Replace("/", "\\");
                // An exception while building rows stops the loop. Rows added so far stay in the
                // tree.
                try
                {
                    AppTreeView.Items.Clear();
                    for(int i=0;i< exeList.Count;i++)
                    {
                        String app = exeList.ElementAt(i);
                        // Splits at the first ';'. For "Foo ; C:\Foo\" index is 4, exe is
                        // "C:\Foo\" (skipping "; "), and app is "Foo" (dropping the space before
                        // ';').
                        int index = app.IndexOf(';');
                        String exe = app.Substring(index+2, app.Length - index - 2);
                        app = app.Substring(0, index-1);
                        // A row is ticked when any blocked path starts with the install folder
                        // plus one backslash. C:\Foo\ and C:\Foo both become C:\Foo\, which
                        // matches C:\Foo\bin\a.exe but not C:\Foobar\a.exe.
                        if (blockedPaths.Split(',').Any(blocked => blocked.StartsWith(exe.TrimEnd('\\') + "\\")))
                        {
                            var item = new TreeViewItem { Header = new CheckBox { Content = app, IsChecked = true } };
                            item.Items.Add(new TreeViewItem { Header = exe });
                            AppTreeView.Items.Add(item);
                        }
                        else
                        {
                            var item = new TreeViewItem { Header = new CheckBox { Content = app, IsChecked = false } };
                            item.Items.Add(new TreeViewItem { Header = exe });
                            AppTreeView.Items.Add(item);
                        }
                    }
                }catch(Exception ex){}
            }
            else
            {
                try
                {
                    AppTreeView.Items.Clear();
                    for (int i = 0; i < exeList.Count; i++)
                    {
                        String app = exeList.ElementAt(i);
                        int index = app.IndexOf(';');
                        String exe = app.Substring(index+2, app.Length - index - 2);
                        app = app.Substring(0, index-1);
                        // No IsChecked is set here, so each box starts unticked.
                        var item = new TreeViewItem { Header = new CheckBox { Content = app } };
                        item.Items.Add(new TreeViewItem { Header = exe});
                        AppTreeView.Items.Add(item);
                    }
                }
                catch (Exception ex) { }
            }
        }



        /// <summary>
        /// Both back arrows and cancel go to SelectUser without sending anything to the service.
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
        /// Row i of AppTreeView is read against exeList entry i, and a ticked row's check box text
        /// contains IsChecked:True. A ticked install folder expands to every .exe under it. A
        /// browse-added path has no "; ", so after returns "" and the path itself is added.
        /// </summary>
        private void save_Click(object sender, RoutedEventArgs e)
        {
            BlockExeCommand blockCommand = null;
            AllowExeCommand allowCommand = null;
            CommandResponse resp = null;
            List<String> exePaths = new List<String>();
            for (int i = 0; i < AppTreeView.Items.Count; i++)
            {
                TreeViewItem item = (TreeViewItem)AppTreeView.Items.GetItemAt(i);
                if (item.Header.ToString().Contains("IsChecked:True"))
                {
                    String exe = exeList.ElementAt(i);
                    exe = after(exe, "; ");
                    if (!exe.Equals(""))
                        ProcessDirectory(exe, ref exePaths);
                    else
                        exePaths.Add(exeList.ElementAt(i));
                }
            }
            String blackList = "";
            if (exePaths.Count > 0)
            {
                for (int i = 0; i < exePaths.Count; i++)
                    blackList += exePaths.ElementAt(i) + ",";
                // Drops the trailing comma, so [a.exe, b.exe] becomes "a.exe,b.exe".
                blackList = blackList.Substring(0, blackList.Length - 1);
                blockCommand = new BlockExeCommand();
                blockCommand.setArgument("User", winUser.getUserName());
                blockCommand.setArgument("UserSid", winUser.getUserSid());
                blockCommand.setArgument("BlackList", blackList);
                resp = blockCommand.execute();
                // The user's app blocker flag changes only when the service answers with status 1.
                // A failed save leaves the flag as it was.
                if (resp.getStatus() == 1)
                {
                    winUser.setAppBlockerStatus(true);
                }
            }
            else
            {
                // Reached when nothing is ticked, or when the ticked folders hold no .exe. The
                // service is then told to clear the user's list.
                allowCommand = new AllowExeCommand();
                allowCommand.setArgument("User", winUser.getUserName());
                allowCommand.setArgument("UserSid", winUser.getUserSid());
                allowCommand.setArgument("AllowList", "Clear");
                resp = allowCommand.execute();
                if (resp.getStatus() == 1)
                {
                    winUser.setAppBlockerStatus(false);
                }
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new SelectUser(winUserList, childList));
        }

        /// <summary>
        /// Adds the chosen .exe as a ticked row with no child, and appends its bare path to exeList
        /// at the matching index, so save_Click blocks that file itself.
        /// </summary>
        private void browse_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".exe";
            dlg.Filter = "Exe Files (.exe)|*.exe";

            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                string filename = dlg.FileName;
                var item = new TreeViewItem { Header = new CheckBox { Content = filename, IsChecked = true } };
                AppTreeView.Items.Add(item);
                exeList.Add(filename);
            }
        }
        /// <summary>
        /// Rebuilds every row from exeList, all ticked, rather than changing the existing boxes.
        /// Any earlier manual ticks are replaced.
        /// </summary>
        private void checkall_clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                AppTreeView.Items.Clear();
                for (int i = 0; i < exeList.Count; i++)
                {
                    String app = exeList.ElementAt(i);
                    int index = app.IndexOf(';');
                    String exe = app.Substring(index + 2, app.Length - index - 2);
                    app = app.Substring(0, index - 1);
                    var item = new TreeViewItem { Header = new CheckBox { Content = app, IsChecked = true } };
                    item.Items.Add(new TreeViewItem { Header = exe });
                    AppTreeView.Items.Add(item);
                }
            }catch(Exception ex){}
        }
        /// <summary>
        /// Same rebuild as checkall_clicked, with every box unticked.
        /// </summary>
        private void uncheckall_clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                AppTreeView.Items.Clear();
                for (int i = 0; i < exeList.Count; i++)
                {
                    String app = exeList.ElementAt(i);
                    int index = app.IndexOf(';');
                    String exe = app.Substring(index + 2, app.Length - index - 2);
                    app = app.Substring(0, index - 1);
                    var item = new TreeViewItem { Header = new CheckBox { Content = app, IsChecked = false } };
                    item.Items.Add(new TreeViewItem { Header = exe });
                    AppTreeView.Items.Add(item);
                }
            }catch(Exception ex){}
        }
    }
}
