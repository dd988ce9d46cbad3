/*
 * A Xamarin.Forms content view whose constructor only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]

	public partial class ConnectView : ContentView
	{
		public ConnectView()
		{
			InitializeComponent();
		}
	}
}
