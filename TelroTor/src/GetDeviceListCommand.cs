/*
 * Builds a device list request as the command's numeric code followed by ";", which is "519;", and
 * sends itself through the shared Service instance.
 */
using System.Text;

namespace TelroTor
{
    class GetDeviceListCommand : Command
    {
        public override int getCommandBuffer(ref StringBuilder buffer)
        {
            buffer.Append((int)ValtedorReadCommand.UI_GET_DEVICE_LIST_CMD);
            buffer.Append(";");
            return 0;
        }

        public override CommandResponse execute()
        {
            return Service.Instance.SendCommand(this);
        }
        
    }
}
