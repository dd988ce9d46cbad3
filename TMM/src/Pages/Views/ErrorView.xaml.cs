/*
 * Keeps a translated header and message for an error view and raises change notifications so
 * anything bound to them refreshes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ErrorView : ContentView
	{
		private String message;
		private String header;
		public ErrorView(string errorHeader, string errorMessage)
		{
			// Both values are set before InitializeComponent, so the translated text already
			// exists when the XAML loads.
			ErrorHeader = errorHeader;
			ErrorMessage = errorMessage;
			InitializeComponent();
		}

		public String ErrorMessage
		{
			get
			{
				return message;
			}
			set
			{
				// The getter returns this translated text, not the string passed in.
				message = value.Translate();
				OnPropertyChanged("ErrorMessage");
			}
		}
		public String ErrorHeader
		{
			get
			{
				return header;
			}
			set
			{
				header = value.Translate();
				OnPropertyChanged("ErrorHeader");
			}
		}

	}
}
