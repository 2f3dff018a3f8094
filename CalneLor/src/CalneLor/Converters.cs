/*
 * One-way Xamarin.Forms binding converters that turn bound values into colors, an opacity, price
 * text and gift-type labels. Each ConvertBack throws NotSupportedException, so these converters
 * work only in one-way bindings. PriceConverter reads the shared App.lang and App._Country each
 * time it converts.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CalneLor
{
    public class BorderColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a bool, since the cast throws on anything else; true gives the
            // dark red border and false gives white.
            return (bool)value ? Color.FromHex("#761B17") : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class OpicityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToBoolean also takes strings such as "True" and numbers, where any nonzero
            // value is true; null counts as false and gives full opacity.
            if (System.Convert.ToBoolean(value))
                return 0.5;
            return 1d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class PriceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // App.lang 1 selects SymbolL and any other value selects SymbolF; a null value yields
            // just the symbol, and 12.5 gives "12.5" followed by the symbol.
            var symbol = App.lang == 1 ? App._Country.SymbolL : App._Country.SymbolF;
            return value?.ToString() + symbol;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class PointTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null converts to 0, so null and any number other than 1, 2 or 3 map to an empty
            // string.
            int type = System.Convert.ToInt32(value);
            if (type == 1)
                return "Registration Gifts";
            if (type == 2)
                return "Order Gifts";
            if (type == 3)
                return "Check In Gifts";
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? Color.FromHex("#2BD089") : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
