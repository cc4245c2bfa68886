/*
 * Sends a fixed test email through Utils.SendEmail and logs how many attachments it carried. The
 * first argument lists the addresses. Any further arguments are passed on as attachments, or null
 * when there are none.
 */
using Sage.ObjectStore;
using System;
using System.Linq;

namespace Draroro.Sage200.Coordinators
{
    public class EmailTester:ConsoleFunction
    {
        public override void Start(string[] Arguments)
        {
            if (Arguments == null || Arguments.Length == 0) throw new System.Data.DataException("must provide an email address or a comma seperated list of email addresses as the first parameter");
            // Both commas and semicolons separate addresses, and empty entries are dropped. For
            // example, "one,;two" yields two addresses.
            var addresses = Arguments[0].Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            var attachments = Arguments.Skip(1).ToArray();
            Utils.SendEmail(addresses, "This is an Email test, please ignore", "This is an Email test, if you receive this email, the Draroro.Sage200.Coordinators.EmailQueueProcessor class is working correctly", attachments.Length == 0 ? null : attachments);
            Log.Info(string.Format("Test email sent to address {0} with {1} attachments",Arguments[0],attachments.Length));
        }
    }
}
