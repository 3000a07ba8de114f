/*
 * Holds the fixed serial settings and timing values used to open and talk to the device, and finds
 * its ports by matching vendor and product ids inside each port's device id.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using IXSALIA.Journal.PM25.Utils;

namespace IXSALIA.Journal.PM25.Communication
{
    public static class PM25ConnectionUtils
    {
        public const UInt16 VID = 0x18EF; 
        public const UInt16 PID = 0xE038; 

        public const int BaudRate = 115200;
        public const Parity DeviceParity = Parity.None;
        public const int Databits = 8;
        public const StopBits DeviceStopBits = StopBits.One;
        /// <summary>
        /// Short read timeout, so ReadDataSets treats each timed-out poll as an empty read rather
        /// than blocking.
        /// </summary>
        public const int ReadTimeoutInMs = 25;
        public const int WriteTimeoutInMs = 10;

        public const int DefaultBreakBetweenWriteAndReadInMs = 3000;
        public static readonly TimeSpan TimeoutForReceivingAnswerForReadingDataSets = TimeSpan.FromSeconds(3);

        public static IEnumerable<string> GetComPorts()
        {
            // X4 gives four uppercase hex digits, so VID becomes "VID_18EF"; a port qualifies only
            // if its device id contains both strings, and its name is returned.
            var hexVid = String.Format("VID_{0:X4}", VID);
            var hexPid = String.Format("PID_{0:X4}", PID);

            IList<string> pmPorts = new List<string>();
            foreach (var comPortInfo in COMPortInfo.GetCOMPortsInfo())
            {
                var pnpDeviceId = comPortInfo.DeviceID;
                if (pnpDeviceId.Contains(hexVid) && pnpDeviceId.Contains(hexPid))
                {
                    pmPorts.Add(comPortInfo.Name);
                }
            }

            return pmPorts;
        }
    }
}
