using Android.App;
using Android.Content;

namespace TMM.OSSpecific
{
    /// <summary>
    /// The app's alert dialog; its builder is the platform's.
    /// </summary>
    public class TMMAlertDialog : AlertDialog
    {
        public new class Builder : AlertDialog.Builder
        {
            public Builder(Context context) : base(context)
            {
            }
        }
    }
}
