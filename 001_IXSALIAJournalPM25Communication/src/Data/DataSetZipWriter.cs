/*
 * Writes data sets as a ZIP archive of CSV entries: each set becomes one entry named after its
 * number, holding the fixed header row and then its data tuple lines exactly as stored, so the
 * header's eleven columns match each tuple's timestamp and ten values.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace IXSALIA.Journal.PM25.Communication.Data
{
    /// <summary>
    /// Writes data sets into a ZIP file: one entry "DataSet_&lt;n&gt;.csv" per data set, a header row,
    /// then the set's data tuples.
    /// </summary>
    public class DataSetZipWriter
    {
        public const string Header =
            "Timestamp;MC PM1.0;MC PM2.5;MC PM4.0;MC PM10;NC PM0.5;NC PM1.0;NC PM2.5;NC PM4.0;NC PM10;Typical particle size";

        public void Write(FileInfo file, IEnumerable<DataSet> dataSets)
        {
            // FileMode.Create replaces an existing file of the same name instead of adding to it.
            using (var stream = new FileStream(file.FullName, FileMode.Create))
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                foreach (var dataSet in dataSets)
                {
                    var entry = archive.CreateEntry(string.Format("DataSet_{0}.csv", dataSet.Number));
                    // Disposing the writer flushes it and closes the entry stream before the next
                    // entry is created, because in Create mode only one entry can be open at a
                    // time.
                    using (var writer = new StreamWriter(entry.Open()))
                    {
                        writer.WriteLine(Header);
                        foreach (var dataTuple in dataSet.DataTuples)
                        {
                            writer.WriteLine(dataTuple);
                        }
                    }
                }
            }
        }
    }
}
