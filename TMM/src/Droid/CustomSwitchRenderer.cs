/*
 * Android renderer registered for BlueSwitch that tints the native switch track with a fixed RGB
 * colour while the switch is on, and clears the tint when it is off. The tint is set once when an
 * element is attached, and again whenever IsToggled changes, using the element captured in
 * OnElementChanged.
 */
using Android.Content;
using Android.Graphics;
using TMM.Droid;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(TMM.BlueSwitch), typeof(CustomSwitchRenderer))]

namespace TMM.Droid
{
    class CustomSwitchRenderer : SwitchRenderer
    {
        /// <summary>
        /// Set in OnElementChanged and read by the property handler, so it stays null until an
        /// element is attached.
        /// </summary>
        Switch element;

        public CustomSwitchRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            base.OnElementChanged(e);

            element = Element;

            if (element != null && element.IsToggled)
            {
                Control.TrackDrawable.SetColorFilter(Color.Rgb(13, 106, 168), PorterDuff.Mode.SrcOver);
            }
            else
            {
                Control.TrackDrawable.ClearColorFilter();
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only IsToggled changes touch the track; other property changes leave the tint as it
            // is.
            if (e.PropertyName == "IsToggled")
            {
                if (Control != null)
                {
                    if (element != null && element.IsToggled)
                    {
                        Control.TrackDrawable.SetColorFilter(Color.Rgb(13, 106, 168), PorterDuff.Mode.SrcOver);
                    }
                    else
                    {
                        Control.TrackDrawable.ClearColorFilter();
                    }
                }
            }
        }
    }
}
