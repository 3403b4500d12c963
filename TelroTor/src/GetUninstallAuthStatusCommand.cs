/*
 * Asks for the uninstall authorisation status. The request is just the GET_UNINSTALL_AUTH_STATUS
 * code and a semicolon, sent through the shared Service instance.
 */
using System.Text;

namespace TelroTor
{
    class GetUninstallAuthStatusCommand : Command
    {
        public override int getCommandBuffer(ref StringBuilder buffer)
        {
            buffer.Append(((int)COMMAND.GET_UNINSTALL_AUTH_STATUS).ToString());
            buffer.Append(";");
            return 0;
        }

        public override CommandResponse execute()
        {
            return Service.Instance.SendCommand(this);
        }
    }
}
