// Stand-in for Mono.Android: Android.App.Dialog and AlertDialog - shown dialogs wait in Android.Host.Phone.Dialogs for the person.
using System;
using System.Linq;
using Android.Content;
using Android.Host;

namespace Android.App
{
	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		internal IDialogInterfaceOnCancelListener CancelListener;
		internal IDialogInterfaceOnDismissListener DismissListener;

		public event EventHandler DismissEvent;

		public bool IsShowing { get; private set; }

		public bool CanceledOnTouchOutside { get; private set; }

		public void SetCanceledOnTouchOutside(bool cancel) => CanceledOnTouchOutside = cancel;

		public void Show()
		{
			if (IsShowing)
				return;
			IsShowing = true;
			Phone.Add(Phone.DialogList, this);
		}

		public void Dismiss() => Phone.Send(() =>
		{
			if (!Phone.Remove(Phone.DialogList, this))
				return;
			IsShowing = false;
			DismissEvent?.Invoke(this, EventArgs.Empty);
			DismissListener?.OnDismiss(this);
		});

		// The person presses Back or taps outside the dialog.
		public void Cancel() => Phone.Send(() =>
		{
			if (!IsShowing)
				return;
			CancelListener?.OnCancel(this);
			Dismiss();
		});
	}

	public class AlertDialog : Dialog
	{
		public const int ButtonPositive = -1;
		public const int ButtonNegative = -2;

		public string Title { get; internal set; }

		public string Message { get; internal set; }

		public string[] Items { get; internal set; } = new string[0];

		public string PositiveButton { get; internal set; }

		public string NegativeButton { get; internal set; }

		internal EventHandler<DialogClickEventArgs> ItemHandler, PositiveHandler, NegativeHandler;

		// The person taps a button by its text, or an item of the list; the dialog then closes.
		public void Click(string text)
		{
			if (text == PositiveButton)
				Answer(PositiveHandler, ButtonPositive);
			else if (text == NegativeButton)
				Answer(NegativeHandler, ButtonNegative);
			else if (Items.Contains(text))
				Answer(ItemHandler, Array.IndexOf(Items, text));
			else
				throw new ArgumentException("No button or item '" + text + "' in the dialog");
		}

		void Answer(EventHandler<DialogClickEventArgs> handler, int which) => Phone.Send(() =>
		{
			handler?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
		});

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog = new AlertDialog();

			/// <summary>
			/// The context is ignored in this stub, while Android uses the builder's context for
			/// the dialog's theme and window.
			/// </summary>
			public Builder(Context context)
			{
			}

			Builder Set(Action<AlertDialog> set)
			{
				set(dialog);
				return this;
			}

			public Builder SetTitle(string title) => Set(d => d.Title = title);
			public Builder SetTitle(Java.Lang.ICharSequence title) => SetTitle(title?.ToString());
			public Builder SetMessage(string message) => Set(d => d.Message = message);
			public Builder SetItems(Java.Lang.ICharSequence[] items, EventHandler<DialogClickEventArgs> handler) => Set(d => (d.Items, d.ItemHandler) = (items.Select(i => i.ToString()).ToArray(), handler));
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(d => (d.PositiveButton, d.PositiveHandler) = (text, handler));
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(d => (d.NegativeButton, d.NegativeHandler) = (text, handler));
			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Content.Res.Resources.System.GetString(textId), handler);
			public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener onCancelListener) => Set(d => d.CancelListener = onCancelListener);
			public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener onDismissListener) => Set(d => d.DismissListener = onDismissListener);
			/// <summary>
			/// Each call returns the same dialog in this stub, unlike Android, where every Create
			/// builds a new AlertDialog.
			/// </summary>
			public AlertDialog Create() => dialog;

			public AlertDialog Show()
			{
				dialog.Show();
				return dialog;
			}
		}
	}
}
