// Stand-in for ManagedUPnP, a wrapper of Windows' UPnP API: only the members ModelCheckUtility uses.
// Discovery.FindDevices does real SSDP: an M-SEARCH to the address in the setting SSDP_SEARCH_ADDRESS
// (host:port) or, without it, to the SSDP multicast group of each address family asked; then it reads
// the device description at each LOCATION that answered before the timeout.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace ManagedUPnP
{
    [Flags]
    public enum AddressFamilyFlags
    {
        InternetworkV4 = 1,
        InternetworkV6 = 2,
    }

    public class LogLinesEventArgs : EventArgs
    {
        public LogLinesEventArgs(string lines, int indent)
        {
            Lines = lines;
            Indent = indent;
        }

        public string Lines { get; private set; }

        public int Indent { get; private set; }
    }

    public static class Logging
    {
        public static bool Enabled { get; set; }

        public static event EventHandler<LogLinesEventArgs> LogLines;

        internal static void Log(string lines, int indent)
        {
            if (Enabled && LogLines != null)
            {
                LogLines(null, new LogLinesEventArgs(lines, indent));
            }
        }
    }

    public class Devices : List<Device>
    {
    }

    public class Device
    {
        internal Device(XElement device, string documentURL)
        {
            DocumentURL = documentURL;
            RootHostAddresses = new Uri(documentURL).Host;
            FriendlyName = Value(device, "friendlyName");
            UniqueDeviceName = Value(device, "UDN");
            ModelName = Value(device, "modelName");
            ModelNumber = Value(device, "modelNumber");
            SerialNumber = Value(device, "serialNumber");
            SharePath = Value(device, "sharePath");
            TotalSpace = Value(device, "totalSpace");
            FreeSpace = Value(device, "freeSpace");
            Children = new Devices();
            foreach (XElement child in Elements(device, "deviceList").SelectMany(list => Elements(list, "device")))
            {
                Children.Add(new Device(child, documentURL));
            }
        }

        public string FriendlyName { get; private set; }

        public string RootHostAddresses { get; private set; }

        public string UniqueDeviceName { get; private set; }

        public string DocumentURL { get; private set; }

        public string ModelName { get; private set; }

        public string ModelNumber { get; private set; }

        public string SerialNumber { get; private set; }

        public string SharePath { get; private set; }

        public string TotalSpace { get; private set; }

        public string FreeSpace { get; private set; }

        public Devices Children { get; private set; }

        // by local name: the UPnP elements and a ReadyNAS's own ones stand in different namespaces
        internal static IEnumerable<XElement> Elements(XElement parent, string name)
        {
            return parent.Elements().Where(element => element.Name.LocalName == name);
        }

        private static string Value(XElement device, string name)
        {
            XElement element = Elements(device, name).FirstOrDefault();
            return element == null ? string.Empty : element.Value.Trim();
        }
    }

    public static class Discovery
    {
        private static readonly IPEndPoint MulticastV4 = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);
        private static readonly IPEndPoint MulticastV6 = new IPEndPoint(IPAddress.Parse("ff02::c"), 1900);

        // target: a search target (ST), null for all devices; timeout in ms; maxDevices 0: no cap.
        // Every answer comes from the network, so fromCache is false and useCache changes nothing.
        public static Devices FindDevices(string target, int timeout, int maxDevices, out bool fromCache, AddressFamilyFlags addressFamilies, bool useCache)
        {
            fromCache = false;
            List<IPEndPoint> destinations = new List<IPEndPoint>();
            string setting = Environment.GetEnvironmentVariable("SSDP_SEARCH_ADDRESS");
            if (!string.IsNullOrEmpty(setting))
            {
                destinations.Add(IPEndPoint.Parse(setting));
            }
            else
            {
                if ((addressFamilies & AddressFamilyFlags.InternetworkV4) != 0)
                {
                    destinations.Add(MulticastV4);
                }
                if ((addressFamilies & AddressFamilyFlags.InternetworkV6) != 0)
                {
                    destinations.Add(MulticastV6);
                }
            }

            List<Socket> sockets = new List<Socket>();
            foreach (IPEndPoint destination in destinations)
            {
                string request = "M-SEARCH * HTTP/1.1\r\nHOST: " + destination + "\r\nMAN: \"ssdp:discover\"\r\nMX: "
                    + Math.Clamp(timeout / 1000 - 1, 1, 5) + "\r\nST: " + (target ?? "ssdp:all") + "\r\n\r\n";
                Socket socket = new Socket(destination.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    socket.SendTo(Encoding.ASCII.GetBytes(request), destination);
                    sockets.Add(socket);
                    Logging.Log("M-SEARCH sent to " + destination + ":\r\n" + request.TrimEnd(), 0);
                }
                catch (SocketException e)
                {
                    socket.Dispose();
                    Logging.Log("M-SEARCH to " + destination + " failed: " + e.Message, 0);
                }
            }

            List<string> locations = new List<string>();
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
            byte[] buffer = new byte[8192];
            while (sockets.Count > 0 && (maxDevices == 0 || locations.Count < maxDevices))
            {
                int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0)
                {
                    break;
                }
                List<Socket> readable = new List<Socket>(sockets);
                Socket.Select(readable, null, null, left * 1000);
                foreach (Socket socket in readable)
                {
                    string response = Encoding.ASCII.GetString(buffer, 0, socket.Receive(buffer));
                    string location = response.Split("\r\n")
                        .Where(line => line.StartsWith("LOCATION:", StringComparison.OrdinalIgnoreCase))
                        .Select(line => line.Substring("LOCATION:".Length).Trim()).FirstOrDefault();
                    Logging.Log("Answer with LOCATION " + location, 1);
                    if (!string.IsNullOrEmpty(location) && !locations.Contains(location) && (maxDevices == 0 || locations.Count < maxDevices))
                    {
                        locations.Add(location);
                    }
                }
            }
            sockets.ForEach(socket => socket.Dispose());

            Devices devices = new Devices();
            using (HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }))
            {
                foreach (string location in locations)
                {
                    try
                    {
                        XElement root = XElement.Parse(client.GetStringAsync(location).Result);
                        devices.Add(new Device(Device.Elements(root, "device").First(), location));
                        Logging.Log("Device description read from " + location, 1);
                    }
                    catch (Exception e)
                    {
                        Logging.Log("Device description at " + location + " not read: " + e.Message, 1);
                    }
                }
            }
            return devices;
        }
    }
}
