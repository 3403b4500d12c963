/*
 * Builds a set-version command as the SET_VERSION code followed by the V1, V2 and V3 arguments,
 * each ending in ";", and sends it through Service.Instance.
 */
using System.Linq;
using System.Text;

namespace TelroTor
{
    class SetversionCommand : Command
    {
        public override int getCommandBuffer(ref StringBuilder buffer)
        {
            buffer.Append(((int)COMMAND.SET_VERSION).ToString());
            buffer.Append(";");
            buffer.Append(getArgumentForIndex("V1"));
            buffer.Append(";");
            buffer.Append(getArgumentForIndex("V2"));
            buffer.Append(";");
            buffer.Append(getArgumentForIndex("V3"));
            buffer.Append(";");

            // Always returns 0 once the fields are appended.
            return 0;
        }

        public override CommandResponse execute()
        {
            return Service.Instance.SendCommand(this);
        }
    }
}
