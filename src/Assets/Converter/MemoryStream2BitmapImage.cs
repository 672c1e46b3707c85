using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.IO;

namespace EPM2AlertList.Assets.Converter
{
    public class MemoryStream2BitmapImage : IValueConverter
    {
        private static readonly Uri uriDefaultDeviceImage = new Uri(@"pack://application:,,,/EPM2AlertList;component/Assets/Image/img_device_default.png", UriKind.RelativeOrAbsolute);
        private static readonly BitmapImage OffLineDeviceImage = new BitmapImage(uriDefaultDeviceImage);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return OffLineDeviceImage;

            MemoryStream ms = value as MemoryStream;
            BitmapImage deviceImage = new BitmapImage();

            try
            {
                deviceImage.BeginInit();
                deviceImage.StreamSource = ms;
                deviceImage.EndInit();
            }
            catch (Exception)
            {
                return OffLineDeviceImage;
            }
            return deviceImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
