using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IXSALIA.Journal.PM25.Communication.Data
{
    /// <summary>
    /// Reads the device's answer to "read data sets" piece by piece as it arrives: "R", then per set
    /// a line "DataSet &lt;n&gt;" followed by its data tuples, one a line, then "End". A line may be
    /// split between two pieces.
    /// </summary>
    public class DataSetReader
    {
        private readonly Decoder decoder = Encoding.UTF8.GetDecoder();
        private readonly StringBuilder rawData = new StringBuilder();
        private readonly List<DataSet> dataSets = new List<DataSet>();
        private string pendingLine = "";

        public int AmountOfReadDataTuples { get; private set; }

        public bool IsFinished { get; private set; }

        public IEnumerable<DataSet> DataSets
        {
            get { return dataSets; }
        }

        public string RawDataAsString
        {
            get { return rawData.ToString(); }
        }

        public void ReadDataTuples(IEnumerable<byte> bytes)
        {
            var data = bytes.ToArray();
            var chars = new char[decoder.GetCharCount(data, 0, data.Length)];
            decoder.GetChars(data, 0, data.Length, chars, 0);
            var text = new string(chars);
            rawData.Append(text);

            var lines = (pendingLine + text).Split('\n');
            pendingLine = lines.Last();
            foreach (var line in lines.Take(lines.Length - 1).Select(l => l.Trim()))
            {
                ReadLine(line);
            }
        }

        private void ReadLine(string line)
        {
            if (line == "End")
            {
                IsFinished = true;
            }
            else if (line.StartsWith("DataSet "))
            {
                dataSets.Add(new DataSet(int.Parse(line.Substring("DataSet ".Length))));
            }
            else if (line.Length > 0 && dataSets.Any())
            {
                dataSets.Last().DataTuples.Add(line);
                AmountOfReadDataTuples++;
            }
        }
    }
}
