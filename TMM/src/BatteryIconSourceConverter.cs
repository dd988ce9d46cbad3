/*
 * Maps a battery level to an icon name in steps of ten, rounding up.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TMM
{
    public class BatteryIconSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed double; 43 gives Ceiling(4.3) = 5, so "battery_50", while
            // 40 stays "battery_40".
            int batteryAmount = (int)Math.Ceiling((double)value / 10.0) * 10;

            return string.Format(CultureInfo.InvariantCulture, "battery_{0}", batteryAmount);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
