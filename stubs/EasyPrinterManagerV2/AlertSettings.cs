// Stand-in for the host library's alert settings and alert history (EasyPrinterManagerV2.Model.AlertSettings).
// It only reads AlertSettings.xml and AlertHistory.txt from AppConfiguration.EPMInstalledFolder; the host program writes them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Xml.Serialization;
using EasyPrinterManagerV2.Model.Common;
using EasyPrinterManagerV2.Utils;

namespace EasyPrinterManagerV2.Model.AlertSettings
{
    public class AlertSettingsInfo
    {
        public bool IsErrorAlert { get; set; }
        public bool IsWarningAlert { get; set; }
        public bool IsEmailNotification { get; set; }
        /// <summary>Minutes between two monitoring rounds.</summary>
        public int AlertInterval { get; set; }
        /// <summary>Newest history entries read; all of them when 0 or less.</summary>
        public int MaxLogSize { get; set; }
        public EmailAlertConfiguration EPMEmailAlertConfiguration { get; set; } = new EmailAlertConfiguration();
    }

    public class EmailAlertContents
    {
        public string Title { get; set; }
    }

    public class EmailAlertConfiguration
    {
        public string SmtpServer { get; set; }
        public int SmtpPort { get; set; } = 25;
        public string Sender { get; set; }
        public string Recipient { get; set; }
        public EmailAlertContents EmailAlertContents { get; set; } = new EmailAlertContents();

        public void SendEmail(string title, string html)
        {
            using (MailMessage message = new MailMessage(Sender, Recipient, title, html))
            using (SmtpClient client = new SmtpClient(SmtpServer, SmtpPort))
            {
                message.IsBodyHtml = true;
                client.Send(message);
            }
        }
    }

    public class EPMAlertSettings
    {
        private static EPMAlertSettings instance;

        public AlertSettingsInfo AlertSettings { get; private set; }

        private EPMAlertSettings()
        {
            ReLoad();
        }

        public static EPMAlertSettings GetInstance()
        {
            if (instance == null)
                instance = new EPMAlertSettings();
            return instance;
        }

        public void ReLoad()
        {
            string path = Path.Combine(AppConfiguration.EPMInstalledFolder, "AlertSettings.xml");
            if (!File.Exists(path))
            {
                AlertSettings = new AlertSettingsInfo();
                return;
            }
            using (FileStream stream = File.OpenRead(path))
                AlertSettings = (AlertSettingsInfo)new XmlSerializer(typeof(AlertSettingsInfo)).Deserialize(stream);
        }
    }

    public class AlertLog
    {
        public ulong AlertDateTime { get; private set; }
        public string Port { get; private set; }
        public string LogSeverity { get; private set; }
        public string Message { get; private set; }

        /// <summary>
        /// One history line: Unix time, port, severity and message, tab-separated.
        /// </summary>
        public AlertLog(string line)
        {
            string[] fields = line.Split(new[] { '\t' }, 4);
            AlertDateTime = ulong.Parse(fields[0]);
            Port = fields[1];
            LogSeverity = fields[2];
            Message = fields.Length > 3 ? fields[3] : string.Empty;
        }
    }

    public static class AlertHistory
    {
        private static int maxDatabaseSize;

        /// <summary>The entries of the latest monitoring round, once LoadDatabaseInLatestDuration ran.</summary>
        public static List<AlertLog> AlertLOG { get; private set; }

        public static void SetMaxDatabaseSize(int size)
        {
            maxDatabaseSize = size;
        }

        public static ulong GetLatestDuration()
        {
            ulong latest = 0;
            foreach (AlertLog log in ReadDatabase())
                latest = Math.Max(latest, log.AlertDateTime);
            return latest;
        }

        public static void LoadDatabaseInLatestDuration()
        {
            ulong latest = GetLatestDuration();
            AlertLOG = ReadDatabase().Where(log => log.AlertDateTime == latest).ToList();
        }

        private static List<AlertLog> ReadDatabase()
        {
            string path = Path.Combine(AppConfiguration.EPMInstalledFolder, "AlertHistory.txt");
            if (!File.Exists(path))
                return new List<AlertLog>();

            List<string> lines = File.ReadAllLines(path).Where(line => line.Trim().Length > 0).ToList();
            if (maxDatabaseSize > 0 && lines.Count > maxDatabaseSize)
                lines = lines.Skip(lines.Count - maxDatabaseSize).ToList();
            return lines.Select(line => new AlertLog(line)).ToList();
        }
    }

    public static class AlertHtmlEmail
    {
        /// <summary>
        /// An HTML table of the latest round's alerts whose severity the settings select; empty when none is.
        /// </summary>
        public static string GetEmailAlertHtmlString(AlertSettingsInfo settings)
        {
            StringBuilder rows = new StringBuilder();
            foreach (AlertLog log in AlertHistory.AlertLOG ?? new List<AlertLog>())
            {
                if ((settings.IsErrorAlert && log.LogSeverity == "Error") || (settings.IsWarningAlert && log.LogSeverity == "Warning"))
                {
                    rows.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>",
                        WebUtility.HtmlEncode(CommonUtility.UnixTimeStampToDateTime(log.AlertDateTime).ToString()),
                        WebUtility.HtmlEncode(log.Port), WebUtility.HtmlEncode(log.LogSeverity), WebUtility.HtmlEncode(log.Message));
                }
            }
            if (rows.Length == 0)
                return string.Empty;
            return "<html><body><table><tr><th>Time</th><th>Port</th><th>Severity</th><th>Message</th></tr>" + rows + "</table></body></html>";
        }
    }
}
