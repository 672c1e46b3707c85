// Stand-in for the host library's device manager (EasyPrinterManagerV2.Model.DeviceMgr): no device is talked to;
// each device is looked up in Devices.txt in AppConfiguration.EPMInstalledFolder.
using System.Diagnostics;
using System.IO;
using EasyPrinterManagerV2.Utils;

namespace EasyPrinterManagerV2.Model.DeviceMgr
{
    public class Device
    {
        public bool IsInitializationCompleted { get; private set; }
        public DeviceConnectionStateMonitor ConnectionStateMonior { get; private set; } = new DeviceConnectionStateMonitor();
        public DeviceCapability Capability { get; private set; } = new DeviceCapability();
        public DeviceIdentifier DeviceIdentifier { get; private set; } = new DeviceIdentifier();
        public DeviceInformation DeviceInfomation { get; private set; } = new DeviceInformation();

        /// <param name="communicationPort">The port the device is reached at.</param>
        /// <param name="connect">The host's flag to connect the device; the stand-in only reads Devices.txt.</param>
        public Device(string communicationPort, bool connect)
        {
            DeviceIdentifier.CommunicationPort = communicationPort;
        }

        /// <summary>
        /// Looks the port up in Devices.txt: port, model, Online or Offline, then optionally an image file and a troubleshooting link.
        /// A port that is not listed is offline.
        /// </summary>
        public void Initialize(bool connect)
        {
            string path = Path.Combine(AppConfiguration.EPMInstalledFolder, "Devices.txt");
            string[] lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
            foreach (string line in lines)
            {
                string[] fields = line.Split('\t');
                if (fields.Length < 3 || fields[0] != DeviceIdentifier.CommunicationPort)
                    continue;

                Capability.CapabilityData.MDL = fields[1];
                if (fields[2] == "Online")
                    ConnectionStateMonior.CurrentState = DeviceConnectionStateMonitor.State.Online;
                if (fields.Length > 3 && fields[3].Length > 0)
                    DeviceInfomation.DeviceImage = File.ReadAllBytes(Path.Combine(AppConfiguration.EPMInstalledFolder, fields[3]));
                if (fields.Length > 4)
                    DeviceInfomation.Troubleshooting = new LinkingManual(fields[4]);
                break;
            }
            IsInitializationCompleted = true;
        }
    }

    public class DeviceConnectionStateMonitor
    {
        public enum State
        {
            Online,
            Offline
        }

        public State CurrentState { get; internal set; } = State.Offline;
    }

    public class DeviceCapability
    {
        public CapabilityData CapabilityData { get; private set; } = new CapabilityData();
    }

    public class CapabilityData
    {
        /// <summary>Model name.</summary>
        public string MDL { get; internal set; }
    }

    public class DeviceIdentifier
    {
        public string CommunicationPort { get; internal set; }
    }

    public class DeviceInformation
    {
        internal LinkingManual Troubleshooting = new LinkingManual(null);

        /// <summary>The device image file's bytes, null without one.</summary>
        public byte[] DeviceImage { get; internal set; }

        public LinkingManual GetTroubleshooting()
        {
            return Troubleshooting;
        }
    }

    public class LinkingManual
    {
        private readonly string link;

        public LinkingManual(string link)
        {
            this.link = link;
        }

        public bool IsEnabled()
        {
            return !string.IsNullOrEmpty(link);
        }

        public void Launch()
        {
            Process.Start(link);
        }
    }
}
