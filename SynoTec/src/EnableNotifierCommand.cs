/*
 * Defines the numeric message types used on the pipes and the command that registers this user
 * with the service. The command sends the user name and pipe name, then sets the tray icon from
 * the service's reply.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SynoTec
{
    /// <summary>
    /// Hex values as sent in decimal text: 0x300 = 768, 0x400 = 1024, 0x401 = 1025.
    /// </summary>
    enum ValtedorReadCommand
    {
        NOTIFIER_ENABLE_CMD =0x300,
        NOTIFIER_SHOW_NOTIFICATION_CMD=0x400,
        NOTIFIER_CHANGE_ICON_CMD =0x401
    }
    class EnableNotifierCommand : Command
    {
        /// <summary>
        /// For user user1 the buffer becomes "768;user1;user1_pipe;". The returned 0 is passed on
        /// by SendCommand as the size argument of Pipe.write.
        /// </summary>
        public override int getCommandBuffer(ref StringBuilder buffer)
        {
            buffer.Append(((int)ValtedorReadCommand.NOTIFIER_ENABLE_CMD).ToString());
            buffer.Append(";");
            buffer.Append(getArgumentForIndex("User"));
            buffer.Append(";");
            buffer.Append(getArgumentForIndex("PipeName"));
            buffer.Append(";");
            return 0;
        }
        public override bool execute(ref NotifyIcon notifyIcon)
        {
            try
            {
                // Returns null when the write or the reply read fails. Calling Equals on null then
                // throws, the catch returns false, and the icon keeps its earlier disabled state.
                String response = Service.Instance.SendCommand(this);
                String path;
                if (response.Equals("FilterDisabled"))
                {
                    path = AppDomain.CurrentDomain.BaseDirectory + "Images\\disabled.ico";
                    notifyIcon.Icon = null;
                    notifyIcon.Icon = new System.Drawing.Icon(path);
                    notifyIcon.Visible = true;
                    notifyIcon.Text = "Valtedor Filter Disabled";
                    return false;
                }
                path = AppDomain.CurrentDomain.BaseDirectory + "Images\\active.ico";
                notifyIcon.Icon = null; 
                notifyIcon.Icon = new System.Drawing.Icon(path);
                notifyIcon.Visible = true;
                // Any reply other than FilterDisabled counts as enabled, and the reply text
                // becomes part of the tooltip.
                notifyIcon.Text = "Valtedor Filter Enabled with " + response;
                return true;
            }
            catch (Exception)
                {
                }
            return false;
        }    
    }
}
