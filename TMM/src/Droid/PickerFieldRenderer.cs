/*
 * Android renderer for PickerField that replaces the native picker background with a layered
 * drawable and shows the choices in its own AlertDialog. The drawable holds a filled rectangle and
 * the title text, plus a triangular arrow once the control has a size. OnElementChanged sets the
 * margins, the background and the text colour, and makes the control unfocusable.
 * OnElementPropertyChanged records Width and Height and rebuilds the background with the arrow
 * once both are non-zero. Dp-to-pixel conversions use the screen's physical xdpi and ydpi.
 */
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using TMM;
using TMM.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Graphics.Path;
using AlertDialog = Android.App.AlertDialog;
using Color = Android.Graphics.Color;
using Paint = Android.Graphics.Paint;

[assembly: ExportRenderer(typeof(PickerField), typeof(PickerFieldRenderer))]
namespace TMM.Droid
{
    // https://github.com/xamarin/Xamarin.Forms/blob/master/Xamarin.Forms.Platform.Android/Renderers/PickerRenderer.cs
    public class PickerFieldRenderer : Xamarin.Forms.Platform.Android.AppCompat.PickerRenderer, IPickerRenderer
    {
        /// <summary>
        /// Padding of the background rectangle in dp. Because the drawable is set as the view
        /// background, this padding offsets the picker's own text.
        /// </summary>
        private static float _fillLeft = 8f;
        private static float _fillRight = 0f;
        private static float _fillTop = 40f;
        private static float _fillBottom = 0f;

        /// <summary>
        /// Element margin in dp; it is converted with XDpToPx/YDpToPx before it is assigned.
        /// </summary>
        private static float _cntrlLeft = 0f;
        private static float _cntrlRight = 1f;
        private static float _cntrlTop = 1f;
        private static float _cntrlBottom = 1f;

        /// <summary>
        /// Arrow size in pixels. GetDrawable converts it to dp and subtracts it from the control
        /// size to place the triangle's corners.
        /// </summary>
        private static int _arrowWidth = 24 * 1;
        private static int _arrowHeight = 24 * 2;
        private static float _arrowLeft = 0f;
        private static float _arrowTop = 0f;
        /// <summary>
        /// Padding around the arrow shape in dp.
        /// </summary>
        private static float _arrowRight = 20f;
        private static float _arrowBottom = 5f;

        private PickerField _element;
        private Context _context;
        private float _controlWidth;
        private float _controlHeight;
        /// <summary>
        /// Choice dialog while it is shown. Non-null stops OnClick from opening a second dialog,
        /// and the dismiss handler resets it to null.
        /// </summary>
        private global::Android.App.AlertDialog _dialog;
        /// <summary>
        /// Must match colorBrimetoGreyXamarin: 53, 54, 69 is hex 35 36 45.
        /// </summary>
        private readonly Android.Graphics.Color colorBrimetoGrey = new Android.Graphics.Color(53, 54, 69);   // Same as colorBrimetoGreyXamarin
        private readonly Xamarin.Forms.Color colorBrimetoGreyXamarin = Xamarin.Forms.Color.FromHex("#353645");

        /// <summary>
        /// True until both Width and Height are known. While it is true, AddPickerStyles leaves out
        /// the arrow layer, which needs the control size.
        /// </summary>
        private bool _noSize = true;

        public PickerFieldRenderer(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            // The cast relies on the ExportRenderer registration, which binds this renderer only
            // to PickerField.
            _element = (PickerField)Element;

            if (Control != null && Element != null)
            {
                _element.Margin = new Thickness(
                XDpToPx(_cntrlLeft),
                YDpToPx(_cntrlTop),
                XDpToPx(_cntrlRight),
                YDpToPx(_cntrlBottom));

                Control.Background = AddPickerStyles(_element);
                _noSize = true;

                _element.TextColor = colorBrimetoGreyXamarin;

                Control.Focusable = false;
                Control.FocusableInTouchMode = false;
            }            
        }

