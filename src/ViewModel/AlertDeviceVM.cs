using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using EasyPrinterManagerV2.ViewModel.Common;
using EasyPrinterManagerV2.Model.Common;
using AlertDevices = EPM2AlertList.Models.AlertDevices;
using EasyPrinterManagerV2.Model.AlertSettings;
using System.IO;
using EasyPrinterManagerV2.Model.DeviceMgr;
using System.Windows.Media.Imaging;

namespace EPM2AlertList.ViewModel
{
    public class AlertDeviceVM : ViewModelBase
    {
        private MemoryStream _DeviceImage = null;
        private string _Name = null;
        private string _Port = null; 
        private ObservableCollection<AlertVM> _Alerts = null;

        private static readonly Uri uriDefaultDeviceImage = new Uri(@"pack://application:,,,/EasyPrinterManagerV2;component/Assets/Image/Common/img_device_default.png", UriKind.RelativeOrAbsolute);
        private static readonly BitmapImage OffLineDeviceImage = new BitmapImage(uriDefaultDeviceImage);

        #region Properties
        public MemoryStream DeviceImage
        {
            get
            {
                return this._DeviceImage;
            }
            set
            {
                this._DeviceImage = value;
                this.OnPropertyChanged("DeviceImage");
            }
        }
        public string NameAndPort
        {
            get { 
                return String.Format("{0} - {1}", Name, Port); 
            }
        }
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                this._Name = value;
                this.OnPropertyChanged("Name");
                this.OnPropertyChanged("NameAndPort");
            }
        }
        public string Port
        {
            get
            {
                return this._Port;
            }
            set
            {
                this._Port = value;
                this.OnPropertyChanged("Port");
                this.OnPropertyChanged("NameAndPort");
            }
        }
        public ObservableCollection<AlertVM> Alerts
        {
            get
            {
                return this._Alerts;
            }
            set
            {
                this._Alerts = value;
                this.OnPropertyChanged("Alerts");
            }
        }

        private bool _IsTroubleShootingEnable = false;
        public bool IsTroubleShootingEnable
        {
            get
            {
                return this._IsTroubleShootingEnable;
            }
            set
            {
                this._IsTroubleShootingEnable = value;
                OnPropertyChanged("IsTroubleShootingEnable");                
            }
        }
        #endregion

        #region Commands

        private BindedCommand _GoTroubleshooting = null;
        public ICommand GoTroubleshooting
        {
            get
            {
                if (this._GoTroubleshooting == null)
                    this._GoTroubleshooting = new BindedCommand(new Action<object>(x =>
                    {
                        if (DeviceModel.DeviceInfomation.GetTroubleshooting() != null)
                            DeviceModel.DeviceInfomation.GetTroubleshooting().Launch();                          
                    }), new Predicate<object>(x => true));
                return this._GoTroubleshooting;
            }
        }

        #endregion

        public Device DeviceModel = null;
    }
}
