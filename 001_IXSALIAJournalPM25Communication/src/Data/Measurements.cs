using System;
using System.Globalization;
using System.Linq;

namespace IXSALIA.Journal.PM25.Communication.Data
{
    /// <summary>
    /// One block of live values: mass concentrations (MC), number concentrations (NC) and the
    /// typical particle size (TPS).
    /// </summary>
    public class Measurements
    {
        private const string BlockHeader = "measured values:\n";

        public Measurements()
        {
        }

        /// <summary>
        /// Parses a live block: the header, then ten lines "\t&lt;value&gt; &lt;name&gt;" in the
        /// order of the properties below.
        /// </summary>
        public Measurements(string block)
        {
            var values = block.Substring(block.IndexOf(BlockHeader, StringComparison.Ordinal) + BlockHeader.Length)
                .Split('\n')
                .Take(10)
                .Select(line => float.Parse(line.Trim().Split(' ')[0], CultureInfo.InvariantCulture))
                .ToArray();

            MC_PM1_0 = values[0];
            MC_PM2_5 = values[1];
            MC_PM4_0 = values[2];
            MC_PM10 = values[3];
            NC_PM0_5 = values[4];
            NC_PM1_0 = values[5];
            NC_PM2_5 = values[6];
            NC_PM4_0 = values[7];
            NC_PM10 = values[8];
            TPS = values[9];
        }

        public float MC_PM1_0 { get; set; }
        public float MC_PM2_5 { get; set; }
        public float MC_PM4_0 { get; set; }
        public float MC_PM10 { get; set; }
        public float NC_PM0_5 { get; set; }
        public float NC_PM1_0 { get; set; }
        public float NC_PM2_5 { get; set; }
        public float NC_PM4_0 { get; set; }
        public float NC_PM10 { get; set; }
        public float TPS { get; set; }
    }
}
