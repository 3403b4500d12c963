/*
 * Asks the service for one user's blocked-program list by sending "<code>;<User>;" through the
 * shared Service instance, with User taken from this command's "User" argument.
 */
using System.Text; 

namespace TelroTor
{
    class GetBlockedExeListCommand: Command
    {
        //User
        public override int getCommandBuffer(ref StringBuilder buffer)
        {
            buffer.Append(((int)COMMAND.GET_BLOCKED_EXE).ToString());
            buffer.Append(";");
            buffer.Append(getArgumentForIndex("User"));
            buffer.Append(";");
            return 0;
        }

        public override CommandResponse execute()
        {
            return Service.Instance.SendCommand(this);
        }
    }
}
