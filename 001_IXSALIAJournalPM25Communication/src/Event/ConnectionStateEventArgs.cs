/*
 * Event data carrying one flag: whether the device connection is now open.
 */
using System;

namespace IXSALIA.Journal.PM25.Communication.Event
{
    public class ConnectionStateEventArgs : EventArgs
    {
        public ConnectionStateEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; private set; }
    }
}
