/*
 * Handles the service's icon-change message. The Status argument picks the icon and tooltip: a
 * status containing FilterDisabled shows the disabled icon, and any other status shows the active
 * icon with the status added to the tooltip. Each icon is loaded from the Images folder beside the
 * executable, and the previous icon is disposed first. Failures are swallowed and reported as
 * false.
 */
using System.Windows.Forms;
using System;
using System.Linq;
using System.Text;

namespace SynoTec
{
    class ChangeNotificationIconCommand : Command
    {
    	public String after(String input, String pos)
        {
            int posValue = input.IndexOf(pos);
            if (posValue == -1)
                return "";
            else
                return input.Substring(posValue + pos.Length);
        }
        /// <summary>
        /// Adds nothing to the buffer, so Service.SendCommand would write nothing for this command
        /// and return null.
        /// </summary>
        public override int getCommandBuffer(ref StringBuilder buffer)
        {
            return 0;
        }
        public override bool execute(ref NotifyIcon notifyIcon)
        {
            try
            {
                String path ;
                // getArgumentForIndex throws when Status was never set, and the catch below turns
                // that into false.
                if (getArgumentForIndex("Status").Contains("FilterDisabled"))
                {
                    path = AppDomain.CurrentDomain.BaseDirectory + "Images\\disabled.ico";
                    // Disposing the old icon before loading a new one releases its handle, because
                    // this runs again for every icon-change message.
                    if (notifyIcon.Icon != null)
                        notifyIcon.Icon.Dispose();
                    notifyIcon.Icon = null;
                    notifyIcon.Icon = new System.Drawing.Icon(path);
                    notifyIcon.Visible = true;
                    notifyIcon.Text = "Valtedor Filter Disabled";
                    return false;
                }
                path = AppDomain.CurrentDomain.BaseDirectory + "Images\\active.ico";
                if (notifyIcon.Icon != null)
                    notifyIcon.Icon.Dispose();
                notifyIcon.Icon = null;
                notifyIcon.Icon = new System.Drawing.Icon(path);
                notifyIcon.Visible = true;
                notifyIcon.Text = "Valtedor Filter Enabled with " + getArgumentForIndex("Status");
                // True means the filter is active, false means it is disabled or the update
                // failed.
                return true;
            }
            catch (Exception e)
            {
            }
            return false;
        }
    }



}
