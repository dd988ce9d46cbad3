/*
 * Switches the icon layout between landscape and portrait visual states on each size change, and
 * hands the callback given at construction to an IMUCalibrationHelper once one becomes the binding
 * context.
 */
using TMM.Model;
using TMM.Model.BusinessLogic;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BiasCalibrationView : ContentView
    {
        readonly Action finishAction;

        public BiasCalibrationView(Action finishAction)
        {
            this.finishAction = finishAction;
            InitializeComponent();

            SizeChanged += (sender, args) =>
            {
                // Equal width and height count as portrait.
                var state = Width > Height ? "Landscape" : "Portrait";
                VisualStateManager.GoToState(iconsStackLayout, state);

                foreach (View view in iconsStackLayout.Children)
                {
                    VisualStateManager.GoToState(view, state);
                }
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Any other binding context gets no callback; the check runs again on every context
            // change.
            if (BindingContext is IMUCalibrationHelper biasCalibrationHelper)
            {
                biasCalibrationHelper.FinishAction = finishAction;
            }
        }
    }
}
