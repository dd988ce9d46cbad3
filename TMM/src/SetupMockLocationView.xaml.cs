using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM
{
	/// <summary>
	/// Explains mock-location sharing and opens the system's mock location setting. The binding
	/// context is the ApplicationInstance, inherited from the App.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SetupMockLocationView : ContentView
	{
		public SetupMockLocationView()
		{
			InitializeComponent();
		}
	}
}
