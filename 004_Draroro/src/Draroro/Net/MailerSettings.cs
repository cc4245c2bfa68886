/*
 * Holds mail connection settings, including optional OAuth fields, and is marked serializable.
 * Recipients are kept as one delimited string that Recipients splits into an array, and
 * SufficientData reports whether the required fields are set.
 */
using System;

namespace Draroro
{
	[Serializable]
	public class MailerSettings
	{
		/// <summary>
		/// Port defaults to 25 unless a caller assigns another value.
		/// </summary>
		public MailerSettings() { this.MailPort = 25; }

		public string MailServer { get; set; }
		public string MailSender { get; set; }
		public string MailUsername { get; set; }
		public string MailPassword { get; set; }
		public string MailReceipients { get; set; }
		public int MailPort { get; set; }
		public bool SSL { get; set; }

		public bool UseOAuth { get; set; }
		public string OAuthTenantID { get; set; }
		public string OAuthClientID { get; set; }
		public string OAuthClientSecret { get; set; }

		public string[] Recipients
		{
			// Semicolons and commas both separate entries, so "a;b,c" gives three; empty entries
			// are kept and whitespace is not trimmed.
			get { return this.MailReceipients.Split( new char[] { ';', ',' } ); }
		}

		/// <summary>
		/// Check to make sure that the settings has at least server, sender, password, username, and recipients
		/// </summary>
		public bool SufficientData
		{
			get
			{
				// Only null counts as missing, so an empty string passes, and port, SSL and the
				// OAuth fields are not checked.
				bool sufficientData = true;

				if ( this.MailServer == null )
					sufficientData = false;

				if ( this.MailSender == null )
					sufficientData = false;

				if ( this.MailUsername == null )
					sufficientData = false;

				if ( this.MailPassword == null )
					sufficientData = false;

				if ( this.MailReceipients == null )
					sufficientData = false;

				return sufficientData;
			}
		}
	}
}
