/*
 * Drives the AlertList singleton end to end through files. Each test writes alert settings, a
 * device table and alert history into AppConfiguration.EPMInstalledFolder, runs a full update,
 * then checks the devices left visible or the mail that arrived. History lines follow the tab
 * layout the AlertLog stub parses, and device lines follow the port, model and state lookup of the
 * Device stub. Mail is caught by SmtpListener, a loopback SMTP server whose port is written into
 * the settings before the update runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EasyPrinterManagerV2.Utils;
using EPM2AlertList.Models;
using Xunit;

namespace EPM2AlertList.Tests
{
    // One class, so that the tests sharing the AlertList singleton and the history never run at once.
    public class AlertListTests
    {
        /// <summary>
        /// Both severities are on and the interval is 5 minutes, which the staleness test relies
        /// on; e-mail stays off because elements left out deserialize to false.
        /// </summary>
        private const string AlertsOn = "<IsErrorAlert>true</IsErrorAlert><IsWarningAlert>true</IsWarningAlert><AlertInterval>5</AlertInterval>";

        /// <summary>
        /// One timestamp is shared by the whole class. Histories stamped with it form the current
        /// round, and Now - 800 falls past the staleness bound.
        /// </summary>
        private static readonly ulong Now = (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// Overwrites all three files the stubs read. The settings argument is inner XML, wrapped
        /// in the AlertSettingsInfo root so XmlSerializer accepts it, and elements left out keep
        /// their defaults of false or 0. With no history lines, AlertHistory.txt is written empty.
        /// </summary>
        private static void WriteData(string settings, string devices, params string[] history)
        {
            string folder = AppConfiguration.EPMInstalledFolder;
            File.WriteAllText(Path.Combine(folder, "AlertSettings.xml"), "<AlertSettingsInfo>" + settings + "</AlertSettingsInfo>");
            File.WriteAllText(Path.Combine(folder, "Devices.txt"), devices);
            File.WriteAllLines(Path.Combine(folder, "AlertHistory.txt"), history);
        }

        /// <summary>
        /// Builds one history line in the order AlertLog splits it: Unix seconds, port, severity
        /// and message, joined by tabs.
        /// </summary>
        private static string Log(ulong time, string port, string severity, string message)
        {
            return string.Join("\t", time, port, severity, message);
        }

        // As App.OnStartup does it: UpdateData, then wait for IsUpdateDataCompleted.
        private static AlertList Update()
        {
            AlertList list = AlertList.GetInstance();
            list.UpdateData();
            // Polls for at most 100 x 100 ms, about 10 s; the Assert then fails the test rather
            // than letting it read half-built data.
            for (int i = 0; i < 100 && !list.IsUpdateDataCompleted; i++)
                Thread.Sleep(100);
            Assert.True(list.IsUpdateDataCompleted);
            return list;
        }

        /// <summary>
        /// The checks judge what is displayed, so devices flagged IsHidden are dropped here.
        /// </summary>
        private static List<AlertDevices> Shown(AlertList list)
        {
            return list.AlertDevices.Where(device => !device.IsHidden).ToList();
        }

        [Fact]
        public void UpdateDataGroupsTheLatestRoundByPort()
        {
            // Only the three entries stamped Now form the latest round. Old jam, 300 s earlier,
            // must not show, and USB001's two entries must keep their file order.
            WriteData(AlertsOn, "USB001\tModel A\tOnline\nUSB002\tModel B\tOnline\n",
                Log(Now - 300, "USB001", "Error", "Old jam"),
                Log(Now, "USB001", "Error", "Paper jam"),
                Log(Now, "USB002", "Warning", "Toner low"),
                Log(Now, "USB001", "Warning", "Drum low"));

            List<AlertDevices> shown = Shown(Update());

            // Ports are sorted before comparing, so the order in which the groups are built does
            // not matter.
            Assert.Equal(new[] { "USB001", "USB002" }, shown.Select(d => d.AlertDevice.DeviceIdentifier.CommunicationPort).OrderBy(p => p));
            AlertDevices first = shown.Single(d => d.AlertDevice.DeviceIdentifier.CommunicationPort == "USB001");
            AlertDevices second = shown.Single(d => d.AlertDevice.DeviceIdentifier.CommunicationPort == "USB002");
            Assert.Equal(new[] { "Paper jam", "Drum low" }, first.Logs.Select(l => l.Message));
            Assert.Equal(new[] { "Toner low" }, second.Logs.Select(l => l.Message));
            Assert.Equal("Model A", first.AlertDevice.Capability.CapabilityData.MDL);
            Assert.Equal("Model B", second.AlertDevice.Capability.CapabilityData.MDL);
            // Both ports are marked Online in Devices.txt.
            Assert.False(first.IsOffline || second.IsOffline);
        }

        [Fact]
        public void RefreshHidesEveryDeviceWhenTheLatestRoundIsStale()
        {
            WriteData(AlertsOn, "USB003\tModel C\tOnline\n", Log(Now, "USB003", "Error", "Paper jam"));
            // This first update shows USB003 on the shared singleton, so the second update proves
            // that a later update hides a device it showed before.
            Assert.NotEmpty(Shown(Update()));

            // 2.5 x 5 minutes is 750 s: a round 800 s old is no longer current.
            WriteData(AlertsOn, "USB003\tModel C\tOnline\n", Log(Now - 800, "USB003", "Error", "Paper jam"));
            Assert.Empty(Shown(Update()));
        }

        [Fact]
        public void OfflineAndUnlistedDevicesReadAsOffline()
        {
            // USB004 is listed as Offline and USB005 is not in Devices.txt at all; the device stub
            // leaves an unlisted port Offline, so both must read as offline.
            WriteData(AlertsOn, "USB004\tModel D\tOffline\n",
                Log(Now, "USB004", "Error", "Paper jam"),
                Log(Now, "USB005", "Error", "Cover open"));

            List<AlertDevices> shown = Shown(Update());

            Assert.Equal(2, shown.Count);
            Assert.All(shown, device => Assert.True(device.IsOffline));
        }

        [Fact]
        public void AlertSettingIsEnabledByErrorOrWarningAlerts()
        {
            // An empty device table and an empty history suffice, since only IsSettingEnabled is
            // checked. E-mail notification alone must leave it disabled, while the warning flag
            // alone enables it.
            WriteData("<IsEmailNotification>true</IsEmailNotification>", "");
            Assert.False(Update().IsSettingEnabled());

            WriteData("<IsWarningAlert>true</IsWarningAlert>", "");
            Assert.True(Update().IsSettingEnabled());
        }

        private static List<string> SendMail(string selection)
        {
            // The listener starts before the settings are written, because the settings need the
            // port it was given.
            using (SmtpListener smtp = new SmtpListener())
            {
                // The history holds one Error and one Warning at Now, so the severity filter shows
                // up in the mail body.
                WriteData(selection + "<AlertInterval>5</AlertInterval><EPMEmailAlertConfiguration><SmtpServer>127.0.0.1</SmtpServer>" +
                    "<SmtpPort>" + smtp.Port + "</SmtpPort><Sender>epm@localhost</Sender><Recipient>admin@localhost</Recipient>" +
                    "<EmailAlertContents><Title>Printer alerts</Title></EmailAlertContents></EPMEmailAlertConfiguration>",
                    "USB006\tModel E\tOnline\n",
                    Log(Now, "USB006", "Error", "Paper jam"),
                    Log(Now, "USB006", "Warning", "Toner low"));

                // SendEmailAlert returns after SmtpClient.Send, which waits for the reply to the
                // closing dot. Serve stores the message before writing that 250 reply, so Messages
                // is complete when read here.
                Update().SendEmailAlert();
                // The list is returned as the using block ends; Dispose only stops the listener,
                // so the list stays readable afterwards.
                return smtp.Messages;
            }
        }

        [Fact]
        public void SendEmailAlertMailsTheSelectedAlerts()
        {
            string message = Assert.Single(SendMail("<IsEmailNotification>true</IsEmailNotification><IsErrorAlert>true</IsErrorAlert><IsWarningAlert>true</IsWarningAlert>"));

            // SmtpClient writes the title as the Subject header inside the DATA block the listener
            // kept.
            Assert.Contains("Subject: Printer alerts", message);
            Assert.Contains("Paper jam", message);
            Assert.Contains("Toner low", message);
        }

        [Fact]
        public void SendEmailAlertLeavesOutUnselectedSeverities()
        {
            string message = Assert.Single(SendMail("<IsEmailNotification>true</IsEmailNotification><IsWarningAlert>true</IsWarningAlert>"));

            Assert.Contains("Toner low", message);
            Assert.DoesNotContain("Paper jam", message);
        }

        [Fact]
        public void SendEmailAlertSendsNothingWhenNotificationIsOff()
        {
            // The SMTP settings are still valid here, so an empty list shows that the notification
            // flag, not a broken server, kept the mail from being sent.
            Assert.Empty(SendMail("<IsErrorAlert>true</IsErrorAlert><IsWarningAlert>true</IsWarningAlert>"));
        }

        /// <summary>
        /// A small SMTP server on 127.0.0.1 that answers every command and keeps each message's DATA.
        /// </summary>
        private sealed class SmtpListener : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free loopback port; Port reads back the one chosen.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly List<string> Messages = new List<string>();

            public SmtpListener()
            {
                listener.Start();
                // Serving runs on a pool thread so the test thread can go on and send. The socket
                // is already listening when the constructor returns, so a connection cannot arrive
                // too early.
                Task.Run(() => Serve());
            }

            public int Port
            {
                get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
            }

            private void Serve()
            {
                // Dispose calls listener.Stop, which makes the waiting AcceptTcpClient throw and
                // so ends the loop and the task.
                try
                {
                    while (true)
                    {
                        // Clients are served one at a time; after QUIT or a closed connection, the
                        // next AcceptTcpClient waits for another.
                        using (TcpClient client = listener.AcceptTcpClient())
                        using (StreamReader reader = new StreamReader(client.GetStream()))
                        using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                        {
                            writer.WriteLine("220 localhost");
                            // data is null between messages and collects body lines while a DATA
                            // block is open.
                            StringBuilder data = null;
                            string line;
                            while ((line = reader.ReadLine()) != null && !line.StartsWith("QUIT"))
                            {
                                // DATA counts as a command only outside a body, so a body line
                                // that starts with DATA is kept as text.
                                if (data == null && line.StartsWith("DATA"))
                                {
                                    data = new StringBuilder();
                                    writer.WriteLine("354 End with .");
                                    continue;
                                }
                                // Inside a body, every line except the lone dot is kept.
                                if (data != null && line != ".")
                                {
                                    data.AppendLine(line);
                                    continue;
                                }
                                // The lone dot ends the message, which is stored before the 250
                                // reply goes out. Every other command also just gets 250.
                                if (data != null)
                                {
                                    Messages.Add(data.ToString());
                                    data = null;
                                }
                                writer.WriteLine("250 OK");
                            }
                            // Sent after QUIT or when the client closes its end of the stream.
                            writer.WriteLine("221 Bye");
                        }
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped
                }
            }

            public void Dispose()
            {
                listener.Stop();
            }
        }
    }
}
