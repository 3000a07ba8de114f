/*
 * Event data carrying one flag: whether the device is reading.
 */
using System;

namespace IXSALIA.Journal.PM25.Communication.Event
{
    public class ReadingStateEventArgs : EventArgs
    {
        public ReadingStateEventArgs(bool isReading)
        {
            IsReading = isReading;
        }

        public bool IsReading { get; private set; }
    }
}
