// Stand-in for Rg.Plugins.Popup: popup navigation, a plain stack of the open popups, and Popup.Init.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup
{
	public static class Popup
	{
		// Popups are kept by PopupNavigation alone, so there is nothing to set up.
		public static void Init(Context context)
		{
		}
	}
}

namespace Rg.Plugins.Popup.Services
{
	public interface IPopupNavigation
	{
		IReadOnlyList<PopupPage> PopupStack { get; }

		Task PushAsync(PopupPage page, bool animate = true);

		Task PopAsync(bool animate = true);
	}

	public static class PopupNavigation
	{
		public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
	}

	class PopupNavigationImpl : IPopupNavigation
	{
		readonly List<PopupPage> stack = new List<PopupPage>();

		public IReadOnlyList<PopupPage> PopupStack => stack;

		public Task PushAsync(PopupPage page, bool animate = true)
		{
			stack.Add(page);
			page.SendAppearing();
			return Task.CompletedTask;
		}

		public Task PopAsync(bool animate = true)
		{
			if (stack.Count == 0)
				throw new IndexOutOfRangeException("No Page in PopupStack");
			var page = stack[stack.Count - 1];
			stack.RemoveAt(stack.Count - 1);
			page.SendDisappearing();
			return Task.CompletedTask;
		}
	}
}
