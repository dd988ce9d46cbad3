// Stand-in for Plugin.Messaging: e-mail only; a mail is handed to MailApp (the device's mail app), and without one none can be sent.
using System;
using System.Collections.Generic;

namespace Plugin.Messaging
{
	public interface IMessaging
	{
		IEmailTask EmailMessenger { get; }
	}

	public interface IEmailTask
	{
		bool CanSendEmail { get; }

		void SendEmail(IEmailMessage email);
	}

	public interface IEmailMessage
	{
		List<string> Recipients { get; }

		string Subject { get; }

		string Message { get; }

		// Path and content type of each attached file.
		List<Tuple<string, string>> Attachments { get; }
	}

	public static class CrossMessaging
	{
		public static IMessaging Current { get; } = new Messaging();
	}

	public class Messaging : IMessaging
	{
		public IEmailTask EmailMessenger { get; } = new EmailTask();
	}

	public class EmailTask : IEmailTask
	{
		// Set by the device when it has an app that takes e-mails.
		public static Action<IEmailMessage> MailApp { get; set; }

		public bool CanSendEmail => MailApp != null;

		public void SendEmail(IEmailMessage email)
		{
			MailApp?.Invoke(email);
		}
	}

	public class EmailMessage : IEmailMessage
	{
		public List<string> Recipients { get; } = new List<string>();

		public string Subject { get; set; }

		public string Message { get; set; }

		public List<Tuple<string, string>> Attachments { get; } = new List<Tuple<string, string>>();
	}

	public class EmailMessageBuilder
	{
		readonly EmailMessage message = new EmailMessage();

		public EmailMessageBuilder To(string to)
		{
			message.Recipients.Add(to);
			return this;
		}

		public EmailMessageBuilder Subject(string subject)
		{
			message.Subject = subject;
			return this;
		}

		public EmailMessageBuilder Body(string body)
		{
			message.Message = body;
			return this;
		}

		public EmailMessageBuilder WithAttachment(string filePath, string contentType)
		{
			message.Attachments.Add(Tuple.Create(filePath, contentType));
			return this;
		}

		public IEmailMessage Build()
		{
			return message;
		}
	}
}
