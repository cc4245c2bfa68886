/*
 * Logs out Sage user sessions from a console command. The first argument selects ALL for every
 * session or SESSIONS for only disconnected ones. Start throws an ApplicationException before any
 * work when that argument is missing or is neither word. ClearDisconnectedLogins refreshes the
 * login details, fetches the user login of each matching session and logs it out. Errors are
 * written to the log instead of being thrown.
 */
using Sage.Accounting.Security;
using System;
using System.Windows.Forms;

namespace Draroro.Sage200.Coordinators
{
    public class ClearDisconnectedLoginsCoordinator : ConsoleFunction
    {
        public override void Start(string[] Arguments)
        {
            if (Arguments.Length == 0)
            {
                throw new ApplicationException("No action defined. Valid commands ALL and SESSIONS");
            }

            // The argument is upper-cased first, so "all" and "All" both match ALL.
            var all = Arguments[0].ToUpper() == "ALL";
            var session = Arguments[0].ToUpper() == "SESSIONS";

            if (!all && !session)
            {
                throw new ApplicationException("No action defined. Valid commands ALL and SESSIONS");
            }

            ClearDisconnectedLogins(all);
        }

        public static void ClearDisconnectedLogins(bool All)
        {
            try
            {
                    var loginDetailsCoordinator = UserLoginDetailsCoordinatorFactory.Factory.CreateNew();
                    loginDetailsCoordinator.Refresh();

                    if (loginDetailsCoordinator.LoginDetails.SessionStatuses.Count > 0)
                    {
                        foreach (UserLoginStatus sessionStatus in loginDetailsCoordinator.LoginDetails.SessionStatuses)
                        {

                            // When All is true, this condition is true for every session, whatever
                            // its status.
                            if (sessionStatus.LoginStatus == Sage.Accounting.UserLoginStatusEnum.Disconnected | All)
                            {
                                var userLogin = UserLoginFactory.Factory.Fetch(sessionStatus.UserLoginID, sessionStatus);
                                // Sessions whose login cannot be fetched are skipped.
                                if (userLogin != null)
                                    LoginCoordinator.LogoutUser(userLogin);
                            }
                        }

                    }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, so later sessions are not logged out.
                Log.Error("Error clearing locks: " + ex.Message);

            }
        }
    }

}
