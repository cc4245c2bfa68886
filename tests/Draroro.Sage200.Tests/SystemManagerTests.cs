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
        public void Clearing_active_locks_counts_them_and_fails_without_SQL_Server()
        {
            using (new Company())
            {
                var customer = new Sage.Accounting.SalesLedger.Customer { Reference = "ABC001" };
                customer.Update();
                using (Application.Lock(customer))
                {
                    Assert.Equal(1, ClearActiveLocksCoordinator.ActiveLockCount());
                    Assert.ThrowsAny<InvalidOperationException>(() => ClearActiveLocksCoordinator.ClearActiveLocks());
                    Assert.Equal(1, ClearActiveLocksCoordinator.ActiveLockCount());
                }
                Assert.Equal(0, ClearActiveLocksCoordinator.ActiveLockCount());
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
