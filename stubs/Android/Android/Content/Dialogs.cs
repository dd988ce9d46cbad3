// Stand-in for Mono.Android: dialog interfaces in Android.Content.
using System;

namespace Android.Content
{
	/// <summary>
	/// Has no Cancel or Dismiss here, unlike Android.
	/// </summary>
	public interface IDialogInterface
	{
	}

	public interface IDialogInterfaceOnCancelListener
	{
		void OnCancel(IDialogInterface dialog);
	}

	public interface IDialogInterfaceOnDismissListener
	{
		void OnDismiss(IDialogInterface dialog);
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; }
	}
}
