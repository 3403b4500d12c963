/*
 * Runs the app as a tray icon with its window collapsed. startNotifier builds the icon and menu,
 * tells the background service which pipe this user listens on, checks the install registry key,
 * probes HTTPS for a foreign certificate, and then starts a BackgroundWorker loop. Each worker
 * pass blocks in Service.GetNotificationCommand until the service sends a message. The completion
 * handler then executes the resulting command on the shared NotifyIcon and restarts the worker.
 * Menu items launch an elevated helper executable or open web pages, and checkUpdate compares a
 * downloaded version number with the built-in one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;
using Microsoft.Win32;
using System.Security.Principal;
using System.Diagnostics;
using System.Drawing;
using System.IO.Pipes;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
namespace SynoTec
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Hand-off slot between threads: DoWork fills it and the completion handler runs and
        /// clears it. The two never overlap, because RunWorkerCompleted fires only after DoWork
        /// returns.
        /// </summary>
        Command command;
		/// <summary>
		/// Returns the text before the first match of pos, or an empty string when pos is absent;
		/// for example, before("a,b", ",") gives "a".
		/// </summary>
		public String before(String input, String pos)
        {
            int posValue = input.IndexOf(pos);
            if (posValue == -1)
                return "";
            else
                return input.Substring(0, posValue);
        }
        /// <summary>
        /// Returns the text after the first match of pos, or an empty string when pos is absent.
        /// checkUpdate and the certificate check chain this with before to cut out fields.
        /// </summary>
        public String after(String input, String pos)
        {
            int posValue = input.IndexOf(pos);
            if (posValue == -1)
                return "";
            else
                return input.Substring(posValue + pos.Length);
        }
        private System.Windows.Forms.NotifyIcon nIcon = new System.Windows.Forms.NotifyIcon();
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Holds the same number as currentVersion with the dots removed (3.0.144 gives 30144).
        /// checkUpdate compares against it, so the two must change together.
        /// </summary>
        private int cVersion = 30144;
        private String currentVersion = "3.0.144";
        public MainWindow()
        {
            InitializeComponent();
            // Handlers are attached before startNotifier, because startNotifier ends by starting
            // the worker.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            this.Visibility = System.Windows.Visibility.Collapsed;
            startNotifier();
        }
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread and blocks until the service connects and sends a message.
            // Null means there was no usable message.
            command = Service.Instance.GetNotificationCommand();
        }
        /// <summary>
        /// Raised on the UI thread the worker was started from, so execute may touch the
        /// NotifyIcon. Restarting at the end keeps one listening pass pending at all times.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            if(command != null)
            {
                command.execute(ref nIcon);
                command = null;
            }
            worker.RunWorkerAsync();
       }
        private void showNotification(String title, String content)
        {
            nIcon.ShowBalloonTip(50000, title, content, ToolTipIcon.Info);
        }
        /// <summary>
        /// The runas verb asks Windows for elevation. If the user declines the prompt,
        /// Process.Start throws and the empty catch absorbs it.
        /// </summary>
        private void about_click(object sender, EventArgs e)
        {
            try
            {
                String processpath = AppDomain.CurrentDomain.BaseDirectory + "TelroTor.exe";
                String strCmdArgument = "AboutValtedor";
                var proc = new ProcessStartInfo(processpath);
                proc.UseShellExecute = true;
                proc.Verb = "runas";
                proc.Arguments = strCmdArgument;
                Process.Start(proc);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// startNotifier installs this as the process-wide validation callback before its probe
        /// request. It takes the issuer's O= value up to the next comma, or else the CN= value, as
        /// a display name. Example: issuer "CN=X Root, O=X Corp, C=US" gives orgname "X Corp" and
        /// the balloon text "Disable X Corp Web protection/Shield".
        /// </summary>
        private bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            String issuer = certificate.Issuer.ToString();
            String orgname = "";
            String message;
            if (issuer.Contains("O="))
            {
                orgname = after(issuer, "O=");
                if (orgname.Contains(","))
                    orgname = before(orgname, ",");
            }
            else if (issuer.Contains("CN="))
            {
                issuer = after(issuer, "CN=");
                if (issuer.Contains(","))
                    issuer = before(issuer, ",");
            }
            // When the issuer lacks the filter's own CA name, the balloon names that issuer so the
            // user can turn off its web shield.
            if (!issuer.Contains("ValtedorCA"))
            {
                if (orgname.Length == 0)
                    message = "Disable " + issuer + " Web protection/Shield";
                else
                    message = "Disable " + orgname + " Web protection/Shield";
                nIcon.ShowBalloonTip(10000, "Valtedor may not work properly.!",
                     message, ToolTipIcon.Info);
            }
            // The warning does not change the result: the connection is accepted only when
            // standard validation found no errors.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
		private void startNotifier()
        {
            String path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            path = path + "\\Valtedor\\InstallCAFirefox.bat";
            // If this batch file exists under ProgramData, it runs hidden. Both output streams are
            // read asynchronously so the child cannot stall on a full pipe buffer, and the Process
            // is disposed when it exits.
            if (System.IO.File.Exists(path))
            {
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = path;
                info.RedirectStandardOutput = true;
                info.RedirectStandardError = true;
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                Process process = new Process();
                process.StartInfo = info;
                process.EnableRaisingEvents = true;
                process.Exited += (s, ev) => process.Dispose();
                try
                {
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                }
                catch (Exception)
                { }
            }
            // The icon starts in the disabled state, and EnableNotifierCommand.execute below
            // replaces it once the service answers.
            String mPath = AppDomain.CurrentDomain.BaseDirectory + "Images\\disabled.ico";
            nIcon.DoubleClick += new EventHandler(nIcon_DoubleClick);
            nIcon.Icon = new System.Drawing.Icon(mPath);
            nIcon.Visible = true;
            nIcon.Text = "Valtedor Filter Disabled";
            nIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            nIcon.ContextMenuStrip.Enabled = true;
            // Settings and double-click share one handler, which starts the helper executable
            // elevated.
            nIcon.ContextMenuStrip.Items.Add("Settings", null, nIcon_DoubleClick);
            nIcon.ContextMenuStrip.Items.Add("CheckUpdate", null, checkUpdate);
            nIcon.ContextMenuStrip.Items.Add("Online Help", null, onlineHelp);
            nIcon.ContextMenuStrip.Items.Add("Report Problem", null, reportProblem);
            nIcon.ContextMenuStrip.Items.Add("About", null, about_click);

            // Below code is used to add the pipe for Communication with service.
            String username = WindowsIdentity.GetCurrent().Name;
            if (username.Contains("\\"))
                username = after(username, "\\");

            String pPipeName = username + "_pipe";
            EnableNotifierCommand pCommand = new EnableNotifierCommand();
            pCommand.setArgument("User", username);
            pCommand.setArgument("PipeName", pPipeName);
            // Sends the enable message and sets the icon from the reply. result is true only when
            // the filter reports that it is enabled.
            bool result = pCommand.execute(ref nIcon);
            bool valtedorinstalled = false;
            // Looks under WOW6432Node first, the 32-bit registry view on 64-bit Windows, then
            // under the native path. Finding either key counts as installed.
            var key = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Valtedor\\AdminInfo");
            if (key != null)
            {
                valtedorinstalled = true;
            }
            else
            {
                key = Registry.LocalMachine.OpenSubKey("Software\\Valtedor\\AdminInfo");
                if (key != null)
                {
                    valtedorinstalled = true;
                }
                else
                {
                    valtedorinstalled = false;
                }
            }
            if (valtedorinstalled == false)
            {
                nIcon.ShowBalloonTip(10000, "Valtedor Filter Disabled",
                 "Click here to Enable Valtedor Filter", ToolTipIcon.Info);
                // Clicking the balloon opens settings the same way a double-click does.
                nIcon.BalloonTipClicked += new EventHandler(nIcon_DoubleClick);
            }
            // Only runs while the filter is active. A GET to a public HTTPS site lets
            // OnValidateCertificate inspect the certificate chain the connection presents. The
            // response body is not read, and failures are ignored.
            if (result == true)
            {
                try
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(OnValidateCertificate);
                    string strRequest = "https://www.google.com";
                    HttpWebRequest requestValue = (HttpWebRequest)WebRequest.Create(strRequest);
                    requestValue.Method = "GET";
                    HttpWebResponse responseValue = (HttpWebResponse)requestValue.GetResponse();
                    responseValue.Close();
                }
                catch (Exception) { }
            }
            // The listening loop starts last, after the service has been sent this process's pipe
            // name.
            worker.RunWorkerAsync();
        }
        private void nIcon_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                String processpath = AppDomain.CurrentDomain.BaseDirectory + "TelroTor.exe";
                var proc = new ProcessStartInfo(processpath);
                proc.UseShellExecute = true;
                proc.Verb = "runas";
                Process.Start(proc);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Expects the lines "Version: 3.0.150", "VersionInfo: ..." and "DownloadUrl: ..." in that
        /// order, each ending in \n. Each field is cut out with after then before, and the search
        /// continues after that line.
        /// </summary>
        private void checkUpdate(object sender, EventArgs e)
        {
            String response = "";
            try
            {
                WebRequest request = WebRequest.Create("https://portal.vendor.example/UpdateInfo.meta");
                request.Credentials = CredentialCache.DefaultCredentials;
                HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse();
                Console.WriteLine(httpResponse.StatusDescription);
                Stream dataStream = httpResponse.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                response = reader.ReadToEnd();
                reader.Close();
                dataStream.Close();
                httpResponse.Close();
            }
            catch (Exception)
            {
                // Any network failure shows this balloon and ends the check.
                nIcon.ShowBalloonTip(10000, "Valtedor Update", "Connection Error.! Try Again.!", ToolTipIcon.Info);
                return;
            }
            int iVersionNo = 0;
            String sVersion = "";
            String sVersionInfo = "";
            String sUrl = "";
            String sVersionNo = "";
            response = after(response, "Version: ");
            sVersion = before(response, "\n");
            response = after(response, "\n");
            response = after(response, "VersionInfo: ");
            sVersionInfo = before(response, "\n");
            response = after(response, "\n");
            response = after(response, "DownloadUrl: ");
            sUrl = before(response, "\n");
            // Drops the dots, so "3.0.150" becomes "30150", which is greater than cVersion 30144
            // and leads to the update launch.
            for (int i = 0; i < sVersion.Length; i++)
            {
                if (sVersion.ElementAt(i) != '.')
                {
                    sVersionNo = sVersionNo + sVersion.ElementAt(i);
                }
            }
            // A missing Version line leaves sVersion empty, so iVersionNo stays 0 and the
            // up-to-date branch runs.
            if (!sVersionNo.Equals(""))
                iVersionNo = Convert.ToInt32(sVersionNo);
            // Joins the current version, new version, download URL and version notes with ::, e.g.
            // "3.0.144::3.0.150::<url>::<notes>::".
            String sMsg = currentVersion + "::" + sVersion + "::" + sUrl + "::" + sVersionInfo + "::";
            if (iVersionNo != 0 && iVersionNo > cVersion)
            {
                try
                {
                    String processpath = AppDomain.CurrentDomain.BaseDirectory + "TelroTor.exe";
                    String strCmdArgument = "Update:" + sMsg;
                    var proc = new ProcessStartInfo(processpath);
                    proc.UseShellExecute = true;
                    proc.Verb = "runas";
                    proc.Arguments = strCmdArgument;
                    Process.Start(proc);
                }
                catch (Exception ex) { }
            }
            else
            {
                try
                {
                    String processpath = AppDomain.CurrentDomain.BaseDirectory + "TelroTor.exe";
                    // Otherwise the helper is told that the installed version is current.
                    String strCmdArgument = "ValtedorUptodate:" + currentVersion + "::";
                    var proc = new ProcessStartInfo(processpath);
                    proc.UseShellExecute = true;
                    proc.Verb = "runas";
                    proc.Arguments = strCmdArgument;
                    Process.Start(proc);
                }
                catch (Exception ex) { }
            }
        }
        /// <summary>
        /// Opens the help page in the default browser through the shell, and ignores failures.
        /// </summary>
        private void onlineHelp(object sender, EventArgs e)
        {
            try
            {
                Process.Start("http://content.vendor.example/content/how-setup-internet-parental-controls-windows-7-windows-8");
            }
            catch (Exception) { }
        }
        private void reportProblem(object sender, EventArgs e)
        {
            try
            {
                // Opens the contact page in the default browser, and ignores failures.
                Process.Start("http://www.vendor.example/contact");
            }
            catch (Exception) { }
        }
    }
}
