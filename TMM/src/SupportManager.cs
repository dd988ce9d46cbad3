/*
 * Prepares a support e-mail. The platform service is asked for the Catalyst service log and calls
 * Continue back with its path or null. Continue writes a body with device, account, OS and app
 * version details, zips the app logs, the Catalyst files and the TPSDK log directory into one
 * archive in the storage location, and sends the mail through the messaging plugin. The archive is
 * attached only if compression reports success, and nothing is sent when the device cannot send
 * e-mail.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Plugin.Messaging;
using Xamarin.Forms;

namespace TMM {
	public class SupportManager {
		private const string TMMLOG = "TMM_Log.txt";
		private const string TMMLOGOLD = "TMM_Log.old.txt";
		private const string ZIP = "EmailSupportData.zip";

		private const string DIAGNOSTICS = "Catalyst/diagnostics.log";
		private const string DIAGS = "Catalyst/st_diags.txt";
		private const string SERVICE = "Catalyst/CatalystService.log";
		private const string TESTPROP = "Catalyst/test.prop";


		private const string SUPPORTADDRESS = "catalyst_support@vendor.example";

		public void EmailSupport() {
			DependencyService.Get<IOsSpecific>().GetCatalystServiceLogfile(Continue);
		}

		private void Continue(string catalystFilename) {
			ApplicationModel appModel = DependencyService.Get<ApplicationModel>();

			string messageText = "Hi Fieldpoint Support,";
			messageText += "\n\n";
			messageText += "Can you please help me with ... ... ... ";
			messageText += "\n\n";

			messageText += "My system details are:";
			messageText += "\n";
			messageText += "   Device: " + appModel.DeviceName + "\n";
			messageText += "   ID: " + appModel.DeviceSerial + "\n";
			// Account name and ID lines are added only when there is a current user account.
			if (appModel.CurrentUserAccount != null) {
				messageText += "   Account: " + appModel.CurrentUserAccount.AccountName + "\n";
				messageText += "   Fieldpoint ID: " + appModel.CurrentUserAccount.AccountTID + "\n";
			}

			IOsSpecific osServices = DependencyService.Get<IOsSpecific>();
			messageText += "   " + osServices.OSVersion + "\n";

			messageText += "   TMM version: " + appModel.AppVersion;
			messageText += "\n\n";

			messageText += "My issue is ... ... ... ";

			string location = osServices.StorageLocation;
			List<FileInfo> files = new List<FileInfo> {
				new FileInfo(Path.Combine(location, TMMLOG)),
				new FileInfo(Path.Combine(location, TMMLOGOLD))
			};

			// Without a path from the platform, four Catalyst files are looked up in a Catalyst
			// folder four directories above the storage location.
			if (catalystFilename != null) {
				files.Add(new FileInfo(catalystFilename));
			} else {
				files.Add(new FileInfo(Path.Combine(location, @"../../../../Catalyst/diagnostics.log")));
				files.Add(new FileInfo(Path.Combine(location, @"../../../../Catalyst/st_diags.txt")));
				files.Add(new FileInfo(Path.Combine(location, @"../../../../Catalyst/CatalystService.log")));
				files.Add(new FileInfo(Path.Combine(location, @"../../../../Catalyst/test.prop")));
			}


			// Every file in the TPSDK log directory is added to the archive.
			foreach (var csFile in Directory.GetFiles(AndroidTPSDKHelper.GetTpsdkLogFilePath())) {
				files.Add(new FileInfo(csFile));
			}

			// Filename of zip	
			string zipFilename = Path.Combine(location, ZIP);
			var zipped = new FileInfo(zipFilename);

			var compress = new Compress(files, zipped);

			// Create zip from files
			bool ok = compress.Zip();

			// Send as email
			var email = CrossMessaging.Current.EmailMessenger;
			if (email.CanSendEmail) {
				// Use EmailBuilder fluent interface to construct the e-mail with the zipped data attached.
				var builder = new EmailMessageBuilder()
					.To(SUPPORTADDRESS)
					.Subject("Question about Fieldpoint Mobile Manager and / or Catalyst")
					.Body(messageText);

				// Attach the compressed files
				if (ok) {
					// The archive goes from the storage location under the fixed zip name, with
					// "zip" as its type.
					builder = builder.WithAttachment(zipFilename, "zip");
				}

				// Now send the e-mail
				var message = builder.Build();
				email.SendEmail(message);
			}
		}
	}
}
