using System;
using EasyPrinterManagerV2.Model.ScantoPCSetting;
using System.Windows.Data;
using System.Globalization;

namespace EPM2AlertList.Assets.Converter
{
    public class AfterAction2Bool : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            AFTERACTION AftAct = (AFTERACTION)value;
            string param = parameter as string;

            switch (AftAct)
            {
                case AFTERACTION.OPEN_APP:
                    if (param == AFTERACTION.OPEN_APP.ToString())
                        return true;
                    break;
                case AFTERACTION.NOTHING:
                    if (param == AFTERACTION.NOTHING.ToString())
                        return true;
                    break;
                case AFTERACTION.RUN_SCRIPT:
                    if (param == AFTERACTION.RUN_SCRIPT.ToString())
                        return true;
                    break;
                case AFTERACTION.DEVICE_SPECIFIC:
                    if (param == AFTERACTION.DEVICE_SPECIFIC.ToString())
                        return true;
                    break;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }

        #endregion
    }
}
