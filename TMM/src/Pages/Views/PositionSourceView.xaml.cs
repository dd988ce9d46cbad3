/*
 * Loads the view's compiled XAML and passes the Bluetooth address field's unfocus event to the
 * bound PositionSourceViewModel.
 */
using TMM.Pages.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PositionSourceView : ContentView
    {
        public PositionSourceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast needs the binding context to be a PositionSourceViewModel; any other type
        /// throws, and a null context fails on the call.
        /// </summary>
        void BluetoothAddress_OnUnfocused(object sender, FocusEventArgs e)
        {
            ((PositionSourceViewModel)BindingContext).BluetoothAddress_OnUnfocused();
        }
    }
}
