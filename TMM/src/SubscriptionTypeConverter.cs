/*
 * Turns a subscription type into a shorter display label by matching its ToString text exactly,
 * case included.
 */
using System;
using System.Globalization;
using Brimeto.Ssi.Interfaces.Subscriptions;
using Xamarin.Forms;

namespace TMM
{
    public class SubscriptionTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var subscriptionType = ((SubscriptionType)value).ToString();
            // Two names share one label, three more lose their trailing word, and any other name
            // is returned unchanged; a null value throws before the switch.
            switch (subscriptionType)
            {
                case "RTX Fast":
                case "RTX Standard":
                    return "CenterPoint";
                case "FieldPoint RTX":
                    return "FieldPoint";
                case "RangePoint RTX":
                    return "RangePoint";
                case "ViewPoint RTX":
                    return "ViewPoint";
                default:
                    return subscriptionType;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way only.
            throw new NotImplementedException();
        }
    }
}
