/*
 * Feeds DataSetReader raw bytes of a sensor answer in pieces and checks that it joins lines across
 * piece boundaries, counts tuples, groups them under their data set number and reports itself
 * finished only once an End line arrives.
 */
using System.Linq;
using System.Text;
using IXSALIA.Journal.PM25.Communication.Data;
using Xunit;

namespace IXSALIA.Journal.PM25.Tests
{
    public class DataSetReaderTests
    {
        private const string Tuple1 = "2026-12-01 10:00:00;1.00;1.10;1.20;1.30;6.00;7.00;7.20;7.30;7.35;0.50";
        private const string Tuple2 = "2026-12-01 10:01:00;2.00;2.10;2.20;2.30;9.00;9.50;9.70;9.80;9.85;0.60";

        [Fact]
        public void ReadsLinesSplitBetweenPiecesAndFinishesAtEnd()
        {
            var reader = new DataSetReader();
            var answer = "R\nDataSet 7\n" + Tuple1 + "\n" + Tuple2 + "\nEnd\n";

            // The two header lines take 12 characters, so 30 characters end 18 characters into
            // Tuple1, and the reader must keep the unfinished line until the next piece.
            reader.ReadDataTuples(Encoding.UTF8.GetBytes(answer.Substring(0, 30)));
            Assert.False(reader.IsFinished);
            reader.ReadDataTuples(Encoding.UTF8.GetBytes(answer.Substring(30)));

            Assert.True(reader.IsFinished);
            Assert.Equal(2, reader.AmountOfReadDataTuples);
            Assert.Equal(7, reader.DataSets.Single().Number);
            Assert.Equal(new[] {Tuple1, Tuple2}, reader.DataSets.Single().DataTuples);
            Assert.Equal(answer, reader.RawDataAsString);
        }

        [Fact]
        public void WithoutEndIsNotFinished()
        {
            var reader = new DataSetReader();

            reader.ReadDataTuples(Encoding.UTF8.GetBytes("R\nDataSet 1\n" + Tuple1 + "\n"));

            // A tuple counts as soon as its line is complete, even with no End line.
            Assert.False(reader.IsFinished);
            Assert.Equal(1, reader.AmountOfReadDataTuples);
        }
    }
}
