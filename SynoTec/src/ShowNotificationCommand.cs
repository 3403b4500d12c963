/*
 * Handles the service's show-notification message by displaying a balloon on the shared tray icon.
 * A title of "Valtedor Update Available" is special: the balloon asks for a click, and the
 * Notification argument is not shown but passed to the elevated helper executable as update
 * details when clicked. execute reports true even on failure.
 */
using System.Windows.Forms;
using System;
using System.Text;
using System.Diagnostics;

namespace SynoTec
{
    class ShowNotificationCommand : Command
    {
        /// <summary>
        /// The click handler of the last update balloon: the tray icon is shared, so each balloon
        /// removes it, and a click removes it once the update is started.
        /// </summary>
        private static EventHandler updateClicked;
        /// <summary>
        /// Adds nothing to the buffer, so this command is only built from incoming messages.
        /// </summary>
        public override int getCommandBuffer(ref StringBuilder buffer)
        {
            return 0;
        }
        public override bool execute(ref NotifyIcon notifyIcon)
        {
            try
            {
                // Detaches the previous update handler before any balloon is shown, so clicking a
                // later plain balloon does not start an update.
                notifyIcon.BalloonTipClicked -= updateClicked;
                if (getArgumentForIndex("Title").Equals("Valtedor Update Available"))
                {
                    notifyIcon.ShowBalloonTip(10000, getArgumentForIndex("Title"), "Click here to Install the Update.!", ToolTipIcon.Info);
                    updateClicked = new EventHandler(notifyIcon_Update_BalloonTipClicked);
                    notifyIcon.BalloonTipClicked += updateClicked;
                }
                else
                    notifyIcon.ShowBalloonTip(10000, getArgumentForIndex("Title"), getArgumentForIndex("Notification"), ToolTipIcon.Info);
            }
            catch (Exception)
            {
            }
            return true;
        }
        /// <summary>
        /// The argument becomes "Update:" plus the Notification text. The runas verb asks for
        /// elevation, and if the user declines, the throw is absorbed.
        /// </summary>
        public void notifyIcon_Update_BalloonTipClicked(object sender, EventArgs e)
        {
            ((NotifyIcon)sender).BalloonTipClicked -= updateClicked;
            try
            {
                String processpath = AppDomain.CurrentDomain.BaseDirectory + "TelroTor.exe";
                String strCmdArgument = "Update:" + getArgumentForIndex("Notification");
                var proc = new ProcessStartInfo(processpath);
                proc.UseShellExecute = true;
                proc.Verb = "runas";
                proc.Arguments = strCmdArgument;
                Process.Start(proc);
            }
            catch (Exception) { }
        }
    }
}
