/*
 * Code-behind for a content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeveloperSettingsView : ContentView
	{
		public DeveloperSettingsView ()
		{
			// Builds the controls declared in the paired XAML markup.
			InitializeComponent ();
		}
	}
}
