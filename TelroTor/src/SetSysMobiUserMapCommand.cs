/*
 * Sends the SET_USER_MAP code, a semicolon, the UserMap argument as given and one more semicolon.
 * A map that ends in its own semicolon therefore yields two in a row.
 */
using System.Text;

namespace TelroTor
{
    class SetSysMobiUserMapCommand : Command
    {
        public override int getCommandBuffer(ref StringBuilder buffer)
        {
            buffer.Append(((int)COMMAND.SET_USER_MAP).ToString());
            buffer.Append(";");
            buffer.Append(getArgumentForIndex("UserMap"));
            buffer.Append(";");
            return 0;
        }

        public override CommandResponse execute()
        {
            return Service.Instance.SendCommand(this);
        }
    }
}
