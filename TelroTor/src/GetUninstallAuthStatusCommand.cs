using System.Text;

namespace TelroTor
{
    class GetUninstallAuthStatusCommand : Command
    {
        public override int getCommandBuffer(ref StringBuilder buffer)
        {
            buffer.Append(((int)COMMAND.SAVE_CONFIG).ToString());
            buffer.Append(";");
            return 0;
        }

        public override CommandResponse execute()
        {
            Service service = Service.Instance;
            return service.SendCommand(this);
        }
    }
}
