/*
 * Turns a bound DateTime into a short date string formatted with the current thread culture rather
 * than the culture argument; ConvertBack is not supported.
 */
using Xamarin.Forms;
using System;
using System.Globalization;

namespace TMM
{
    public class DateTimeConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((DateTime)value).ToShortDateString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
