/*
 * Lists serial ports by asking WMI for plug-and-play entities whose name ends in a COM port in
 * parentheses, returning for each the bare port name and its PnP device ID.
 */
using System.Collections.Generic;
using System.Management;
using System.Text.RegularExpressions;

namespace IXSALIA.Journal.PM25.Utils
{
    /// <summary>
    /// A COM port as Windows' plug-and-play knows it, read through WMI (Windows only: elsewhere
    /// WMI throws a PlatformNotSupportedException).
    /// </summary>
    public class COMPortInfo
    {
        public string Name { get; private set; }

        public string DeviceID { get; private set; }

        public static IEnumerable<COMPortInfo> GetCOMPortsInfo()
        {
            var comPortsInfo = new List<COMPortInfo>();
            using (var searcher = new ManagementObjectSearcher(
                "SELECT Name, PNPDeviceID FROM Win32_PnPEntity WHERE Name LIKE '%(COM%)'"))
            {
                foreach (var entity in searcher.Get())
                {
                    // The WQL LIKE only prefilters and the regex extracts the port: "USB Serial
                    // Device (COM3)" yields COM3, and a name without digits after COM is skipped.
                    var match = Regex.Match((string) entity["Name"], @"\((COM\d+)\)");
                    if (match.Success)
                    {
                        comPortsInfo.Add(new COMPortInfo
                        {
                            Name = match.Groups[1].Value,
                            DeviceID = (string) entity["PNPDeviceID"]
                        });
                    }
                }
            }

            return comPortsInfo;
        }
    }
}
