/*
 * Requests the Windows user list with a text of just the GET_WINDOWS_USERS code and a semicolon,
 * sent through Service.Instance.
 */
namespace TelroTor
{
    using System.Text;

    class GetWindowsUsersCommand : Command
    {
        public override int getCommandBuffer(ref StringBuilder buffer)
        {
            buffer.Append(((int)COMMAND.GET_WINDOWS_USERS).ToString());
            buffer.Append(";");
            return 0;
        }

        public override CommandResponse execute()
        {
            return Service.Instance.SendCommand(this);
        }
    }
}
