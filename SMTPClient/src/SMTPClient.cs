using System;
using System.Net.Mail;
using System.Text;
using System.Threading;

namespace SMTPClient
{
	/// <summary>
	/// This class sends email via SMTP to any address
	/// </summary>
	public class SMTPClient
	{
		#region -------------------------------------------------------- CONSTANTS

		/// <summary>
		/// These CDO configuration keys are not read by the System.Net.Mail code below.
		/// </summary>
		private const string SMTP_SERVER = "http://schemas.microsoft.com/cdo/configuration/smtpserver";
		private const string SMTP_SERVER_PORT = "http://schemas.microsoft.com/cdo/configuration/smtpserverport";
		private const string SEND_USING = "http://schemas.microsoft.com/cdo/configuration/sendusing";
		private const string SMTP_USE_SSL = "http://schemas.microsoft.com/cdo/configuration/smtpusessl";
		private const string SMTP_AUTHENTICATE = "http://schemas.microsoft.com/cdo/configuration/smtpauthenticate";
		private const string SEND_USERNAME = "http://schemas.microsoft.com/cdo/configuration/sendusername";
		private const string SEND_PASSWORD = "http://schemas.microsoft.com/cdo/configuration/sendpassword";

		#endregion CONSTANTS

		#region --------------------------------------------------- MEMBER FIELDS

		private string m_sSMTPHost;
		private int m_iSMTPPort;
		private bool m_bUsesSSL;

		#endregion MEMBER FIELDS

		#region ---------------------------------------------------- CONSTRUCTOR

		/// <summary>
		/// The port is passed through unchecked; SmtpClient rejects values outside 1 to 65535.
		/// </summary>
		public SMTPClient(string sSMTPHost, int iSMTPPort, bool bUsesSSL = false)
		{
			m_sSMTPHost = sSMTPHost;
			m_iSMTPPort = iSMTPPort;
			m_bUsesSSL = bUsesSSL;
		}

		#endregion CONSTRUCTOR

		#region -------------------------------------------------- PUBLIC METHODS

		/// <summary>
		/// Sends an email to a specific SMTP server
		/// </summary>
		/// <param name="sPassword">Password for SMTP account</param>
		/// <param name="sFrom">Email we are sending from</param>
		/// <param name="sTo">Email we are sending to</param>
		/// <param name="sSubject">Subject of email</param>
		/// <param name="sBody">Body of email</param>
		/// <param name="oUserToken">User defined object that is transmitted to the event handler asynchronously</param>
		public void SendEmail(string sPassword, string sFrom, string sTo, string sSubject, string sBody, object oUserToken = null)
		{
			// A job resubmitted at start has no reply address: there is no one to tell.
			if (String.IsNullOrEmpty(sTo))
			{
				return;
			}

			bool bTryAgain = true;
			int iTryCount = 0;

			// At most three attempts: each failure increments iTryCount, so the third failure ends
			// the loop and the exception is swallowed, leaving the caller no sign that sending
			// failed.
			while (bTryAgain && iTryCount < 3)
			{
				// Cleared each pass so a successful Send exits the loop; only the catch sets it
				// back to true.
				bTryAgain = false;

				// Set up the SMTP server and SSL settings
				System.Net.Mail.SmtpClient myClient = new System.Net.Mail.SmtpClient(m_sSMTPHost, m_iSMTPPort);
				myClient.EnableSsl = m_bUsesSSL;

				// Set up the addresses we are going to send from and to
				System.Net.Mail.MailAddress oFrom = new System.Net.Mail.MailAddress(sFrom);
				// MailAddress throws on a malformed address; this happens outside the try, so it
				// reaches the caller immediately without retrying.
				System.Net.Mail.MailAddress oTo = new System.Net.Mail.MailAddress(sTo);

				// Create the message and populate the required fields
				System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage(oFrom, oTo);
				message.IsBodyHtml = false;
				message.Body = sBody;
				message.BodyEncoding = Encoding.UTF8;
				message.Subject = sSubject;
				message.SubjectEncoding = Encoding.UTF8;

				try
				{
					// The sender address doubles as the login user name, so the account name must
					// equal sFrom.
					myClient.Credentials = new System.Net.NetworkCredential(sFrom, sPassword);
					myClient.DeliveryMethod = SmtpDeliveryMethod.Network;

					// Send the email
					myClient.Send(message);
				}
				catch (Exception ex)
				{
					ex.HelpLink = "";
					bTryAgain = true;
					iTryCount++;

					// Wait for one minute to give it a chance to fix a temporary error (mail re-routing, firewall busy, etc.)
					Thread.Sleep(60000);
				}
				finally
				{
					// The message and client are rebuilt every attempt, so disposing here each pass
					// releases them whether Send succeeded or threw.
					message.Dispose();
					myClient.Dispose();
				}
			}
		}

		#endregion PUBLIC METHODS
	}
}
