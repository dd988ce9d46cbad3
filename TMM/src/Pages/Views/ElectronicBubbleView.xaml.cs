/*
 * Code-behind for a view whose layout comes only from its compiled XAML; it adds no behavior of
 * its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ElectronicBubbleView : ContentView
	{
		public ElectronicBubbleView()
		{
			InitializeComponent();
		}
	}
}
