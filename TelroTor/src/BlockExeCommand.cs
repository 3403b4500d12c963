/*
 * Builds an executable-blocking request from the User, UserSid and BlackList arguments and sends
 * it through the Service singleton.
 */
using System.Linq;
using System.Text;

namespace TelroTor
{
    class BlockExeCommand : Command
    {
        /// <summary>
        /// Output reads "&lt;BLOCK_EXE code&gt;;&lt;User&gt;;&lt;UserSid&gt;;&lt;BlackList&gt;;". A
        /// missing argument throws KeyNotFoundException from getArgumentForIndex.
        /// </summary>
        public override int getCommandBuffer(ref StringBuilder buffer)
        {
            buffer.Append(((int)COMMAND.BLOCK_EXE).ToString());
            buffer.Append(";");
            buffer.Append(getArgumentForIndex("User"));
            buffer.Append(";");
            buffer.Append(getArgumentForIndex("UserSid"));
            buffer.Append(";");
            buffer.Append(getArgumentForIndex("BlackList"));
            buffer.Append(";");
            return 0;
        }

        public override CommandResponse execute()
        {
            return Service.Instance.SendCommand(this);
        }
    }
}
