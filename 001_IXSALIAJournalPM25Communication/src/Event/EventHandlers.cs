/*
 * Delegate signatures for the device's notifications: connection state, live reading state,
 * whether data sets exist, and data set download progress.
 */
namespace IXSALIA.Journal.PM25.Communication.Event
{
    public delegate void ConnectionStateEventHandler(object sender, ConnectionStateEventArgs args);

    public delegate void ReadingStateEventHandler(object sender, ReadingStateEventArgs args);

    public delegate void DatasetStateEventHandler(object sender, DatasetStateEventArgs args);

    public delegate void ReadDataSetProgressEventHandler(object sender, ReadDataSetProgressEventArgs args);
}
