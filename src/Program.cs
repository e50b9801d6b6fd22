/*
 * Decides, from a settings-page URL and optional local settings, whether a reachable storage
 * device is supported, and can write the result to an XML file. Main reads the -u, -m and -x
 * arguments and an optional ModelCheckSettings.xml beside the executable, then downloads the page
 * and pulls Model and ReadyShareSupportedLevel out of it with GetValue. Depending on
 * DetectionFlags, it resolves the URL's host, gets each IPv4 address's MAC through SendARP and
 * lists its disk shares, and/or runs UPnP discovery through Search and keeps devices with one
 * fixed model name. The findings set isOEM and writeAttributes, which choose what goes into the
 * output file. The exit code is 2 for missing arguments or when nothing is found, and 0 otherwise,
 * including when an exception reaches Main's outer catch.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Xml;
using Trinet.Networking;
using System.Threading;

namespace ModelCheckUtility
{
    class Program
    {
        /// <summary>
        /// Native ARP lookup. DestIP is an IPv4 address as a 32-bit value in the order IPAddress
        /// stores it. PhyAddrLen goes in as the buffer size and comes back as the number of bytes
        /// written to pMacAddr.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("iphlpapi.dll", EntryPoint = "SendARP")]
        public static extern Int32 SendARP(Int32 DestIP, Int32 SrcIP, [System.Runtime.InteropServices.Out] Byte[] pMacAddr, ref Int32 PhyAddrLen);



        /// <summary>
        /// Bit values for the integer in Settings/Flag. They combine, so 3 turns on both
        /// CheckCMDModel and CheckRSLevel. Main tests each bit with a mask, and never tests None.
        /// </summary>
        private enum Flags
        {
            None = 0,
            CheckCMDModel = 1,
            CheckRSLevel = 2,
            CheckOnlySettingsModels = 4,
        }

        /// <summary>
        /// Not a bitmask: Settings/SupportedDevices holds one of these integers, cast without a
        /// range check. It selects which discovery paths run. With any other integer, neither the
        /// share path nor the UPnP path runs, and no equality test below matches.
        /// </summary>
        private enum DetectionFlags
        {
            ReadyShareOnly =0,
            UPnPNASOnly = 1,
            ReadySHAREAndUPnp = 2,
        }


        /// <summary>
        /// Handler for the UPnP library's log event. Each line gets "[UPnP] " plus four spaces per
        /// indent level, so Indent 2 gives eight spaces. Replacing every CRLF carries the same
        /// prefix onto continuation lines of a multi-line entry.
        /// </summary>
        private static void Logging_LogLines(object sender, ManagedUPnP.LogLinesEventArgs a)
        {
            string strIndent = "[UPnP] " + new string(' ', a.Indent * 4);
            Console.WriteLine(strIndent + a.Lines.Replace("\r\n", "\r\n" + strIndent));
        }

        /// <summary>
        /// Runs UPnP discovery, prints each device and its children to the console, and returns the
        /// top-level devices whose printing completed. isAll leaves the search target null so every
        /// device type answers; otherwise only the network storage device type is searched.
        /// </summary>
        private static ManagedUPnP.Devices Search(int timeout, bool isAll, bool verboseLog)
        {
            string target = null;

            Console.WriteLine("Searching for UPnP devices...");
            // A timeout of -1 is printed as Indefinite; any other value is printed in
            // milliseconds.
            Console.WriteLine(string.Format("  Timeout: {0}", timeout == -1 ? "Indefinite" : string.Format("{0} ms", timeout)));
            Console.WriteLine(string.Format("  Search all UPnP devices: {0}", isAll));
            Console.WriteLine(string.Format("  Verbose UPnP Log: {0}", verboseLog));
            Console.WriteLine();

            if (isAll)
            {
                target = null;
            }
            else
            {
                target = "urn:schemas-upnp-org:device:networkstoragedevice:1";
            }

            // Verbose mode switches on the library's global logging and routes its lines through
            // Logging_LogLines.
            if (verboseLog)
            {
                Console.WriteLine("Enabling verbose log...");
                ManagedUPnP.Logging.Enabled = true;
                ManagedUPnP.Logging.LogLines += Logging_LogLines;
                Console.WriteLine();
            }

            bool fromCache = false;
            // Searches over both IPv4 and IPv6, and blocks for up to the given timeout.
            ManagedUPnP.Devices devices = ManagedUPnP.Discovery.FindDevices
                                            (target,
                                            timeout,
                                            0,
                                            out fromCache,
                                            ManagedUPnP.AddressFamilyFlags.InternetworkV4 | ManagedUPnP.AddressFamilyFlags.InternetworkV6,
                                            false);



            Console.WriteLine(string.Format("Found {0} devices, Search Completed.", devices.Count));
            Console.WriteLine();

            // Holds only the devices whose property reads all succeeded, so it can hold fewer
            // items than devices.
            ManagedUPnP.Devices foundDevices = new ManagedUPnP.Devices();
            foreach (ManagedUPnP.Device device in devices)
            {
                // Any exception while reading a property of a device or one of its children is
                // swallowed, and that device is left out of the result.
                try
                {
                    Console.WriteLine(string.Format("Found UPnP device, Host Name =  {0}", device.FriendlyName));
                    Console.WriteLine();
                    Console.WriteLine(string.Format("                   Ip Address =  {0}", device.RootHostAddresses));
                    Console.WriteLine();
                    Console.WriteLine(string.Format("                   UDN =  {0}", device.UniqueDeviceName));
                    Console.WriteLine();
                    Console.WriteLine(string.Format("                   Location =  {0}", device.DocumentURL));
                    Console.WriteLine();
                    Console.WriteLine(string.Format("                   Model Name =  {0}", device.ModelName));
                    Console.WriteLine();
                    Console.WriteLine(string.Format("                   Model Number =  {0}", device.ModelNumber));
                    Console.WriteLine();
                    Console.WriteLine(string.Format("                   Serial Number =  {0}", device.SerialNumber));
                    Console.WriteLine();
                    Console.WriteLine(string.Format("                   Share Path =  {0}", device.SharePath));
                    Console.WriteLine();
                    Console.WriteLine(string.Format("                   Total space =  {0}", device.TotalSpace.ToString()));
                    Console.WriteLine();
                    Console.WriteLine(string.Format("                   Free space =  {0}", device.FreeSpace.ToString()));
                    Console.WriteLine();
                    Console.WriteLine(string.Format("                   Free space =  {0}", device.FreeSpace.ToString()));
                    Console.WriteLine();
                    // Children are printed in the same layout but are not added to the result on
                    // their own; only their parent is returned.
                    foreach (ManagedUPnP.Device childInfo in device.Children)
                    {
                        Console.WriteLine(string.Format("Found UPnP device, Host Name =  {0}", childInfo.FriendlyName));
                        Console.WriteLine();
                        Console.WriteLine(string.Format("                   Ip Address =  {0}", childInfo.RootHostAddresses));
                        Console.WriteLine();
                        Console.WriteLine(string.Format("                   UDN =  {0}", childInfo.UniqueDeviceName));
                        Console.WriteLine();
                        Console.WriteLine(string.Format("                   Location =  {0}", childInfo.DocumentURL));
                        Console.WriteLine();
                        Console.WriteLine(string.Format("                   Model Name =  {0}", childInfo.ModelName));
                        Console.WriteLine();
                        Console.WriteLine(string.Format("                   Model Number =  {0}", childInfo.ModelNumber));
                        Console.WriteLine();
                        Console.WriteLine(string.Format("                   Serial Number =  {0}", childInfo.SerialNumber));
                        Console.WriteLine();
                        Console.WriteLine(string.Format("                   Share Path =  {0}", childInfo.SharePath));
                        Console.WriteLine();
                        Console.WriteLine(string.Format("                   Total space =  {0}", childInfo.TotalSpace.ToString()));
                        Console.WriteLine();
                        Console.WriteLine(string.Format("                   Free space =  {0}", childInfo.FreeSpace.ToString()));
                        Console.WriteLine();
                        Console.WriteLine(string.Format("                   Free space =  {0}", childInfo.FreeSpace.ToString()));
                        Console.WriteLine();
                    }
                    foundDevices.Add(device);
                }
                catch
                { }
            }
            return foundDevices;
        }

        /// <summary>
        /// Returns the process exit code: 2 means required arguments are missing or nothing was
        /// detected, and 0 covers every other path, whether or not a file was written.
        /// </summary>
        static int Main(string[] args)
        {
            try
            {

                // Defaults used when ModelCheckSettings.xml is absent: the command-line model
                // check is on, the level check is off with a required level of 8, both detection
                // paths run, and there are no settings models.
                bool CheckCMDMODEL = true;
                bool ISOEMDevice = true;
                bool CheckSettingsFlagsForOnlyModels = false;
                bool checkRSLevel = false;
                DetectionFlags flag = DetectionFlags.ReadySHAREAndUPnp;
                List<string> settingsModels = new List<string>();
                int requiredLevel = 8;
                string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelCheckSettings.xml");

                string settingsPageUrl = string.Empty;
                List<string> targetModels = new List<string>();
                string outputXMLFilePath = string.Empty;
                // Each switch takes the next argument as its value. -m may repeat and its values
                // are lowercased so later Contains checks ignore case. Unknown arguments are
                // skipped. A switch given last makes args[++i] throw, which the outer catch turns
                // into exit code 0.
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == "-u")
                    {
                        settingsPageUrl = args[++i];
                    }
                    else if (args[i] == "-m")
                    {
                        targetModels.Add(args[++i].ToLower());
                    }
                    else if (args[i] == "-x")
                    {
                        outputXMLFilePath = args[++i];
                    }
                }

                // Both a settings URL and at least one -m model are required.
                if (string.IsNullOrEmpty(settingsPageUrl) || targetModels.Count == 0)
                {
                    return 2;
                }

                // The settings file is optional. When it exists, it replaces the defaults above.
                if (File.Exists(filePath))
                {
                    XmlDocument document = new XmlDocument();
                    // With no resolver, loading does not fetch external DTDs or entities the file
                    // refers to.
                    document.XmlResolver = null;
                    document.Load(filePath);
                    // Settings/Flag must be present once the file exists. A missing node or a
                    // non-numeric value throws, and the outer catch returns 0.
                    XmlNode flagsNode = document.SelectSingleNode("Settings/Flag");
                    int flags = int.Parse(flagsNode.InnerText);//e.g 5 for 101
                    // Each bit is tested on its own. With flags 2, only the level check is on, and
                    // the CMD model check, on by default, is turned off.
                    CheckCMDMODEL = (flags & (int)Flags.CheckCMDModel) == (int)Flags.CheckCMDModel;
                    CheckSettingsFlagsForOnlyModels = (flags & (int)Flags.CheckOnlySettingsModels) == (int)Flags.CheckOnlySettingsModels;
                    checkRSLevel = (flags & (int)Flags.CheckRSLevel) == (int)Flags.CheckRSLevel;
                    // The required level is read only when the level bit is set; otherwise the
                    // default of 8 stays but is not used.
                    if (checkRSLevel)
                    {
                        flagsNode = document.SelectSingleNode("Settings/ReadyShareSupportedLevel");
                        requiredLevel = int.Parse(flagsNode.InnerText);
                    }

                    XmlNode flagsforDeviceType = document.SelectSingleNode("Settings/SupportedDevices");
                    if (flagsforDeviceType != null)
                    {
                        flag = (DetectionFlags)(int.Parse(flagsforDeviceType.InnerText));
                    }

                    // Model names are lowercased and empty entries are skipped. An error inside
                    // the loop keeps whatever names were added before it.
                    XmlNode modelsNode = document.SelectSingleNode("Settings/Models");
                    if (modelsNode != null)
                    {
                        try
                        {
                            XmlNodeList modelNodes = document.SelectNodes("Settings/Models/Model");
                            if (modelNodes != null)
                            {
                                foreach (XmlNode modelNode in modelNodes)
                                {
                                    string inner = modelNode.InnerText;
                                    if (!string.IsNullOrEmpty(inner))
                                    {
                                        settingsModels.Add(inner.ToLower());
                                    }
                                }
                            }
                        }
                        catch
                        { }
                    }
                }
                WebClient client = new WebClient();
                // A null proxy makes the request go straight to the device instead of through the
                // system proxy.
                client.Proxy = null;

                string fullText = "";
                // A failed download ends the run with 2 only in ReadyShareOnly mode. The other
                // modes carry on with empty text and can still succeed through UPnP.
                try
                {
                    fullText = client.DownloadString(settingsPageUrl);
                }
                catch (Exception)
                {
                    if (flag == DetectionFlags.ReadyShareOnly)//just one flag return error here
                    {
                        return 2;
                    }
                    else
                    {
                        fullText = "";
                    }
                }
                // Without page text, the device counts as found only if UPnP turns one up later.
                if (string.IsNullOrEmpty(fullText) == true)
                {
                    ISOEMDevice = false;
                }

                
                List<string> sharePath = new List<string>();
                string model = "";
                string level = "";
                int actual = 0;

                if ( string.IsNullOrEmpty( fullText ) == false )
                {
                    // Each value is the text after "Key=" up to the end of its line. A non-numeric
                    // level makes int.Parse throw, which leads to exit code 0.
                    model = GetValue("Model", fullText);
                    level = GetValue("ReadyShareSupportedLevel", fullText);

                    if (string.IsNullOrEmpty(level) == false)
                    {
                        actual = int.Parse(level);
                    }
                }

                //get the host name from the URL address
                string hostname = settingsPageUrl.Substring(settingsPageUrl.IndexOf("//")+2);
                hostname = hostname.Substring(0, hostname.IndexOf("/"));


                // Maps each resolved IPv4 address, as a string, to its MAC as hyphen-separated hex
                // pairs. Indexing the dictionary overwrites any duplicate address.
                Dictionary<string, string> ipMacPairs = new Dictionary<string, string>();
                if (flag == DetectionFlags.ReadySHAREAndUPnp  ||  flag == DetectionFlags.ReadyShareOnly)
                {
             
                    try
                    {
                        // Resolves the host name, or parses it when it is already an address, into
                        // every address the host has.
                        IPHostEntry localhostDNSResults = System.Net.Dns.GetHostEntry(hostname); //active discovery for host
                        foreach (IPAddress ip in localhostDNSResults.AddressList)
                        {
                            switch (ip.AddressFamily)
                            {
                                case System.Net.Sockets.AddressFamily.InterNetwork:
                                    {
                                        // A MAC fills six bytes. After the call, macAddrLen holds
                                        // the number of bytes actually written, and only those
                                        // bytes are formatted.
                                        byte[] macAddr = new byte[6];
                                        int macAddrLen = macAddr.Length;
                                        SendARP((int)ip.Address, 0, macAddr, ref macAddrLen);
                                        // BitConverter gives two hex digits per byte joined by
                                        // hyphens, so bytes 0x0A and 0x1B become "0A-1B".
                                        string mac = BitConverter.ToString(macAddr, 0, macAddrLen);
                                        ipMacPairs[ip.ToString()] = mac;
                                    }
                                    break;
                                // IPv6 addresses get no MAC lookup and are not added to the map.
                                case System.Net.Sockets.AddressFamily.InterNetworkV6:
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // In ReadyShareOnly mode, a failed lookup is rethrown and ends as exit
                        // code 0. In the other modes, the addresses gathered so far are kept and
                        // the run continues.
                        if (flag == DetectionFlags.ReadyShareOnly)
                        {
                            throw new Exception(ex.Message);
                        }
                    }
                }

                if (sharePath.Count == 0)
                {
                    // For each resolved address, lists the shares at the UNC root "\\address\" and
                    // keeps only the names of disk shares. The first failing enumeration stops the
                    // scan, keeping the names found before it.
                    try
                    {
                        for (int i = 0; i < ipMacPairs.Count; i++)
                        {
                            // The keys are copied into an array on each pass so the loop can reach
                            // an address by position.
                            string[] keys = new string[ipMacPairs.Count];
                            ipMacPairs.Keys.CopyTo(keys, 0);
                            string searchPath = "\\\\" + keys[i] + "\\";
                            ShareCollection shares = ShareCollection.GetShares(searchPath);

                            foreach (Share s in shares)
                            {
                                if (s.ShareType == ShareType.Disk)
                                {
                                    sharePath.Add(s.NetName);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                ManagedUPnP.Devices searchResult = new
                    ManagedUPnP.Devices();
                ManagedUPnP.Devices deviceResult = new ManagedUPnP.Devices();

                // A five-second, non-verbose search over all device types. Only devices whose
                // ModelName equals the fixed name, ignoring case, are kept. In ReadyShareOnly mode
                // this list stays empty.
                if (flag == DetectionFlags.ReadySHAREAndUPnp || flag == DetectionFlags.UPnPNASOnly)
                {
                    searchResult =  Search(5000, true, false);
                    foreach (ManagedUPnP.Device device in searchResult)
                    {
                        if (string.Compare(device.ModelName, "ReadyNAS", true) == 0)
                        {
                            deviceResult.Add(device);
                        }
                    }
                }

                    // Nothing was found: there is no page text and no matching UPnP device.
                    if (ISOEMDevice == false && (deviceResult.Count <= 0))
                    {
                        return 2;
                    }

                    // isOEM decides whether a result is written at all. When writeAttributes is
                    // false, a Device element built from the page model, shares and ARP pairs is
                    // also written. UPnP devices are written either way.
                    bool isOEM = false;
                    //lets return value.
                    bool writeAttributes = true;
                    // ReadyShareOnly needs at least one disk share before any model check.
                    if (flag == DetectionFlags.ReadyShareOnly && (sharePath.Count>0) )
                    {
                        if (CheckSettingsFlagsForOnlyModels)
                        {
                            // The level check is bitwise, so every bit of requiredLevel must be
                            // set in the page value. With requiredLevel 8, the value 12 passes
                            // because 12 & 8 = 8, but 4 fails. With the settings-only bit set, the
                            // -m models are ignored.
                            if (settingsModels.Contains(model.ToLower()) && (!checkRSLevel || ((actual & requiredLevel) == requiredLevel)))
                            {
                                isOEM = true;
                                writeAttributes = false;
                            }
                        }
                        else
                        {
                            // The model passes if the command-line check is off, or if it is in
                            // either the -m list or the settings list. The level check then
                            // applies on its own.
                            if (!CheckCMDMODEL || targetModels.Contains(model.ToLower()) || settingsModels.Contains(model.ToLower()))
                            {
                                if (!checkRSLevel || ((actual & requiredLevel) == requiredLevel))
                                {
                                    isOEM = true;
                                    writeAttributes = false;
                                }
                            }
                        }
                    }
                    
                    // UPnP-only mode reports just the discovered devices and never writes the
                    // page-based Device element.
                    if (flag == DetectionFlags.UPnPNASOnly && deviceResult.Count > 0)
                    {
                        isOEM = true;
                        writeAttributes = true;
                    }

                    // In the combined mode, either source is enough to report success. The same
                    // model and level checks then decide only whether the page-based Device
                    // element is added.
                    if (flag == DetectionFlags.ReadySHAREAndUPnp)
                    {
                        if (deviceResult.Count > 0 || sharePath.Count > 0)
                        {
                            isOEM = true;
                            if (CheckSettingsFlagsForOnlyModels)
                            {
                                if (settingsModels.Contains(model.ToLower()) && (!checkRSLevel || ((actual & requiredLevel) == requiredLevel)))
                                {
                                    writeAttributes = false;
                                }
                            }
                            else
                            {
                                if (!CheckCMDMODEL || targetModels.Contains(model.ToLower()) || settingsModels.Contains(model.ToLower()))
                                {
                                    if (!checkRSLevel || ((actual & requiredLevel) == requiredLevel))
                                    {
                                        writeAttributes = false;
                                    }
                                }
                            }
                        }
                    }

                    // Exit code 0 is returned whether or not a file is written. A file is created
                    // only when -x gave a path.
                    if (isOEM == true)
                    {
                        if (outputXMLFilePath != string.Empty)
                        {
                            // Creates or overwrites the output file. The layout is Result/Devices
                            // with one Device element per reported device.
                            XmlWriter writer = XmlWriter.Create(outputXMLFilePath);
                            try
                            {
                                writer.WriteStartDocument();
                                writer.WriteStartElement("Result");
                                writer.WriteStartElement("Devices");

                                // The page device lists every disk share name under DrivesTypes,
                                // and each ARP address with a non-empty MAC under IPAddresses.
                                if (writeAttributes == false)
                                {
                                    writer.WriteStartElement("Device");
                                    writer.WriteElementString("ModelNumber", model);
                                    writer.WriteStartElement("DrivesTypes");
                                    for (int i = 0; i < sharePath.Count; i++)
                                    {
                                        writer.WriteElementString("DriveType", sharePath[i]);
                                    }
                                    writer.WriteEndElement();
                                    writer.WriteStartElement("IPAddresses");
                                    for (int i = 0; i < ipMacPairs.Count; i++)
                                    {
                                        string[] keys = new string[ipMacPairs.Count];
                                        ipMacPairs.Keys.CopyTo(keys, 0);
                                        string ip = keys[i];
                                        if (!string.IsNullOrEmpty(ip))
                                        {
                                            string mac = string.Empty;
                                            ipMacPairs.TryGetValue(ip, out mac);
                                            if (!string.IsNullOrEmpty(mac))
                                            {
                                                writer.WriteStartElement("DeviceIds");
                                                writer.WriteElementString("IPAddress", ip);
                                                writer.WriteElementString("MAC", mac);
                                                writer.WriteEndElement();
                                            }
                                        }
                                    }
                                    // Closes IPAddresses and then this Device.
                                    writer.WriteEndElement();
                                    writer.WriteEndElement();
                                }

                                // A UPnP device is written only when it has both a share path and
                                // a unique device name.
                                foreach (ManagedUPnP.Device device in deviceResult)
                                {
                                    if (!(string.IsNullOrEmpty(device.SharePath) || string.IsNullOrEmpty(device.UniqueDeviceName)))
                                    {
                                        string driveType = "";
                                        string path = device.SharePath;
                                        // TrimStart removes every leading backslash, so
                                        // "\\server\share\" becomes "server\share\", and TrimEnd
                                        // then gives "server\share".
                                        while (path.IndexOf('\\') == 0)
                                        {
                                            path = path.TrimStart('\\');
                                        }
                                        path = path.TrimEnd('\\');
                                        // The text is split at its first backslash: "server"
                                        // becomes the IPAddress value and "share" the DriveType.
                                        // With no backslash, the whole text is the address and
                                        // DriveType stays empty.
                                        int first = path.IndexOf('\\');
                                        if (first != -1)
                                        {
                                            string tmp = path;
                                            path = tmp.Remove(first, tmp.Length - first);
                                            driveType = tmp.Remove(0, first + 1);
                                        }

                                        writer.WriteStartElement("Device");
                                        writer.WriteElementString("ModelNumber", device.ModelNumber);
                                        writer.WriteStartElement("DrivesTypes");
                                        writer.WriteElementString("DriveType", driveType);
                                        writer.WriteEndElement();
                                        writer.WriteStartElement("IPAddresses");
                                        writer.WriteStartElement("DeviceIds");
                                        writer.WriteElementString("IPAddress", path);
                                        // The device's unique device name is written in the MAC
                                        // element.
                                        writer.WriteElementString("MAC", device.UniqueDeviceName);
                                        writer.WriteEndElement();
                                        writer.WriteEndElement();
                                        writer.WriteEndElement();

                                    }
                                }

                                // Closes Devices and Result, then flushes the file.
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndDocument();
                                writer.Flush();
                            }
                            finally
                            {
                                // The writer is disposed even when writing throws, which releases
                                // the file before the outer catch runs.
                                if (writer != null)
                                {
                                    writer.Dispose();
                                }
                            }
                        }
                        return 0;
                    }
                    return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Returns the text after the first "key=" in fullText, up to the first CR after it, or
        /// else the first LF, or else the end. "Model=AB\r\nX=1" gives "AB". It returns an empty
        /// string when "key=" does not occur. The match can also fall inside a longer key that ends
        /// with this one.
        /// </summary>
        private static string GetValue(string key, string fullText)
        {
            if (fullText.IndexOf(key + "=") < 0)
            {
                return string.Empty;
            }
            string str = fullText.Substring(fullText.IndexOf(key + "=") + key.Length + 1);
            if (str.Contains("\r"))
            {
                return str.Substring(0, str.IndexOf("\r"));
            }
            else if (str.Contains("\n"))
            {
                return str.Substring(0, str.IndexOf("\n"));
            }
            return str;
        }
    }
}
