/*
 * Asks the service for update information by sending only the command code and ";" through the
 * shared Service instance.
 */
using System.Text; 

namespace TelroTor
{
    class GetUpdateInfoCommand : Command
    {
        public override int getCommandBuffer(ref StringBuilder buffer)
        {
            buffer.Append(((int)COMMAND.GET_UPDATE_INFO).ToString());
            buffer.Append(";");
            return 0;
        }

        public override CommandResponse execute()
        {
            return Service.Instance.SendCommand(this);
        }
    }
}
