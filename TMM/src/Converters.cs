using System;
using Xamarin.Forms;
using Brimeto.Ssi.DriverManagement;
namespace TMM
{
    public class InstrumentTypeConverter : IValueConverter
    {
        /// <summary>
        /// Convert Enum to friendly name
        /// </summary>
        /// <param name="value">enum</param>
        /// <param name="targetType">string</param>
        /// <param name="parameter">N/A</param>
        /// <param name="culture">N/A</param>
        /// <returns>Friendly name string</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((InstrumentType)value).DisplayName();
        }

        /// <summary>
        /// Convert back - Not supported
        /// </summary>
        /// <param name="value">string</param>
        /// <param name="targetType">object</param>
        /// <param name="parameter">N/A</param>
        /// <param name="culture">N/A</param>
        /// <returns>enum</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class InvertBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Convert bool to invert bool
        /// </summary>
        /// <param name="value">bool</param>
        /// <param name="targetType">object</param>
        /// <param name="parameter">N/A</param>
        /// <param name="culture">N/A</param>
        /// <returns>Invert bool</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !((bool)value);
        }

        /// <summary>
        /// Convert bool back to Invert bool
        /// </summary>
        /// <param name="value">bool</param>
        /// <param name="targetType">object</param>
        /// <param name="parameter">N/A</param>
        /// <param name="culture">N/A</param>
        /// <returns>Invert bool</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !((bool)value);
        }
    }

    public class ReferenceFrameToDisplayStringConverter : IValueConverter
    {

        /// <summary>
        /// Convert Enum to friendly name
        /// </summary>
        /// <param name="value">enum</param>
        /// <param name="targetType">string</param>
        /// <param name="parameter">N/A</param>
        /// <param name="culture">N/A</param>
        /// <returns>Friendly name string</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ReferenceFrameHelper.ReferenceFrameToDisplayString((ReferenceFrameHelper.ReferenceFrameExt)value);
        }

        /// <summary>
        /// Convert back - Not supported
        /// </summary>
        /// <param name="value">string</param>
        /// <param name="targetType">object</param>
        /// <param name="parameter">N/A</param>
        /// <param name="culture">N/A</param>
        /// <returns>enum</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
