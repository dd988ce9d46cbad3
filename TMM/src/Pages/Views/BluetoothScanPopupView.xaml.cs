/*
 * Popup page that takes its view model from the XAML binding context and passes it the position
 * source model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using TMM.Pages.ViewModels;

namespace TMM.Pages.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BluetoothScanPopupView : PopupPage
	{
		/// <summary>
		/// Constructor for the BluetoothScanPopupView
		/// </summary>
		public BluetoothScanPopupView(PositionSourceViewModel model)
		{
			InitializeComponent();

			// The binding context exists only after InitializeComponent loads the XAML; a context
			// of another type makes this cast throw.
			BluetoothScanPopupViewModel tempVM = (BluetoothScanPopupViewModel)BindingContext;

            tempVM.Initialize(model);
		}
	}
}
