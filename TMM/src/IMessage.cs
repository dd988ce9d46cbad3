/*
 * Contract for user messages: toasts, awaitable dialogs, login broadcasts and notifications, plus
 * a check for whether a message box is open.
 */
using System.Threading.Tasks;

namespace TMM
{
	public interface IMessage
	{
		void LongAlert(string message);
		void ShortAlert(string message);
		Task<bool> Confirm(string title, string message);
		Task StickyAlert(string title, string message);
		void UserLoggedIn();
		void UserLoggedOut();

		void UpdateOnDemandNotification(int remainingHours, int remainingMinutes, int remainingSeconds);
		void UpdateExternalReceiverBatteryLowNotification(string receiverName, int batteryLevel);

		bool IsMessageBoxCurrentlyDisplayed();

	}
}