        /// <summary>
        /// Builds a list dialog from the picker's items and writes the chosen index back through
        /// SetValueFromRenderer. IsFocused is set true while the dialog is open and false when it
        /// is dismissed.
        /// </summary>
        void IPickerRenderer.OnClick()
        {
            Picker model = Element;

            if (_dialog == null)
            {
                using (var builder = new AlertDialog.Builder(Context))
                {
                    // The title gets a colour span only when TitleColor was set explicitly. A null
                    // Title becomes an empty string.
                    if (!Element.IsSet(Picker.TitleColorProperty))
                        builder.SetTitle(model.Title ?? "");
                    else
                    {
                        var title = new Android.Text.SpannableString(model.Title ?? "");
                        title.SetSpan(new Android.Text.Style.ForegroundColorSpan(model.TitleColor.ToAndroid()), 0, title.Length(), Android.Text.SpanTypes.ExclusiveExclusive);
                        builder.SetTitle(title);
                    }

                    var items = model.Items.ToArray();
                    var choices = new Java.Lang.ICharSequence[items.Length];
                    for (var i = 0; i < items.Length; i++)
                    {
                        choices[i] = new Android.Text.SpannableString(items[i]);
                        // The currently selected item is shown in bold. With SelectedIndex -1, no
                        // item is bolded.
                        if (i == Element.SelectedIndex)
                            ((Android.Text.SpannableString)choices[i]).SetSpan(new Android.Text.Style.StyleSpan(Android.Graphics.TypefaceStyle.Bold), 0, items[i].Length, 0);
                    }

                    builder.SetItems(choices, (s, e) =>
                    {
                        ((IElementController)model).SetValueFromRenderer(Picker.SelectedIndexProperty, e.Which);
                    });

                    // Cancel only closes the dialog; the dismiss handler below clears the focus
                    // state.
                    builder.SetNegativeButton(global::Android.Resource.String.Cancel, delegate { });

                    ((IElementController)Element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    _dialog = builder.Create();
                }

                _dialog.SetCanceledOnTouchOutside(true);
                // Dismiss follows both item selection and cancel, so this is the one place where
                // focus is cleared and the dialog disposed. Nulling _dialog lets the next tap
                // build a fresh one.
                _dialog.DismissEvent += (sender, args) =>
                {
                    ((IElementController)Element)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);

                    _dialog.Dispose();
                    _dialog = null;
                };

                _dialog.Show();
            }
        }
        
        /// <summary>
        /// Layer 0 is a rectangle with a fixed fill colour and dp padding. Layer 1 is the title,
        /// drawn at size 15 in the grey text colour. When the size is known, layer 2 is the arrow.
        /// Zero insets on layer 0 make the rectangle cover the whole bounds.
        /// </summary>
        public LayerDrawable AddPickerStyles(PickerField pickerField)
        {
            var builder = new TextDrawableBuilder(Context, pickerField.Title ?? "");
            builder.SetColor(colorBrimetoGrey);
            builder.SetSize(15);
            var text = builder.Build();

            var background = new ShapeDrawable();
            background.Paint.Color = Color.Rgb(243, 243, 247);
            background.SetPadding(
                XDpToPx(_fillLeft),
                YDpToPx(_fillTop),
                XDpToPx(_fillRight),
                YDpToPx(_fillBottom));
            background.Paint.SetStyle(Paint.Style.FillAndStroke);

            if (_noSize)
            {                
                LayerDrawable layerDrawableWithPickerStyle = new LayerDrawable(new Drawable[] { background, text });
                layerDrawableWithPickerStyle.SetLayerInset(0, 0, 0, 0, 0);
                return layerDrawableWithPickerStyle;
            }
            else {                
                LayerDrawable layerDrawableWithPickerStyle = new LayerDrawable(new Drawable[] { background, text, GetDrawable() });
                layerDrawableWithPickerStyle.SetLayerInset(0, 0, 0, 0, 0);             
                
                return layerDrawableWithPickerStyle;
            }            
        }

