/*
 * Event data carrying one flag: whether there are no data sets.
 */
using System;

namespace IXSALIA.Journal.PM25.Communication.Event
{
    public class DatasetStateEventArgs : EventArgs
    {
        public DatasetStateEventArgs(bool noDatasets)
        {
            NoDatasets = noDatasets;
        }

        public bool NoDatasets { get; private set; }
    }
}
