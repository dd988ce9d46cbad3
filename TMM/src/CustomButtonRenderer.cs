using TMM;
using Android.Content;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TMM
{
    /// <summary>
    /// Button renderer that passes the Android context to the Forms base renderer and adds no
    /// behavior.
    /// </summary>
    class CustomButtonRenderer : ButtonRenderer
    {
        public CustomButtonRenderer(Context context)
            : base(context)
        {
        }
    }
}
