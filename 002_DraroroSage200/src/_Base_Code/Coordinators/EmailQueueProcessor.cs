/*
 * Console job that sends queued emails and then deletes old queue entries. ProcessQueue pops
 * entries until none remain, deserialises each from XML and sends it with a mailer built from
 * settings. A failure stores the exception messages on the entry, and the loop goes on to the next
 * pop.
 */
using Sage.ObjectStore;
using System;
using System.Linq;
using System.Text;

namespace Draroro.Sage200.Coordinators
{
    public class EmailQueueProcessor : ConsoleFunction
    {
        public EmailQueueProcessor()
        {
            // Lets the operating system choose the TLS protocol version for the whole process.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.SystemDefault;
        }
        public override void Start(string[] Arguments)
        {
            ProcessQueue();
            ClearOutOldEntries();
        }

        public void ClearOutOldEntries()
        {
            QUAVONEXEmailQueues emailQueues = new QUAVONEXEmailQueues();
            // Selects entries created at or before this moment one month ago; a run at 09:00
            // removes anything created at or before 09:00 on the same day last month.
            emailQueues.Query.Filters.Add(new Filter("Created", Sage.Common.Data.FilterOperator.LessThanOrEqualTo, DateTime.Now.AddMonths(-1)));
            emailQueues.Query.Find();
            emailQueues.Clear();
            emailQueues.Delete();
        }

        public void ProcessQueue()
        {
            var settings = QUAVONEXSettings.Fetch();
            Mailer mailer = new Mailer(settings.GetMailerSettings());

            for (QUAVONEXEmailQueue emailQueue = QUAVONEXEmailQueues.Pop(); emailQueue != null; emailQueue = QUAVONEXEmailQueues.Pop())
            {
                try
                {
                    Email email = XML.Serialisation.XmlDeserializeFromString<Email>(emailQueue.EmailObject);
                    // Joins and re-splits the recipients so that one entry holding several
                    // ';'-separated addresses becomes separate entries and empty ones drop out;
                    // ["A;B", ""] becomes ["A", "B"].
                    email.Recipients = string.Join(";", email.Recipients).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    mailer.Send(email);
                    Log.Info(string.Format("Email sent: \"{0}\" to {1}", email.Subject, string.Join(";", email.Recipients)));
                }
                catch (Exception ex)
                {
                    // Collects the message chain, outer first, joined by ';', giving for example
                    // "Send failed;Timeout". The stored copy is cut by RestrictTo(1000), while the
                    // log gets the full text plus the email XML.
                    StringBuilder sb = new StringBuilder(ex.Message);
                    Exception inner = ex.InnerException;
                    while (inner != null)
                    {
                        sb.Append(";").Append(inner.Message);
                        inner = inner.InnerException;
                    }
                    emailQueue.Message = sb.ToString().RestrictTo(1000);
                    emailQueue.Update();
                    Log.Error(string.Format("{0} - {1}", sb.ToString(), emailQueue.EmailObject));
                }
            }
        }
    }
}
