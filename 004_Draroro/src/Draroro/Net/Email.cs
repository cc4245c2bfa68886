/*
 * Groups Email messages into a list that is sent one message at a time through Mailer.SendMessage
 * with one shared MailerSettings. Also defines the message data those calls receive: connection
 * fields, recipient lists, subject, body, attachments and embedded images.
 */
using System.Collections.Generic;
using System.Net.Mail;

namespace Draroro
{
	public class Emails : System.Collections.Generic.List<Draroro.Email>
	{
		/// <summary>
		/// Null entries are skipped, and every other message gets the same Settings object, in list
		/// order.
		/// </summary>
		public void Send( MailerSettings Settings )
		{
			foreach ( Email e in this )
			{
				if ( e == null )
					continue;

				Mailer.SendMessage( Settings, e );
			}
		}
	}
	public class Email
	{
		public string Server { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string Sender { get; set; }
		public int Port { get; set; }
		public bool SSL { get; set; }

		public string[] Recipients { get; set; }
		public string[] CCRecipients { get; set; }
		public string[] BCCRecipients { get; set; }
		public string Subject { get; set; }
		public string Body { get; set; }
		public string[] Attachments { get; set; }
		public string[] EmbeddedImages { get; set; }


		public Email()
		{}

		/// <summary>
		/// Properties not set here, such as CC, BCC and the connection fields, keep their defaults:
		/// null, or 0 for Port.
		/// </summary>
		public Email( string[] Recipients, string Subject, string Body, string[] Attachments )
		{
			this.Recipients = Recipients;
			this.Subject = Subject;
			this.Body = Body;
			this.Attachments = Attachments;
		}

		/// <summary>
		/// Works like the four-argument constructor but also sets CCRecipients, while BCCRecipients
		/// stays null.
		/// </summary>
		public Email( string[] Recipients, string[] CCRecipients, string Subject, string Body, string[] Attachments )
		{
			this.Recipients = Recipients;
			this.CCRecipients = CCRecipients;
			this.Subject = Subject;
			this.Body = Body;
			this.Attachments = Attachments;
		}

	}
}
