/*
 * Groups alert history log entries by communication port. One AlertList instance, obtained through
 * GetInstance, reloads the alert settings on a background task in UpdateData. It then either
 * clears every device's logs, when no log is recent enough, or reloads the recent history and
 * sorts it into one AlertDevices per port. Each AlertDevices owns a Device for its port and
 * reports itself hidden while it holds no logs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EasyPrinterManagerV2.Model.AlertSettings;
using EasyPrinterManagerV2.Model.DeviceMgr;

namespace EPM2AlertList.Models
{
    public delegate void AlertListUpdated(object sender, AlertListUpdateEventArgs e);

    public class AlertList
    {
        /// <summary>
        /// Keyed by log port; entries are added but never removed, so a port stays here with an
        /// emptied log list once its alerts age out.
        /// </summary>
        private Dictionary<string, AlertDevices> alertDevices = new Dictionary<string, AlertDevices>();

        private EPMAlertSettings alertSettings;
        /// <summary>
        /// Marked volatile because the background task in UpdateData writes it while other threads
        /// read IsUpdateDataCompleted.
        /// </summary>
        private volatile bool _isUpdateDataCompleted = false;

        public bool IsUpdateDataCompleted
        {
            get
            {
                return _isUpdateDataCompleted;
            }
        }

        public event AlertListUpdated AlertListUpdateEvent;

        private static AlertList _list;

        /// <summary>
        /// Reads the alert settings and applies their MaxLogSize to AlertHistory before any update
        /// runs.
        /// </summary>
        private AlertList()
        {
            alertSettings = EPMAlertSettings.GetInstance();
            AlertHistory.SetMaxDatabaseSize(alertSettings.AlertSettings.MaxLogSize);
        }

        public static AlertList GetInstance()
        {
            if (_list == null)
            {
                _list = new AlertList();
            }
            return _list;
        }

        public List<AlertDevices> AlertDevices
        {
            get
            {
                // Returns a new list on each call, so callers cannot add or remove ports, though
                // the AlertDevices objects inside are the shared ones.
                List<AlertDevices> list = new List<Models.AlertDevices>();
                foreach (var kvp in alertDevices)
                {
                    list.Add(kvp.Value);
                }
                return list;
            }
        }

        public bool IsSettingEnabled()
        {
            if (alertSettings.AlertSettings.IsErrorAlert ||
                alertSettings.AlertSettings.IsWarningAlert)
                return true;
            else
                return false;
        }

        public void SendEmailAlert()
        {
            try
            {
                if (alertSettings.AlertSettings.IsEmailNotification)
                {
                    // Sends only when email notification is on and the generated HTML is
                    // non-empty; any exception from building or sending is swallowed.
                    string html = AlertHtmlEmail.GetEmailAlertHtmlString(alertSettings.AlertSettings);
                    if (!string.IsNullOrEmpty(html))
                        alertSettings.AlertSettings.EPMEmailAlertConfiguration.SendEmail(alertSettings.AlertSettings.EPMEmailAlertConfiguration.EmailAlertContents.Title, html);
                }
            }
            catch (Exception)
            {}
        }

        public bool UpdateData()
        {
            _isUpdateDataCompleted = false;

            // The work runs on a thread-pool task, so UpdateData returns true at once; callers
            // learn of completion through IsUpdateDataCompleted or AlertListUpdateEvent, which is
            // raised on that task's thread with null event args.
            Task.Factory.StartNew(() =>
            {
                alertSettings.ReLoad();

                // setting Time since the latest log
                ulong latestLogTime, currentTime;
                latestLogTime = AlertHistory.GetLatestDuration();
                currentTime = (ulong)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;

                // The freshness window is 2.5 alert intervals in seconds: with AlertInterval 10 it
                // is 1500 s, so if the newest log is older than now minus 1500 s, every device's
                // logs are cleared instead of reloaded.
                if (currentTime - (ulong)(alertSettings.AlertSettings.AlertInterval * 60 * 2.5) > latestLogTime)
                {
                    //No Data for Alert, 
                    ClearAlertDeviceLogs();
                }
                else
                {
                    AlertHistory.LoadDatabaseInLatestDuration();
                    UpdateAlertList();
                }

                _isUpdateDataCompleted = true;

                if (AlertListUpdateEvent != null)
                {
                    AlertListUpdateEvent(this, null);
                }
            });

            return true;
        }

        private void UpdateAlertList()
        {
            ClearAlertDeviceLogs();

            // Logs were already cleared above, so a null history leaves every device empty and
            // hidden.
            if (AlertHistory.AlertLOG == null)
                return;

            foreach (var log in AlertHistory.AlertLOG)
            {
                // Errors for a single log are swallowed so the rest of the history is still
                // grouped.
                try
                {                                    
                    if (alertDevices.ContainsKey(log.Port))
                    {
                        alertDevices[log.Port].Add(log);
                    }
                    else
                    {
                        // The first log for a port creates its AlertDevices, which builds and
                        // initializes a Device for that port.
                        AlertDevices alertDevice = new AlertDevices(log.Port);
                        alertDevice.Add(log);
                        alertDevices.Add(log.Port, alertDevice);
                    }                    
                }
                catch (Exception)
                { }
            }
        }

        private void ClearAlertDeviceLogs()
        {
            foreach (var alertDevice in alertDevices)
            {
                alertDevice.Value.Clear();
            }
        }
    }

    public class AlertDevices
    {
        private string communicationPort;
        private Device alertDevice = null;
        private List<AlertLog> logs = new List<AlertLog>();

        public Device AlertDevice
        {
            get
            {
                return alertDevice;
            }
        }

        public List<AlertLog> Logs
        {
            get
            {
                return logs;
            }
        }

        public AlertDevices(string CommunicationPort)
        {
            communicationPort = CommunicationPort;
            // IsCompleted later reports whether this Device's initialization has finished.
            alertDevice = new Device(CommunicationPort, false);
            alertDevice.Initialize(false);
        }

        public bool IsCompleted
        {
            get
            {
                return alertDevice.IsInitializationCompleted;
            }
        }

        public bool IsOffline
        {
            get
            {
                if (alertDevice.ConnectionStateMonior.CurrentState == DeviceConnectionStateMonitor.State.Offline)
                    return true;
                else
                    return false;
            }
        }

        public void Clear()
        {
            logs.Clear();
        }

        public bool Add(AlertLog log)
        {
            // Rejects logs for any other port and returns false, keeping each instance to one
            // port.
            if (log.Port == communicationPort)
            {
                logs.Add(log);
                return true;
            }
            else
                return false;
        }

        public bool IsHidden
        {
            get
            {
                // A device with no logs is hidden, which is the state ClearAlertDeviceLogs leaves
                // every device in.
                if (logs.Count > 0)
                    return false;
                else
                    return true;
            }
        }
    }
}
