using System;

namespace IXSALIA.Journal.PM25.Communication.Event
{
    public class ReadDataSetProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The share of the expected data tuples read so far, from 0.0 to 1.0.
        /// </summary>
        public double Progress { get; set; }
    }
}
