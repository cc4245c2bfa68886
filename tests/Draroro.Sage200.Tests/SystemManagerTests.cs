using System;
using System.Linq;
using Draroro.Sage200.Coordinators;
using Sage.Accounting;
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
                new UserLogin { UserName = "gone", LoginStatus = UserLoginStatusEnum.Disconnected }.Update();
                new UserLogin { UserName = "here", LoginStatus = UserLoginStatusEnum.Connected }.Update();

                new ClearDisconnectedLoginsCoordinator().Start(new[] { "sessions" });

                UserLoginStatuses left = new UserLoginStatuses();
                left.Find();
                Assert.Equal(new[] { "here" }, left.Cast<UserLoginStatus>().Select(s => s.UserName));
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
