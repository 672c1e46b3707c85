using System;
using System.Windows.Data;

namespace EPM2AlertList.Assets.Converter
{
    public class IntToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return System.Windows.DependencyProperty.UnsetValue;

            return value is int ? value : System.Windows.DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                int Value;
                if (int.TryParse(value as string, out Value))
                    return Value;
            }

            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
