using System;
using System.Diagnostics;
using System.Linq;
using Draroro.Sage200.Coordinators;
using Sage.Accounting.Security;
using Xunit;

namespace Draroro.Sage200.Tests
{
    /// <summary>System Manager jobs of the add-on on a stand-in company.</summary>
    public class SystemManagerTests
    {
        [Fact]
        public void Clearing_disconnected_logins_logs_out_only_disconnected_sessions()
        {
            using (new Company())
            {
                Process stopped = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false });
                stopped.WaitForExit();
                new UserLogin { UserName = "gone", MachineName = Environment.MachineName, ProcessID = stopped.Id }.Update();
                new UserLogin { UserName = "here", MachineName = Environment.MachineName, ProcessID = Process.GetCurrentProcess().Id }.Update();

                new ClearDisconnectedLoginsCoordinator().Start(new[] { "sessions" });

                UserLogins left = new UserLogins();
                left.Find();
                Assert.DoesNotContain("gone", left.Cast<UserLogin>().Select(s => s.UserName));
                Assert.Contains("here", left.Cast<UserLogin>().Select(s => s.UserName));
            }
        }

        [Fact]
        public void Clearing_logins_needs_a_known_command()
        {
            using (new Company())
                Assert.Throws<ApplicationException>(() => new ClearDisconnectedLoginsCoordinator().Start(new[] { "SOME" }));
        }
    }
}
