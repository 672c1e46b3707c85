using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using EasyPrinterManagerV2.Model.AlertSettings;
using EasyPrinterManagerV2.Model.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EPM2AlertList.Models;
using EasyPrinterManagerV2.ViewModel.Common;
using EPM2AlertList;
using System.Runtime.CompilerServices;
using Extensions;
using EasyPrinterManagerV2.Model.DeviceMgr;


#pragma warning disable 1591

namespace EPM2AlertList.ViewModel
{
    public class AlertManagerVM : ViewModelBase
    {
        static AlertManagerVM instance = null;

        private bool _IsShowProgressRing = false;
        private string _NoDeviceText = null;
        private bool _IsAlertSettingEnabled = false;
        private bool _IsShowNoDeviceMsg = true;
        public AlertDeviceVM _CurrentDevice;
        private ObservableCollection<AlertDeviceVM> _AlertDevices = null;
        
        private AlertList AlertListModel = null;
        private Timer _RefreshTimer = null;

        #region Properties

        public bool IsShowProgressRing
        {
            get
            {
                return _IsShowProgressRing;
            }
            set
            {
                _IsShowProgressRing = value;
                OnPropertyChanged("IsShowProgressRing");
            }
        }

        public string NoDeviceText
        {
            get
            {
                return LocalizationHelper.GetResource(this._NoDeviceText);
            }
            set
            {
                this._NoDeviceText = value;
                this.OnPropertyChanged("NoDeviceText");
            }
        }

        public bool IsShowNoDeviceMsg
        {
            get
            {
                return this._IsShowNoDeviceMsg;
            }
            set
            {
                this._IsShowNoDeviceMsg = value;
                Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
                {
                    if (value)
                    {
                        Application.Current.MainWindow.Height = 311;
                        Application.Current.MainWindow.Width = 550;
                    }
                    else
                    {
                        Application.Current.MainWindow.Height = 528;
                        Application.Current.MainWindow.Width = 600;
                    }
                }));
                if (!IsAlertSettingEnabled)
                {
                    NoDeviceText = "Printing status alert is turned off now. If you want to check error or warning devices in device list of Easy Printer Manager, please turn on printer status alert in the alert settings.";
                }
                else if (IsAlertSettingEnabled && AlertDevices.Count <= 0)
                {
                    NoDeviceText = "No device is in alert condition";
                }
                OnPropertyChanged("IsShowNoDeviceMsg");
            }
        }

        public bool IsAlertSettingEnabled
        {
            get
            {
                return this._IsAlertSettingEnabled;
            }
            set
            {
                this._IsAlertSettingEnabled = value;
                OnPropertyChanged("IsAlertSettingEnabled");
            }
        }

        public AlertDeviceVM CurrentDevice
        {
            get { return this._CurrentDevice; }
            set
            {
                this._CurrentDevice = value;
                this.OnPropertyChanged("CurrentDevice");
            }
        }

        public ObservableCollection<AlertDeviceVM> AlertDevices
        {
            get {
                return this._AlertDevices; 
            }
            set
            {
                this._AlertDevices = value;

                AlertDeviceVM lastSelectedDevice = Instance.CurrentDevice;
                Instance.CurrentDevice = null;

                if (lastSelectedDevice != null)
                {
                    foreach (AlertDeviceVM device in Instance.AlertDevices)
                    {
                        if (lastSelectedDevice.Port == device.Port)
                        {
                            Instance.CurrentDevice = device;
                            break;
                        }
                    }
                }
                if (null == Instance.CurrentDevice && Instance.AlertDevices.Count > 0)
                    Instance.CurrentDevice = Instance.AlertDevices[0];

                this.OnPropertyChanged("AlertDevices");
            }
        }

        #endregion

        #region UpdateAlerts

        public static AlertManagerVM Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AlertManagerVM();
                    instance.UpdateAlerts();
                }
                return instance;
            }
        }
        private AlertManagerVM()
        {
            _RefreshTimer = new Timer(OnTimer);

            // Set Timer to wait 60000 ms, and call every 60000 ms.
            _RefreshTimer.Change(60000, 60000);
        }

        public void OnTimer(object state)
        {
            IsShowProgressRing = true;
            UpdateAlerts();
        }
        public void UpdateAlerts()
        {
            AlertListModel = AlertList.GetInstance();
            AlertListModel.AlertListUpdateEvent += new AlertListUpdated(OnAlertListUpdated);
            AlertListModel.UpdateData();
            IsShowProgressRing = true;
        }

        private void OnAlertListUpdated(object Sender,AlertListUpdateEventArgs e)
        {
            AlertListModel.AlertListUpdateEvent -= new AlertListUpdated(OnAlertListUpdated);
            List<AlertDevices> alerts = AlertListModel.AlertDevices;
            ObservableCollection<AlertDeviceVM> retAlerts = new ObservableCollection<AlertDeviceVM>();

            foreach (AlertDevices alert in alerts)
            {
                while (!alert.IsCompleted)
                {
                    Thread.Sleep(50);
                }
                
                if (false == alert.IsHidden)
                {
                    if (false == alert.IsOffline)
                    {
                        AlertDeviceVM alertViewModel = new AlertDeviceVM();
                        alertViewModel.DeviceModel = alert.AlertDevice;
                        alertViewModel.Name = alert.AlertDevice.Capability.CapabilityData.MDL;
                        alertViewModel.Port = alert.AlertDevice.DeviceIdentifier.CommunicationPort;

                        try
                        {
                            alertViewModel.DeviceImage = new MemoryStream(alert.AlertDevice.DeviceInfomation.DeviceImage);
                        }
                        catch (Exception)
                        {

                        }

                        LinkingManual link = alert.AlertDevice.DeviceInfomation.GetTroubleshooting();
                        if (link != null)
                            alertViewModel.IsTroubleShootingEnable = link.IsEnabled();
                        else
                            alertViewModel.IsTroubleShootingEnable = false;

                        alertViewModel.Alerts = new ObservableCollection<AlertVM>();

                        foreach (AlertLog log in alert.Logs)
                        {
                            AlertVM alertVM = new AlertVM()
                            {
                                DateTime = CommonUtility.UnixTimeStampToDateTime(log.AlertDateTime).ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.SortableDateTimePattern).Replace('T',' '),
                                Severity = log.LogSeverity,
                                Description = log.Message
                            };

                            alertViewModel.Alerts.Add(alertVM);
                        }
                        retAlerts.Add(alertViewModel);
                    }
                }
                
            }
            AlertManagerVM.Instance.AlertDevices = retAlerts;
            Instance.IsAlertSettingEnabled = AlertListModel.IsSettingEnabled();
            if (!IsAlertSettingEnabled || (IsAlertSettingEnabled && AlertDevices.Count <= 0))
            {
                IsShowNoDeviceMsg = true;
            }
            else
            {
                IsShowNoDeviceMsg = false;
            }
            
            IsShowProgressRing = false;
        }
        #endregion

    }
}
