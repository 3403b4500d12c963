/*
 * Sends TelroTor's commands as its pages do, through its Service and Pipe to the FilterService in
 * the StandIn fixture, and checks each reply's status and fields. The constructor resets the
 * sample data, so every test starts with no one signed in. The helpers build a sign-in, read one
 * field of a reply that must succeed, or return a profile save's raw response. Saves and device
 * registrations only succeed after a sign-in in the same test.
 */
using System;
using TelroTor;
using Xunit;

namespace Valtedor.Tests
{
    /// <summary>
    /// TelroTor's commands as its pages send them, through Service and Pipe to the stand-in.
    /// </summary>
    [Collection("stand-in service")]
    public class ServiceJobTests
    {
        /// <summary>
        /// Kept so that tests can reload the data with text replacements or stop and restart the
        /// service.
        /// </summary>
        private readonly StandIn standIn;

        public ServiceJobTests(StandIn standIn)
        {
            this.standIn = standIn;
            standIn.Reset();
        }

        /// <summary>
        /// By default the command argument is "0" and the device is empty, which is a plain
        /// sign-in; the device tests pass "1" or "2" with a device id.
        /// </summary>
        private static CommandResponse signIn(string password, string command = "0", string device = "")
        {
            AuthenticationCommand authenticationCommand = new AuthenticationCommand();
            authenticationCommand.setArgument("UserName", "parent@example.com");
            authenticationCommand.setArgument("Password", password);
            authenticationCommand.setArgument("S3", device);
            authenticationCommand.setArgument("Command", command);
            return authenticationCommand.execute();
        }

        /// <summary>
        /// The status is asserted before the field is read, so a refused command fails the test
        /// here and not later at a field comparison.
        /// </summary>
        private static string reply(Command command, string field)
        {
            CommandResponse response = command.execute();
            Assert.Equal(1, response.getStatus());
            return response.getArgumentForIndex(field);
        }

        /// <summary>
        /// Returns the response without asserting, so a test can check either a success or a
        /// refusal.
        /// </summary>
        private static CommandResponse saveProfile(string userMap)
        {
            SetSysMobiUserMapCommand command = new SetSysMobiUserMapCommand();
            command.setArgument("UserMap", userMap);
            return command.execute();
        }

        [Fact]
        public void SignInSucceedsOnlyWithTheAccountsPassword()
        {
            CommandResponse wrong = signIn("wrong");
            Assert.Equal(0, wrong.getStatus());
            Assert.Equal("Invalid UserName or Password", wrong.getArgumentForIndex("Status"));
            Assert.Equal(1, signIn("secret").getStatus());
        }

        [Fact]
        public void ChildrenAndUserMapComeAsTheRecordsLoginParses()
        {
            // Each record is comma-separated and ends with a semicolon, the last one included.
            Assert.Equal("1,Teen,Sam;2,Kid,Mia;", reply(new ChildListCommand(), "ChildList"));
            Assert.Equal("S-1-5-21-1001,1;", reply(new GetSysMobiUserMapCommand(), "UserMap"));
        }

        [Fact]
        public void SavedProfileIsReadBackAndChildZeroRemovesIt()
        {
            signIn("secret");
            // The space after the comma is accepted, but the map is read back without it.
            Assert.Equal(1, saveProfile("S-1-5-21-1002, 2;").getStatus());
            Assert.Equal(1, saveProfile("S-1-5-21-1001, 0;").getStatus());
            // Starting from 1001→1, saving 1002→2 and then 1001→0 removes the first mapping, which
            // leaves only "S-1-5-21-1002,2;".
            Assert.Equal("S-1-5-21-1002,2;", reply(new GetSysMobiUserMapCommand(), "UserMap"));
            Assert.Equal(1, saveProfile("S-1-5-21-1002, 0;").getStatus());
            // Once no mapping is left, the map is reported as "Disabled" and not as an empty
            // string.
            Assert.Equal("Disabled", reply(new GetSysMobiUserMapCommand(), "UserMap"));
        }

        [Fact]
        public void SaveWithoutTheSignInsNumberIsRefused()
        {
            // Reset leaves no one signed in, so this save is refused and the map keeps its sample
            // value.
            CommandResponse response = saveProfile("S-1-5-21-1002, 2;");
            Assert.Equal(0, response.getStatus());
            Assert.NotEqual("Success", response.getArgumentForIndex("Status"));
            Assert.Equal("S-1-5-21-1001,1;", reply(new GetSysMobiUserMapCommand(), "UserMap"));
        }

