// Stand-in for the host library's common helpers (EasyPrinterManagerV2.*, Extensions): only the members EPM2AlertList calls.
using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace Extensions
{
    public static class ObjectExtension
    {
        /// <summary>
        /// Calls the function with the value when the value is a T, else gives default(TResult).
        /// </summary>
        public static TResult AsExt<T, TResult>(this object value, Func<T, TResult> function)
        {
            if (value is T)
                return function((T)value);
            return default(TResult);
        }
    }
}

namespace EasyPrinterManagerV2.Utils
{
    public static class AppConfiguration
    {
        /// <summary>
        /// The folder named by the appSettings key EPMInstalledFolder, else the program's own folder.
        /// </summary>
        public static string EPMInstalledFolder
        {
            get
            {
                string folder = ConfigurationManager.AppSettings["EPMInstalledFolder"];
                return string.IsNullOrEmpty(folder) ? AppDomain.CurrentDomain.BaseDirectory : folder;
            }
        }
    }
}

namespace EasyPrinterManagerV2.Model.Common
{
    public static class LocalizationHelper
    {
        /// <summary>
        /// No translation table ships: the key, which is the English text, is given back.
        /// </summary>
        public static string GetResource(string key)
        {
            return key;
        }

        public static FlowDirection GetFlowDirection()
        {
            return CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        public static string CultureCodeString
        {
            get
            {
                return CultureInfo.CurrentUICulture.Name;
            }
        }
    }

    public static class CommonUtility
    {
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTimeStamp).ToLocalTime();
        }
    }
}

namespace EasyPrinterManagerV2.Model.ScantoPCSetting
{
    public enum AFTERACTION
    {
        OPEN_APP,
        NOTHING,
        RUN_SCRIPT,
        DEVICE_SPECIFIC
    }
}

namespace EasyPrinterManagerV2.ViewModel.Common
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class BindedCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public BindedCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
