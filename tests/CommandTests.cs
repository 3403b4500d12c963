/*
 * Each test fills a command's arguments, renders its text through the buffer helper and compares
 * it with the exact expected string, so a change in field order or separators fails here. The last
 * test passes GetResponse a request that is only a command code and checks the status of the
 * response it returns.
 */
using System.Text;
using TelroTor;
using Xunit;

namespace Valtedor.Tests
{
    /// <summary>
    /// The request texts the service parses, and a reply that carries no status.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// Returns whatever getCommandBuffer appended to an empty builder and ignores its int
        /// result.
        /// </summary>
        private static string buffer(Command command)
        {
            StringBuilder buffer = new StringBuilder();
            command.getCommandBuffer(ref buffer);
            return buffer.ToString();
        }

        [Fact]
        public void SignInRequestCarriesNameAndPasswordBeforeDeviceAndCommand()
        {
            AuthenticationCommand command = new AuthenticationCommand();
            command.setArgument("UserName", "user");
            command.setArgument("Password", "pw");
            // An empty S3 still yields its own field, which is why the expected text has two
            // semicolons in a row.
            command.setArgument("S3", "");
            command.setArgument("Command", "0");
            Assert.Equal("2;user;pw;;0;", buffer(command));
        }

        [Fact]
        public void SetUserMapRequestStartsWithItsCode()
        {
            SetSysMobiUserMapCommand command = new SetSysMobiUserMapCommand();
            command.setArgument("UserMap", "S-1-5-21-1001, 3;");
            Assert.Equal("259;S-1-5-21-1001, 3;;", buffer(command));
        }

        [Fact]
        public void AllowRequestCarriesUserSidAndList()
        {
            AllowExeCommand command = new AllowExeCommand();
            command.setArgument("User", "alice");
            command.setArgument("UserSid", "S-1-5-21-1001");
            command.setArgument("AllowList", "Clear");
            Assert.Equal("514;alice;S-1-5-21-1001;Clear;", buffer(command));
        }

        [Fact]
        public void ReplyWithoutStatusReadsAsFailed()
        {
            CommandResponse response = Service.Instance.GetResponse(((int)COMMAND.APP_EVENT_START).ToString());
            Assert.Equal((int)ResponseStatus.COMMAND_FAILED, response.getStatus());
        }
    }
}
