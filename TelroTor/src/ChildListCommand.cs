/*
 * Builds the child-list request as its command code followed by ';', and sends it through the
 * shared Service instance to obtain the reply.
 */
namespace TelroTor
{
    using System.Text;

    class ChildListCommand : Command
    {
        public override int getCommandBuffer(ref StringBuilder buffer)
        {
            buffer.Append(((int)COMMAND.GET_CHILD_LIST).ToString());
            buffer.Append(";");
            return 0;
        }

        public override CommandResponse execute()
        {
            return Service.Instance.SendCommand(this);
        }
    }
}
