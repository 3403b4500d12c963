/*
 * Builds the allow-executable request and sends itself through the shared Service instance. The
 * request is the ALLOW_EXE code, then the User, UserSid and AllowList arguments, each followed by
 * a semicolon.
 */
using System.Text;

namespace TelroTor
{
    class AllowExeCommand : Command
    {
        public override int getCommandBuffer(ref StringBuilder buffer)
        {
            buffer.Append(((int)COMMAND.ALLOW_EXE).ToString());
            buffer.Append(";");
            buffer.Append(getArgumentForIndex("User"));
            buffer.Append(";");
            buffer.Append(getArgumentForIndex("UserSid"));
            buffer.Append(";");
            buffer.Append(getArgumentForIndex("AllowList"));
            buffer.Append(";");
            return 0;
        }

        public override CommandResponse execute()
        {
            return Service.Instance.SendCommand(this);
        }
    }
}
