using System.Collections.Generic;

namespace IXSALIA.Journal.PM25.Communication.Data
{
    /// <summary>
    /// A data set stored on the device: its number and its data tuples, each a line
    /// "yyyy-MM-dd HH:mm:ss;&lt;ten values separated by ;&gt;" as the device sends it.
    /// </summary>
    public class DataSet
    {
        public DataSet(int number)
        {
            Number = number;
            DataTuples = new List<string>();
        }

        public int Number { get; private set; }

        public IList<string> DataTuples { get; private set; }
    }
}
