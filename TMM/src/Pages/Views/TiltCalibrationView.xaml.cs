using System;
using TMM.Model;
using TMM.Model.BusinessLogic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    /// <summary>
    /// View to perform tilt sensor tool calibration.
    /// </summary>
    /// <seealso cref="Xamarin.Forms.ContentView" />
    /// <seealso cref="TMM.Model.TiltCalibration" />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TiltCalibrationView : ContentView
    {
        /// <summary>
        /// Kept so it can be handed to whatever calibration object becomes the binding context
        /// later, not only the one created in XAML.
        /// </summary>
        private readonly Action finishAction;

        /// <summary>
        /// Initializes a new instance of the <see cref="TiltCalibrationView"/> class.
        /// </summary>
        /// <param name="finishAction">The action executed when the calibration is finished.</param>
        public TiltCalibrationView(Action finishAction)
        {
            this.finishAction = finishAction;
            InitializeComponent();
            this.SizeChanged += new EventHandler((object sender, EventArgs args) =>
            {
                // A square size (Width equal to Height) counts as portrait. The name must match a
                // VisualState name in the XAML.
                var State = Width > Height ? "Landscape" : "Portrait";
                VisualStateManager.GoToState(mainView, State);
                // Only the frame and its direct children get the state. The orientation setters
                // live on the inner StackLayout, so that child must receive it.
                foreach (View child in mainView.Children)
                {
                    VisualStateManager.GoToState(child, State);
                }
            });          
        }

        /// <summary>
        /// Apply bindings that need to be updated after the binding context changes.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Any other binding context type leaves the finish action unset.
            if (BindingContext is IMUCalibrationHelper calibration)
            {
                calibration.FinishAction = finishAction;
            }
        }
    }
}
