/*
 * Hands the callback given at construction to an IMUCalibrationHelper binding context, and
 * switches the image layout and each of its children between Landscape and Portrait visual states
 * whenever the view's size changes.
 */
namespace TMM.Pages.Views
{
    using TMM.Model.BusinessLogic;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PoleBiasCalibrationView : ContentView
    {
        readonly System.Action finishAction;

        public PoleBiasCalibrationView(System.Action finishAction)
        {
            this.finishAction = finishAction;
            InitializeComponent();
            this.SizeChanged += (sender, args) => {

                // A square size (width equal to height) counts as Portrait.
                var orientation = (this.Width > this.Height) ? "Landscape" : "Portrait";
                VisualStateManager.GoToState(imageStackLayout, orientation);
                foreach (var child in imageStackLayout.Children)
                {
                    VisualStateManager.GoToState(child, orientation);
                }
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // This runs on every binding context change, so each new helper gets the callback; any
            // other context type gets nothing.
            if (this.BindingContext is IMUCalibrationHelper calibrationManager)
            {
                calibrationManager.FinishAction = finishAction;
            }
        }
    }
}
