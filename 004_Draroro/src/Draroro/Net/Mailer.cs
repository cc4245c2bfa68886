/*
 * Sends an email through GraphMailer when the settings enable OAuth and the email names no server
 * of its own, and over SMTP otherwise. For SMTP, Send builds a MailMessage with the settings'
 * sender, then recipients, subject, body, embedded images and attachments. A server given on the
 * email overrides the stored settings for the connection, credentials and sender address. The
 * stored settings must be present whenever the email has no server.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Draroro;

namespace Draroro
{
	/// <summary>
	/// Easy mail sending
	/// </summary>
	public class Mailer
	{
		/// <summary>
		/// Stays null after the parameterless constructor, so only emails that carry their own
		/// Server can be sent over SMTP.
		/// </summary>
		private MailerSettings settings = null;

		public Mailer()
		{
		}

		public Mailer( MailerSettings Settings )
		{
			settings = Settings;
		}

		public static void SendMessage( MailerSettings Settings, Email Email )
		{
			new Mailer( Settings ).Send( Email );
		}

		public Mailer( string Server, string Sender, string Username, string Password )
		{
			settings = new MailerSettings();
			settings.MailServer = Server;
			settings.MailSender = Sender;
			settings.MailUsername = Username;
			settings.MailPassword = Password;
		}

		public void Send( Email Email )
		{
			// If we're using the Microsoft Graph, send that way
			if ( string.IsNullOrEmpty( Email.Server ) && settings != null && settings.UseOAuth )
			{
				GraphMailer.Send( settings, Email );
				return;
			}

			// Sets the protocol for the whole process, not just this message.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

			using ( var message = new MailMessage() )
			{
				if ( settings != null )
				{
					message.From = new MailAddress( settings.MailSender );
					message.Sender = new MailAddress( settings.MailSender );
				}

				// Recipients:
				foreach ( var recipient in Email.Recipients )
				{
					// Null or empty entries are skipped, while a malformed address makes
					// MailAddress throw.
					if ( !string.IsNullOrEmpty( recipient ) )
						message.To.Add( new MailAddress( recipient ) );
				}
				if ( Email.CCRecipients != null )
				{
					foreach ( var recipient in Email.CCRecipients )
					{
						if ( !string.IsNullOrEmpty( recipient ) )
							message.CC.Add( new MailAddress( recipient ) );
					}
				}
				if ( Email.BCCRecipients != null )
				{
					foreach ( var recipient in Email.BCCRecipients )
					{
						if ( !string.IsNullOrEmpty( recipient ) )
							message.Bcc.Add( new MailAddress( recipient ) );
					}
				}


				message.Subject = Email.Subject;
				message.IsBodyHtml = true;

				// A null array makes the comparison false, so both null and empty image lists use
				// the plain body.
				if ( Email.EmbeddedImages?.Length > 0 )
				{
					message.AlternateViews.Add( GetAlternateView( Email ) );
				}
				else
				{
					// CRLF is replaced first, and the second Replace covers the platform newline,
					// for example "\n" on Linux.
					message.Body = Email.Body.Replace( "\r\n", "<br />" ).Replace( System.Environment.NewLine, "<br />" );
				}

				if ( Email.Attachments != null )
				{
					foreach ( string file in Email.Attachments )
					{
						// Paths that do not exist are skipped without error.
						if ( File.Exists( file ) )
						{
							message.Attachments.Add( GetAttachmentFromLockedFile( file ) );
						}
					}
				}

				SmtpClient smtp = null;

				if ( !string.IsNullOrEmpty( Email.Server ) )
				{
					smtp = new SmtpClient( Email.Server );
					smtp.UseDefaultCredentials = false;
					smtp.Credentials = new System.Net.NetworkCredential( Email.Username, Email.Password );
					smtp.EnableSsl = Email.SSL;
					smtp.Port = Email.Port;
					// When the email has its own server, its Username replaces the settings'
					// sender as both Sender and From.
					message.Sender = new MailAddress( Email.Username );
					message.From = new MailAddress( Email.Username );
				}
				else
				{
					smtp = new SmtpClient( settings.MailServer );
					smtp.UseDefaultCredentials = false;
					smtp.Credentials = new System.Net.NetworkCredential( settings.MailUsername, settings.MailPassword );
					smtp.EnableSsl = settings.SSL;
					smtp.Port = settings.MailPort;
				}

				// Assigned globally, so this check applies to every later TLS connection in the
				// process.
				ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback( ( s, certificate, chain, sslPolicyErrors ) => sslPolicyErrors == SslPolicyErrors.None );
				smtp.Send( message );
			}
		}

		private static System.Net.Mail.Attachment GetAttachmentFromLockedFile( string file )
		{
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			// Sharing ReadWrite and Delete lets this open a file another process still holds open
			// for writing.
			using ( FileStream fileStream = new FileStream( file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite | System.IO.FileShare.Delete ) )
			{
				fileStream.CopyTo( stream );
			}
			// Rewinds the copied stream so the attachment is read from its first byte.
			stream.Position = 0;

			return new System.Net.Mail.Attachment( stream, System.IO.Path.GetFileName( file ) );
		}

		private System.Net.Mail.AlternateView GetAlternateView( Email Email )
		{
			string htmlBody = Email.Body;
			List<System.Net.Mail.LinkedResource> linkedResources = new List<System.Net.Mail.LinkedResource>();

			foreach ( var image in Email.EmbeddedImages )
			{
				var linkedResource = new System.Net.Mail.LinkedResource( image );
				// A fresh GUID gives each image a unique content id.
				linkedResource.ContentId = Guid.NewGuid().ToString();
				linkedResources.Add( linkedResource );
				// Every occurrence of the image's file name in the body becomes an img tag;
				// "logo.png" turns into <img src='cid:…'/> pointing at the resource.
				htmlBody = htmlBody.Replace( System.IO.Path.GetFileName( image ), string.Format( "<img src='cid:{0}'/>", linkedResource.ContentId ) );
			}

			var view = System.Net.Mail.AlternateView.CreateAlternateViewFromString( htmlBody, null, "text/html" );

			foreach ( var linkedResource in linkedResources )
			{
				view.LinkedResources.Add( linkedResource );
			}

			return view;
		}

	}
}