        private BitmapDrawable GetDrawable(string imagePath)
        {                        
            var resId = this.Resources.GetIdentifier(imagePath, "drawable", Context.PackageName);
            var bitmapOrg = ((BitmapDrawable)ContextCompat.GetDrawable(Context, resId)).Bitmap;                        
            var bitmapScaled = Bitmap.CreateScaledBitmap(bitmapOrg, 48, 48, true);            
            BitmapDrawable bitmapDrawable = new BitmapDrawable(this.Resources, bitmapScaled);
            bitmapDrawable.Gravity = GravityFlags.Right;

            return bitmapDrawable;
        }

        /// <summary>
        /// Width and Height arrive as separate notifications, and each one after both are non-zero
        /// rebuilds the background. For example, Width 200 with Height still 0 does nothing; a
        /// later Height 60 triggers the rebuild with the arrow.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var changed = false;

            if (e.PropertyName == "Width")
            {
                _controlWidth = System.Convert.ToSingle(_element.Width);
                changed = true;
            }
            else if (e.PropertyName == "Height")
            {
                _controlHeight = System.Convert.ToSingle(_element.Height);
                changed = true;
            }

            if (changed && System.Math.Abs(_controlHeight) > 0.0 && System.Math.Abs(_controlWidth) > 0.0)
            {
                _noSize = false;
                Control.Background = AddPickerStyles(_element);
            }
        }

        /// <summary>
        /// Draws a right triangle in the bottom-right corner. On a 160 dpi screen, with width 200
        /// and height 60, the arrow sizes stay 24 and 48, so the corners are (176,60), (200,60) and
        /// (200,12). The PathShape takes the control size as its standard size, so the path scales
        /// with the drawable bounds.
        /// </summary>
        private Drawable GetDrawable()
        {
            Path trianglePath = new Path();

            float startX = _controlWidth - PxToXDp(_arrowWidth);
            float startY = _controlHeight - PxToYDp(_arrowHeight);

            // Start
            trianglePath.SetLastPoint(startX, _controlHeight);

            // Bottom right
            trianglePath.LineTo(_controlWidth, _controlHeight);

            // Top right
            trianglePath.LineTo(_controlWidth, startY);

            // Close path
            trianglePath.LineTo(startX, _controlHeight);

            ShapeDrawable triangle = new ShapeDrawable(new PathShape(trianglePath, _controlWidth, _controlHeight))
            {
                Paint =
            {
                Color = colorBrimetoGrey
            }
            };

            triangle.Paint.SetStyle(Paint.Style.FillAndStroke);
            triangle.SetPadding(
                XDpToPx(_arrowLeft),
                YDpToPx(_arrowTop),
                XDpToPx(_arrowRight),
                YDpToPx(_arrowBottom));

            return triangle;
        }

        /// <summary>
        /// Scales by physical xdpi over the default density of 160, so 8 dp on a 320 xdpi screen
        /// gives 16 px. The int cast truncates toward zero.
        /// </summary>
        private int XDpToPx(float dp)
        {
            return (int)(dp * _context.Resources.DisplayMetrics.Xdpi / DisplayMetrics.DensityDefault);
        }

        private int YDpToPx(float dp)
        {
            return (int)(dp * _context.Resources.DisplayMetrics.Ydpi / DisplayMetrics.DensityDefault);
        }

        /// <summary>
        /// Inverse of XDpToPx without truncation: 24 px at 320 xdpi gives 12.
        /// </summary>
        private float PxToXDp(int pixel)
        {
            return (pixel * DisplayMetrics.DensityDefault) / _context.Resources.DisplayMetrics.Xdpi;
        }

        private float PxToYDp(int pixel)
        {
            return (pixel * DisplayMetrics.DensityDefault) / _context.Resources.DisplayMetrics.Ydpi;
        }
    }
}
