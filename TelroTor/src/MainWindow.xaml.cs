/*
 * Chooses the page the main window opens on, using the first command-line argument and whether an
 * AdminInfo registry key exists. If that key is absent and the argument is not "-u", it makes one
 * HTTPS request so the certificate callback can look for Kaspersky in the issuer or among
 * installed programs, and show the antivirus-conflict page. It then checks for a running process
 * with the same name and either forwards its first argument over the "ValtedorPipe" named pipe or
 * brings that instance's "Valtedor" window forward. After that it starts a background pipe server
 * to answer later instances. The close buttons pick the exit code from the same argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;

using System.Runtime.InteropServices;

using System.Diagnostics;
using System.Security.Principal;

using Microsoft.Win32;
using System.Net;


using System.IO;
using System.IO.Pipes;
using System.Management;
using System.Security.AccessControl;
using System.ServiceProcess;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Authentication;
using System.Net.NetworkInformation;
using System.Net.Security;
namespace TelroTor
{
    /// <summary>
    /// Finds the top-level window titled "Valtedor" that belongs to the process id stored in
    /// ValtedorProcess, and keeps its handle in Handle.
    /// </summary>
    public class EnumReportApp
    {
        /// <summary>
        /// Set before each EnumWindows call; Report compares the owning process id of every titled
        /// window against it.
        /// </summary>
        public static int ValtedorProcess;
        /// <summary>
        /// Written only on a match, so if no window matches it keeps the result of an earlier
        /// search, or IntPtr.Zero before any search.
        /// </summary>
        public static IntPtr Handle;

        /// <summary>
        /// Calls the callback once per top-level window until the callback returns false; y is
        /// handed to the callback as its second argument.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto)]
        public static extern int EnumWindows(CallBack x, int y);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32")]
        public static extern int GetWindowText(IntPtr hwnd, out string str, int maxcount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder strText, int maxCount);
        
        
        /// <summary>
        /// Returning false stops the enumeration at the first window whose title equals "Valtedor"
        /// exactly (ordinal, case-sensitive) and whose owner is ValtedorProcess; lParam is not
        /// used.
        /// </summary>
        public static bool Report(IntPtr hwnd, int lParam)
        {
            int ID;
            // Windows with an empty title have length 0 and are skipped without any further calls.
            int length = GetWindowTextLength(hwnd);
            if (length > 0)
            {
                // One extra slot leaves room for the terminating null that GetWindowText counts in
                // maxCount; a title "Valtedor" of 8 characters gets capacity 9.
                StringBuilder builder = new StringBuilder(length + 1);
                GetWindowText(hwnd, builder, builder.Capacity);
                String title = builder.ToString();
                if (title.Equals("Valtedor"))
                {
                    // The owning process is only looked up for windows whose title already
                    // matched.
                    GetWindowThreadProcessId(hwnd, out ID);
                    if (ID == ValtedorProcess)
                    {
                        Handle = hwnd;
                        return false;

                    }
                }
            }
            return true;
        }
    }


    public partial class MainWindow : System.Windows.Window
    {


        /// <summary>
        /// Holds display names of installed programs as filled by getInstalledSoftwares; it is
        /// static and is cleared and refilled on every call.
        /// </summary>
        static List<string> exeList = new List<string>();

        /// <summary>
        /// These three flags come from the first argument and decide whether a second instance
        /// sends that argument through the pipe instead of just raising the existing window.
        /// </summary>
        bool updateFlag = false;
        bool aboutFlag = false;
        bool uninstallFlag = false;


        /// <summary>
        /// Collects full paths of .exe files depth-first into eList; each recursive call has its
        /// own try, so a directory that throws (for example, access denied) is dropped with its
        /// subtree while siblings and earlier finds remain.
        /// </summary>
        public static void ProcessDirectory(string targetDirectory , ref List<string> eList)
        {
            try
            {
                // The pattern only matches files directly in this directory; deeper levels come
                // from the recursion below.
                string[] fileEntries = Directory.GetFiles(targetDirectory, "*.exe");
                foreach (string fileName in fileEntries)
                    eList.Add(fileName);



                // Recurse into subdirectories of this directory.
                string[] subdirectoryEntries = Directory.GetDirectories(targetDirectory);
                foreach (string subdirectory in subdirectoryEntries)
                    ProcessDirectory(subdirectory, ref eList);
            }
            catch (Exception e) { }
        }
        /// <summary>
        /// Reads DisplayName from every subkey under the native and the Wow6432Node Uninstall keys
        /// of HKLM; subkeys without a name or that throw are skipped, names containing "DefaultTab"
        /// are left out, and a program listed in both views is added twice.
        /// </summary>
        public static void getInstalledSoftwares()
        {

            // Reset to null after each use, so the concatenation below just turns the registry
            // value into a string.
            string ProductName = null;
            exeList.Clear();
            string uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstallKey))
            {
                foreach (string skName in rk.GetSubKeyNames())
                {
                    // Reads the current subkey (current installed app)
                    using (RegistryKey sk = rk.OpenSubKey(skName))
                    {
                        try
                        {
                            // Retrieving display name
                            if (sk.GetValue("DisplayName") != null)
                            {
                                ProductName = ProductName + sk.GetValue("DisplayName");
                                if (!ProductName.Contains("DefaultTab"))
                                    exeList.Add(ProductName);

                                ProductName = null;
                            }
                        }

                        catch (Exception e)
                        {

                        }
                    }
                }
            }

            // On a system without this 32-bit view the method returns here with only the first
            // list filled.
            string uninstallKey2 = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstallKey2))
            {
                if (rk == null)
                    return;
                foreach (string skName in rk.GetSubKeyNames())
                {
                    using (RegistryKey sk = rk.OpenSubKey(skName))
                    {
                        try
                        {
                            // Retrieving display name
                            if (sk.GetValue("DisplayName") != null)
                            {
                                ProductName = ProductName + sk.GetValue("DisplayName");

                                if (!ProductName.Contains("DefaultTab"))
                                    exeList.Add(ProductName);

                                ProductName = null;
                            }
                        }
                        catch (Exception e)
                        {

                        }
                    }
                }
            }
        }
   
        /// <summary>
        /// Returns the text before the first occurrence of pos, or "" when pos is absent;
        /// before("abc, def", ",") gives "abc".
        /// </summary>
        public String before(String input, String pos)
        {
            int pos1 = input.IndexOf(pos);
            return (pos1 == -1) ? "" : input.Substring(0, pos1);
        }

        /// <summary>
        /// Returns the text after the first occurrence of pos, or "" when absent; after("CN=x,
        /// O=y", "O=") gives "y".
        /// </summary>
        public String after(String input, String pos)
        {
            int pos1 = input.IndexOf(pos);
            return (pos1 == -1) ? "" : input.Substring(pos1 + pos.Length);
        }


        /// <summary>
        /// Navigates to AntivirusConflict.xaml when the issuer mentions Kaspersky or an installed
        /// program's name contains "Kaspersky Internet Security"; the return value depends only on
        /// the chain's policy errors, so the conflict check does not change whether the request
        /// succeeds.
        /// </summary>
        private bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            String eIssuer = certificate.Issuer.ToString();
            String  issuer = "";
            if (eIssuer.Contains("O="))
            {
                issuer = after(eIssuer, "O=");
                if(issuer.Contains(","))
                issuer = before(issuer, ",");

            }
            else if (eIssuer.Contains("CN="))
            {
                eIssuer = after(eIssuer, "CN=");
                if (eIssuer.Contains(","))
                    eIssuer = before(eIssuer, ",");

            }
            // With an O= part present, eIssuer is still the whole issuer string here, so
            // "Kaspersky" anywhere in it matches; with only CN= it has been cut down to the common
            // name.
            if (eIssuer.Contains("Kaspersky"))
            {
                this._mainFrame.Source = new Uri("AntivirusConflict.xaml",UriKind.Relative);
            }
            else
            {
                // The registry is scanned again on every validation that does not match the
                // issuer, since exeList is refilled each time.
                getInstalledSoftwares();
                // The loop has no break, so every matching name sets the same Source again.
                foreach (string s in exeList) {
                    if (s.Contains("Kaspersky Internet Security")) {
                        this._mainFrame.Source = new Uri("AntivirusConflict.xaml", UriKind.Relative);

                    }

                   
                }
            }
            return sslPolicyErrors == SslPolicyErrors.None;
            
        }
        /// <summary>
        /// Page selection and the instance check happen before the pipe server thread starts, so a
        /// later instance can only reach a server that has already passed this point.
        /// </summary>
        public MainWindow()
        {
            


            InitializeComponent();
            String[] _args = Environment.GetCommandLineArgs();
           
            // Element 0 is the executable path, so index 1 is the first real argument.
            if (_args.Length >= 2)
            {
                // Only the first argument is looked at. "AboutValtedor", "Update:" and
                // "ValtedorUptodate:" are substring matches, while "-u" must match exactly.
                if (_args.ElementAt(1).Contains("AboutValtedor"))
                {
                    this._mainFrame.Source = new Uri("AboutPage.xaml", UriKind.Relative);
                    aboutFlag = true;
                }

                    // An argument containing both "AboutValtedor" and an update marker sets both
                    // flags.
                    if (_args.ElementAt(1).Contains("Update:") || _args.ElementAt(1).Contains("ValtedorUptodate:"))
                    {
                        updateFlag = true;
                    }

                if (_args.ElementAt(1).Equals("-u")) {
                    uninstallFlag = true;
                    ValtedorMainWindow.Activate();
                    ValtedorMainWindow.Topmost = true;
                }
            }
            // The app counts as installed if AdminInfo exists in either the 32-bit (Wow6432Node)
            // or the native registry view.
            RegistryKey admin = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Valtedor\AdminInfo");
            bool isInstalled = false;
            if (admin != null)
            {
                isInstalled = true;
            }
            else
            {
                admin = Registry.LocalMachine.OpenSubKey(@"Software\Valtedor\AdminInfo");
                if (admin != null)
                {
                    isInstalled = true;

                }
                else
                {
                    isInstalled = false;
                }
            }
            // An account not yet set up on this PC signs in on LoginNew, which registers the PC.
            if ((_args.Length >= 2 && _args.ElementAt(1).Equals("installer")) || (_args.Length < 2 && !isInstalled))
            {
                this._mainFrame.Source = new Uri("LoginNew.xaml", UriKind.Relative);
            }


            // True only when not installed and the first argument is not "-u"; for example, not
            // installed with "installer" gives true, and installed gives false whatever the
            // argument.
            bool validFlag = false;

            if (!isInstalled)
            {
                if (_args.Length >= 2)
                {
                    if (!_args.ElementAt(1).Equals("-u"))
                    {
                        validFlag = true;
                    }
                    else
                    {
                        validFlag = false;
                    }
                }
                else
                {
                    validFlag = true;
                }
            }
            if (validFlag)
            {
                try
                {
                    // The callback is replaced for the whole process.
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(OnValidateCertificate);
                    // The request exists only to trigger OnValidateCertificate; the response is
                    // closed unread.
                    String url = "https://www.google.com";
                    // Any failure here, such as no network or a rejected certificate, is
                    // swallowed, so startup goes on.
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                    webRequest.Method = "GET";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 6.2; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/46.0.2490.71 Safari/537.36";
                    HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                    response.Close();

                }

                catch (Exception e)
                {

                }
            }


               // Its id is used to skip this process's own entry in the process list.
               Process currentProcess = Process.GetCurrentProcess();
            Process[] pcs=Process.GetProcesses();
            foreach(Process pc in pcs)
            {

                // Only a process with this one's name counts as another instance.
                if (pc.ProcessName.Equals(currentProcess.ProcessName))
                {
                    if (pc.Id == currentProcess.Id)
                        continue;
                    if (aboutFlag || updateFlag || uninstallFlag)
                    {
                        // The single-argument constructor targets a pipe on the local machine, and
                        // Connect without a timeout blocks until the first instance's server
                        // accepts.
                        NamedPipeClientStream pipeClient = new NamedPipeClientStream("ValtedorPipe");
                        pipeClient.Connect();

                        StreamWriter writer = new StreamWriter(pipeClient);
                        // The whole first argument is sent as one line; the server matches it by
                        // substring.
                        writer.WriteLine(_args.ElementAt(1));
                        writer.Flush();

                        // For About nothing needs waiting for, so this process ends at once;
                        // otherwise it blocks until the server's reply line, which is sent just
                        // before the first instance kills itself.
                        if (aboutFlag)
                        {
                            currentProcess.Kill();
                        }
                        else
                        {
                            // After the reply this process closes the pipe and carries on through
                            // the constructor, so it goes on to start its own pipe server.
                            StreamReader reader = new StreamReader(pipeClient);
                            reader.ReadLine();
                        }
                        pipeClient.Close();
                    }
                    else {

                        // The window search targets the other instance's windows, not this one's.
                        EnumReportApp.ValtedorProcess = pc.Id;
                        CallBack cb = new CallBack(EnumReportApp.Report);
                        EnumReportApp.EnumWindows(cb, 0);
                        IntPtr handle = EnumReportApp.Handle;
                        // SW_SHOWNORMAL restores the window if it is minimized.
                        WinApi.ShowWindow(handle, WinApi.SW_SHOWNORMAL);
                        WinApi.SetForegroundWindow(handle);
                        // Kill ends this process at once, without the normal application shutdown.
                        currentProcess.Kill();
                    }
                }
            }
            // A background thread does not keep the process alive once the application shuts down.
            Thread thread = new Thread(WorkThreadFunction);
            thread.IsBackground = true;
            thread.Start();

            //Image
            String minimizeImgPath = AppDomain.CurrentDomain.BaseDirectory +@"Images\valtedor-4.png";
            // The icons load from absolute paths under the application directory, not from
            // embedded resources.
            ImageSource minimizeSource = new BitmapImage(new Uri(minimizeImgPath));
            minimizeImage.Source = minimizeSource;

            String closeImgPath = AppDomain.CurrentDomain.BaseDirectory + @"Images\valtedor-7.png";
            ImageSource closeSource = new BitmapImage(new Uri(closeImgPath));
            closeImage.Source = closeSource;
        }


        /// <summary>
        /// The exit code depends on the first argument: "-i" starts SynoTec.exe and exits
        /// with 0, "-u" exits with -1, and all other cases exit with 0.
        /// </summary>
        private void Right_button_close_click(object sender, MouseButtonEventArgs e)
        {
            String[] _args = Environment.GetCommandLineArgs();
            if (_args.Length >= 2)
            {
                if (_args.ElementAt(1).Equals("-i"))
                {
                    // SynoTec.exe runs directly from the application directory, and this process
                    // does not wait for it before exiting.
                    String filePath = AppDomain.CurrentDomain.BaseDirectory + "SynoTec.exe";
                    ProcessStartInfo SI = new ProcessStartInfo { FileName = filePath, UseShellExecute = false };
                    Process.Start(SI);

                    Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    Application.Current.Shutdown(0);
                }
                else if (_args.ElementAt(1).Equals("-u"))
                {
                    Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    Application.Current.Shutdown(-1);

                }

                else if (_args.ElementAt(1).Contains("Update:") || _args.ElementAt(1).Contains("ValtedorUptodate:"))
                {
                    Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    Application.Current.Shutdown(0);
                }
                else
                {
                    // "AboutValtedor" and any other argument.
                    Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    Application.Current.Shutdown(0);
                }


            }
            else
            {

                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Application.Current.Shutdown(0);
            }

        }
        /// <summary>
        /// Mirrors Right_button_close_click branch for branch, with the same exit codes.
        /// </summary>
        private void Left_button_close_down(object sender, MouseButtonEventArgs e)
        {
            String[] _args = Environment.GetCommandLineArgs();
            if (_args.Length >= 2)
            {
                if (_args.ElementAt(1).Equals("-i"))
                {
                    String filePath = AppDomain.CurrentDomain.BaseDirectory + "SynoTec.exe";
                    ProcessStartInfo SI = new ProcessStartInfo { FileName = filePath, UseShellExecute = false };
                    Process.Start(SI);
                    Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    Application.Current.Shutdown(0);
                }
                else if (_args.ElementAt(1).Equals("-u"))
                {
                    Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    Application.Current.Shutdown(-1);

                }
                else if (_args.ElementAt(1).Contains("Update:") || _args.ElementAt(1).Contains("ValtedorUptodate:"))
                {
                    Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    Application.Current.Shutdown(0);
                }
                else
                {
                    // "AboutValtedor" and any other argument.
                    Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    Application.Current.Shutdown(0);
                }


            }

            else
            {
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Application.Current.Shutdown(0);
            }
        }

        /// <summary>
        /// Both minimize handlers do the same thing, one on click and one on button-down.
        /// </summary>
        private void Right_button_minimize_click(object sender, MouseButtonEventArgs e) {
            WindowState = WindowState.Minimized;
        }
        private void Left_button_minimize_down(object sender, MouseButtonEventArgs e) {
            WindowState = WindowState.Minimized;
        }


        /// <summary>
        /// DragMove moves the window while the left button stays down, which is why it sits in a
        /// left-button-down handler.
        /// </summary>
        private void WindowMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Pipe server for later instances. It reads one line per request, shows the About page for
        /// "AboutValtedor", and replies and then ends this process for update or uninstall
        /// requests.
        /// </summary>
        public void WorkThreadFunction()
        {

          

            // A single server instance serves one client at a time; a client that connects
            // meanwhile waits until the current one is disconnected.
            NamedPipeServerStream pipeServer = new NamedPipeServerStream("ValtedorPipe", PipeDirection.InOut);
            // Blocks this background thread until the first later instance connects.
            pipeServer.WaitForConnection();


            try
            {
                StreamReader reader = new StreamReader(pipeServer);
                StreamWriter writer = new StreamWriter(pipeServer);

                while (true)
                {

                    if (pipeServer.IsConnected)
                    {
                        // Blocks until the client sends a line or closes its end.
                        String receivedMessage = reader.ReadLine();
                        // ReadLine returns null when the client disconnects: the server then waits
                        // for the next client.
                        if (receivedMessage == null)
                        {
                            pipeServer.Disconnect();
                            continue;
                        }
                        // The Frame belongs to the UI thread, so navigation goes through
                        // Dispatcher.Invoke; the window search then uses this process's own id to
                        // raise its own window.
                        if (receivedMessage.Contains("AboutValtedor"))
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                this._mainFrame.Source = new Uri("AboutPage.xaml", UriKind.Relative);
                            }));

                            Process currentProcess = Process.GetCurrentProcess();

                            EnumReportApp.ValtedorProcess = currentProcess.Id;
                            CallBack cb = new CallBack(EnumReportApp.Report);
                            EnumReportApp.EnumWindows(cb, 0);
                            IntPtr handle = EnumReportApp.Handle;
                            WinApi.ShowWindow(handle, WinApi.SW_SHOWNORMAL);
                            WinApi.SetForegroundWindow(handle);

                            // The server disconnects at once, since an About client does not wait
                            // for a reply; the next loop pass waits for a new client.
                            pipeServer.Disconnect();

                        }
                        // This is a substring test, so any message containing "-u" matches as
                        // well; the reply releases the client blocked on ReadLine, and
                        // WaitForPipeDrain lets it read the line before this process is killed.
                        if (receivedMessage.Contains("Update:") || receivedMessage.Contains("ValtedorUptodate:") || receivedMessage.Contains("-u"))
                        {

                            writer.WriteLine("PipeServer going to be closed");
                            writer.Flush();
                            pipeServer.WaitForPipeDrain();
                            pipeServer.Disconnect();
                            pipeServer.Dispose();
                            pipeServer.Close();
                            Process currentProcess = Process.GetCurrentProcess();
                            currentProcess.Kill();


                        }
                    }
                    else
                    {
                        // Reached after a Disconnect; waits for the next client before reading
                        // again.
                        pipeServer.WaitForConnection();
                    }

                }
            }

            catch (IOException e)
            {
            }
            // Reached only when an IOException ends the loop.
            pipeServer.Close();
        }
    }
}
