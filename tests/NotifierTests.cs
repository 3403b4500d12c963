/*
 * Checks the tray notifier's enable and the pushes it receives from the service, running SynoTec's
 * commands against the FilterService that the shared StandIn fixture hosts. Each test gets a fresh
 * icon, sets it up through enable and then reads its Text or the balloon handlers attached to it.
 * The push test depends on order: the notifier's wait must already be running before the profile
 * save, so the icon change and then the balloon come back from two successive
 * GetNotificationCommand calls.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Forms;
using SynoTec;
using Xunit;

namespace Valtedor.Tests
{
    /// <summary>
    /// The notifier's enable and the service's pushes, through SynoTec's Service, Pipe and
    /// commands against the stand-in. NotifyIcon needs a display (xvfb-run).
    /// </summary>
    [Collection("stand-in service")]
    public class NotifierTests : IDisposable
    {
        /// <summary>
        /// Passed by ref to every command's execute, so a command may replace it; Dispose disposes
        /// whatever the field holds at that point.
        /// </summary>
        private NotifyIcon notifyIcon = new NotifyIcon();

        /// <summary>
        /// The pipe SynoTec's own Pipe waits on.
        /// </summary>
        private static readonly string pipeName = WindowsIdentity.GetCurrent().Name.Substring(WindowsIdentity.GetCurrent().Name.LastIndexOf('\\') + 1) + "_pipe";

        public NotifierTests(StandIn standIn)
        {
            // Restores the sample data so that a profile saved by an earlier test does not change
            // the icon text this test expects.
            standIn.Reset();
            // Under Mono "Images\\x.ico" is one file name, beside the base folder that has no
            // trailing separator here: the shipped icons are copied to the paths the code builds.
            foreach (string icon in new[] { "active.ico", "disabled.ico" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", icon), AppDomain.CurrentDomain.BaseDirectory + "Images\\" + icon, true);
        }

        public void Dispose()
        {
            notifyIcon.Dispose();
        }

        /// <summary>
        /// The returned bool is execute's result: the tests show it is true for a user with a
        /// profile and false for one without.
        /// </summary>
        private bool enable(string user)
        {
            EnableNotifierCommand enableNotifierCommand = new EnableNotifierCommand();
            enableNotifierCommand.setArgument("User", user);
            enableNotifierCommand.setArgument("PipeName", pipeName);
            return enableNotifierCommand.execute(ref notifyIcon);
        }

        [Fact]
        public void EnableShowsTheProfileOfAMappedUser()
        {
            Assert.True(enable("alice"));
            Assert.Equal("Valtedor Filter Enabled with Sam", notifyIcon.Text);
        }

        [Fact]
        public void EnableShowsDisabledForAnUnmappedUser()
        {
            Assert.False(enable("bob"));
            Assert.Equal("Valtedor Filter Disabled", notifyIcon.Text);
        }

        /// <summary>
        /// The click handlers on the shared icon's balloons, which NotifyIcon keeps in
        /// Component.Events under a private key (named as in Mono).
        /// </summary>
        private int balloonClickHandlers()
        {
            // The static field holds the key object, so GetValue takes null; Events is a protected
            // instance property of Component, so it needs reflection too.
            object key = typeof(NotifyIcon).GetField("BalloonTipClickedEvent", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            EventHandlerList events = (EventHandlerList)typeof(Component).GetProperty("Events", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(notifyIcon);
            Delegate handlers = events[key];
            // A handler list with nothing under the key gives null, which counts as zero handlers.
            return handlers == null ? 0 : handlers.GetInvocationList().Length;
        }

        private void showBalloon(string title)
        {
            ShowNotificationCommand balloon = new ShowNotificationCommand();
            balloon.setArgument("Title", title);
            balloon.setArgument("Notification", "3.0.144::3.0.145::");
            balloon.execute(ref notifyIcon);
        }

        [Fact]
        public void UpdateBalloonsLeaveOneClickHandlerThatTheNextBalloonRemoves()
        {
            // Enabling first gives the icon the state that the balloons are shown on.
            enable("alice");
            showBalloon("Valtedor Update Available");
            showBalloon("Valtedor Update Available");
            // Two update balloons leave a single handler, so showing one must drop the handler
            // left by the previous one.
            Assert.Equal(1, balloonClickHandlers());
            showBalloon("Valtedor Web Filter");
            Assert.Equal(0, balloonClickHandlers());
        }

        [Fact]
        public void SecondNotifierOfTheSameUserFailsOnItsPipe()
        {
            // The instance must already exist, so the second Service below is refused because the
            // pipe is already taken, and the test expects an IOException.
            Assert.NotNull(SynoTec.Service.Instance);
            Assert.ThrowsAny<IOException>(() => new SynoTec.Service());
        }

        [Fact]
        public void SavedProfileIsPushedAsIconChangeThenBalloon()
        {
            enable("alice");
            // As MainWindow's worker, the notifier already waits when the service pushes.
            Task<Command> iconChange = Task.Run(() => SynoTec.Service.Instance.GetNotificationCommand());
            TelroTor.AuthenticationCommand signIn = new TelroTor.AuthenticationCommand();
            signIn.setArgument("UserName", "parent@example.com");
            signIn.setArgument("Password", "secret");
            signIn.setArgument("S3", "");
            signIn.setArgument("Command", "0");
            // Saving a profile is refused without a sign-in (see ServiceJobTests), so the sign-in
            // has to come first.
            signIn.execute();
            TelroTor.SetSysMobiUserMapCommand save = new TelroTor.SetSysMobiUserMapCommand();
            // Maps the SID to child 2, which the sample child list names Mia, so the pushed icon
            // text names that child.
            save.setArgument("UserMap", "S-1-5-21-1001, 2;");
            Assert.Equal(1, save.execute().getStatus());

            // Result blocks until the waiting task receives the push; the first command pushed is
            // the icon change.
            Assert.IsType<ChangeNotificationIconCommand>(iconChange.Result);
            Assert.True(iconChange.Result.execute(ref notifyIcon));
            Assert.Equal("Valtedor Filter Enabled with Mia", notifyIcon.Text);

            // A second wait returns the balloon, which the service pushes after the icon change.
            Command balloon = SynoTec.Service.Instance.GetNotificationCommand();
            Assert.IsType<ShowNotificationCommand>(balloon);
            Assert.Equal("Valtedor Web Filter", balloon.getArgumentForIndex("Title"));
            Assert.Equal("Web is filtered with Mia", balloon.getArgumentForIndex("Notification"));
        }
    }
}