        [Fact]
        public void BlockedProgramsAreStoredReadBackAndCleared()
        {
            GetBlockedExeListCommand read = new GetBlockedExeListCommand();
            read.setArgument("User", "alice");
            // An empty list comes back as "NIL"; the same command object is executed again below
            // after each change.
            Assert.Equal("NIL", reply(read, "BlockedExeList"));
            signIn("secret");
            BlockExeCommand block = new BlockExeCommand();
            block.setArgument("User", "alice");
            block.setArgument("UserSid", "S-1-5-21-1001");
            block.setArgument("BlackList", @"C:\Games\a.exe,C:\Games\b.exe");
            Assert.Equal(1, block.execute().getStatus());
            Assert.Equal(@"C:\Games\a.exe,C:\Games\b.exe", reply(read, "BlockedExeList"));
            AllowExeCommand allow = new AllowExeCommand();
            allow.setArgument("User", "alice");
            allow.setArgument("UserSid", "S-1-5-21-1001");
            // "Clear" empties the whole list, so the read below gives "NIL" again.
            allow.setArgument("AllowList", "Clear");
            Assert.Equal(1, allow.execute().getStatus());
            Assert.Equal("NIL", reply(read, "BlockedExeList"));
        }

        [Fact]
        public void AccountWithRoomRegistersThisPc()
        {
            Assert.Equal("NIL", reply(new GetDeviceListCommand(), "DeviceList"));
            Assert.Equal(1, signIn("secret", "1").getStatus());
            // Full now, but this PC is one of its devices.
            Assert.Equal("NIL", reply(new GetDeviceListCommand(), "DeviceList"));
        }

        [Fact]
        public void FullAccountListsItsDevicesAndOnlyAReplaceRegisters()
        {
            // Each pair replaces a text in the sample data; after this one the account lists one
            // device, and a command "1" sign-in is refused with a status that contains "limit".
            standIn.Reset("secret;2", "secret;1");
            Assert.Equal("d-1001,Kitchen PC,Windows;", reply(new GetDeviceListCommand(), "DeviceList"));
            CommandResponse register = signIn("secret", "1");
            Assert.Equal(0, register.getStatus());
            Assert.Contains("limit", register.getArgumentForIndex("Status"));
            // A command "2" sign-in succeeds only with a device id that the account lists, and
            // afterwards the device list is empty again.
            Assert.Equal(0, signIn("secret", "2", "d-9999").getStatus());
            Assert.Equal(1, signIn("secret", "2", "d-1001").getStatus());
            Assert.Equal("NIL", reply(new GetDeviceListCommand(), "DeviceList"));
        }

        [Fact]
        public void UninstallIsAuthorisedOnlyWhenTheServiceSaysPassed()
        {
            Assert.Equal("FAILED", reply(new GetUninstallAuthStatusCommand(), "Status"));
            // The replacement changes the stored status, which the command then reports unchanged.
            standIn.Reset("uninstall=FAILED", "uninstall=PASSED");
            Assert.Equal("PASSED", reply(new GetUninstallAuthStatusCommand(), "Status"));
        }

        [Fact]
        public void VersionComesAsNumberAndText()
        {
            // The number and the dotted text come in one field, separated by a semicolon.
            Assert.Equal("30144;3.0.144", reply(new GetVersionCommand(), "VersionInfo"));
        }

        [Fact]
        public void WindowsUsersComeAsNameTypeSid()
        {
            Assert.Equal("alice,Standard User,S-1-5-21-1001;bob,Admin User,S-1-5-21-1002;", reply(new GetWindowsUsersCommand(), "UsersList"));
        }

        [Fact]
        public void NoServiceGivesAConnectionError()
        {
            // Restarting in finally keeps the service running for the later tests in the
            // collection, even if an assertion fails.
            standIn.Service.Stop();
            try
            {
                CommandResponse response = new ChildListCommand().execute();
                Assert.Equal(ResponseStatus.COMMAND_FAILED, response.responseStatus);
                Assert.Equal("Connection Error.! Try Again.!", response.getArgumentForIndex("Status"));
            }
            finally
            {
                standIn.Service.Start();
            }
        }
    }
}
