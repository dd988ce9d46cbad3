/*
 * Draws a round box whose diameter follows Size: setting Size raises a change notification and
 * recomputes size, corner radius and absolute-layout bounds from the main page.
 */
using System;
using Xamarin.Forms;

namespace TMM
{
    public class Circle : BoxView
    {
        private double _size;

        public double Size
        {
            get => _size;
            set
            {
                _size = value;
                OnPropertyChanged(nameof(Size));
                AdjustSize();
            }
        }

        private void AdjustSize()
        {
            // Needs Application.Current.MainPage already laid out; a Size up to 1 is a fraction of
            // the page's shorter side, e.g. 400x800 and 0.5 give a diameter of 200, radius 100 and
            // bounds at (100, 100), centred in a 400 square.
            var minSize = Math.Min(Application.Current.MainPage.Width, Application.Current.MainPage.Height);

            // Above 1, Size is taken as the diameter itself.
            if (Size > 1)
            {
                minSize = 1;
            }

            var smallerSize = minSize * Size;

            HeightRequest = smallerSize;
            WidthRequest = smallerSize;
            CornerRadius = smallerSize / 2;

            var rectSize = (minSize * (1.0 - Size)) / 2;

            var bounds = new Rectangle(rectSize, rectSize, smallerSize, smallerSize);

            AbsoluteLayout.SetLayoutBounds(this, bounds);
        }

        public Circle()
        {
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.StartAndExpand;
        }
    }
}
