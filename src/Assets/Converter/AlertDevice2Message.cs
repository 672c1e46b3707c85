using System;
using System.Linq;
using System.Windows.Data;
using System.Globalization;
using Extensions;
using EPM2AlertList.ViewModel;

namespace EPM2AlertList.Assets.Converter
{
    public class AlertDevice2Message : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            string result = value.AsExt((AlertDeviceVM Device) =>
            {
                return String.Format("{0} Alert(s) occured in the device with {1}", Device.Alerts.Count, Device.Port);
            });

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("AlertDevice2Message - ConvertBack");
        }
    }
}
