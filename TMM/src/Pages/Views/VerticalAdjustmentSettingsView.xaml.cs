/*
 * Code-behind for a content view whose XAML markup is compiled and loaded when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VerticalAdjustmentSettingsView : ContentView
	{		
		public VerticalAdjustmentSettingsView()
		{
			// Builds the controls declared in the paired XAML; they don't exist before this call.
			InitializeComponent();
		}
    }
}
