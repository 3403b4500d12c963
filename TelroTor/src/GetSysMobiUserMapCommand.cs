/*
 * Sends a request made only of the GET_USER_MAP code and a semicolon, with no arguments, through
 * the shared Service instance.
 */
using System.Text;

namespace TelroTor
{
    class GetSysMobiUserMapCommand : Command
    {
        public override int getCommandBuffer(ref StringBuilder buffer)
        {
            buffer.Append(((int)COMMAND.GET_USER_MAP).ToString());
            buffer.Append(";");
            return 0;
        }

        public override CommandResponse execute()
        {
            return Service.Instance.SendCommand(this);
        }
    }
}
