/*
 * Binding converter that yields false for null or an empty string and true for everything else,
 * including whitespace and non-string values. Converting back throws NotImplementedException.
 */
using System;
using System.Globalization;
using Brimeto.Ssi.Interfaces.Corrections;
using Brimeto.Ssi.Interfaces.Gnss;
using Xamarin.Forms;

namespace TMM
{
    /// <summary>
    /// Class to convert a string to a bool
    /// </summary>
    public class StringNullOrEmptyBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || (value as string) == string.Empty || (value as string) == "")
                return false;
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
