/*
 * Exercises each PM25Device job against a SensorStandIn opened on its port: connection events,
 * version and serial number reads, live values, reading data sets and zipping them, resetting
 * data, factory reset and starting the bootloader. Most tests build a connected device through
 * Connect and dispose both at the end. The sensor's recorded state is then compared with what the
 * device returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXSALIA.Journal.PM25.Communication;
using IXSALIA.Journal.PM25.Communication.Data;
using PM25DeviceStandIn;
using Xunit;

namespace IXSALIA.Journal.PM25.Tests
{
    /// <summary>
    /// Each device job through PM25Device against the sensor's stand-in on a pseudo-terminal.
    /// </summary>
    public class PM25DeviceTests
    {
        /// <summary>
        /// Shared with FirmwareUpdaterTests, which needs a device already connected to the same
        /// port.
        /// </summary>
        internal static PM25Device Connect(SensorStandIn standIn)
        {
            var device = new PM25Device();
            device.Connect(standIn.PortName);
            return device;
        }

        [Fact]
        public void ConnectAndDisconnectRaiseTheConnectionState()
        {
            using var standIn = new SensorStandIn();
            var device = new PM25Device();
            var states = new List<bool>();
            device.ConnectionStateChanged += (sender, args) => states.Add(args.IsConnected);

            device.Connect(standIn.PortName);
            Assert.True(device.IsConnected);
            device.Disconnect();

            Assert.False(device.IsConnected);
            // Exactly one event per call, carrying true and then false.
            Assert.Equal(new[] {true, false}, states);
        }

        [Fact]
        public void ReadsFirmwareVersionAndSerialNumber()
        {
            using var standIn = new SensorStandIn("2.17", "4711C0DE");
            using var device = Connect(standIn);

            Assert.Equal("2.17", device.ReadFirmwareVersion());
            Assert.Equal("4711C0DE", device.ReadSensorserialnumberVersion());
        }

        [Fact]
        public void AnAnswerShorterThanItsPrefixThrows()
        {
            // An empty version leaves the answer with nothing after its prefix, which must throw
            // IOException rather than return an empty string.
            using var standIn = new SensorStandIn(firmwareVersion: "");
            using var device = Connect(standIn);

            Assert.Throws<IOException>(() => device.ReadFirmwareVersion());
        }

        [Fact]
        public async Task ReadsLiveValuesWhileReading()
        {
            using var standIn = new SensorStandIn();
            using var device = Connect(standIn);

            // IsReading is set before the reading starts and is expected to be false again after
            // the stop.
            device.IsReading = true;
            var reading = device.StartReadingLiveValuesAsync();
            // Polls at most 100 times at 100 ms, about ten seconds, until a nonzero PM2.5 mass
            // value shows that a read has landed.
            for (int i = 0; i < 100 && device.Measurements.MC_PM2_5 == 0; i++)
            {
                Thread.Sleep(100);
            }

            var m = device.Measurements;
            var read = new[]
            {
                m.MC_PM1_0, m.MC_PM2_5, m.MC_PM4_0, m.MC_PM10, m.NC_PM0_5,
                m.NC_PM1_0, m.NC_PM2_5, m.NC_PM4_0, m.NC_PM10, m.TPS
            };
            // Reading goes on during the check, so the recorded list is locked while it is
            // searched. Any sent row may match, not only the latest.
            lock (standIn.SentLiveValues)
            {
                Assert.Contains(standIn.SentLiveValues, sent => sent.SequenceEqual(read));
            }

            await device.StopReadingLiveValuesAsync();
            Assert.False(device.IsReading);
            Assert.False(reading.IsFaulted);
        }

        [Fact]
        public async Task ReadsDataSetsAndWritesThemIntoAZip()
        {
            // Two data sets of three tuples give the six counted below.
            using var standIn = new SensorStandIn(dataSetCount: 2, tuplesPerDataSet: 3);
            using var device = Connect(standIn);
            var progress = new List<double>();
            device.ReadDataSetProgressChanged += (sender, args) => progress.Add(args.Progress);

            Assert.Equal(6, await device.GetAmountOfDataTuplesAsync());
            var dataSets = (await device.ReadDataSetsAsync()).ToList();

            Assert.Equal(new[] {1, 2}, dataSets.Select(dataSet => dataSet.Number));
            // The SensorStandIn's DataSets is indexed by data set number, so index 2 matches the
            // second list entry.
            Assert.Equal(standIn.DataSets[2], dataSets[1].DataTuples);
            // Progress is a fraction ending at 1.0, unlike the percentages of the firmware update.
            Assert.Equal(1.0, progress.Last());

            var zip = new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip"));
            new DataSetZipWriter().Write(zip, dataSets);
            using (var archive = ZipFile.OpenRead(zip.FullName))
            {
                Assert.Equal(new[] {"DataSet_1.csv", "DataSet_2.csv"}, archive.Entries.Select(entry => entry.Name));
                using var reader = new StreamReader(archive.GetEntry("DataSet_1.csv").Open());
                // Dropping empty entries and trimming carriage returns lets the check pass with
                // either line ending.
                var lines = reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
                // Each entry holds the header line followed by that data set's tuples in order.
                Assert.Equal(new[] {DataSetZipWriter.Header}.Concat(standIn.DataSets[1]), lines.Select(l => l.TrimEnd('\r')));
            }

            zip.Delete();
        }

        [Fact]
        public async Task NoDataGivesNoDataSets()
        {
            using var standIn = new SensorStandIn(dataSetCount: 0);
            using var device = Connect(standIn);

            Assert.Empty(await device.ReadDataSetsAsync());
            // No data leaves an empty result and sets NoDatasets.
            Assert.True(device.NoDatasets);
        }

        [Fact]
        public async Task ResetMeasureDataClearsTheStoredData()
        {
            using var standIn = new SensorStandIn();
            using var device = Connect(standIn);

            await device.ResetMeasureDataAsync();

            // After the reset the sensor reports zero tuples.
            Assert.Equal(0, await device.GetAmountOfDataTuplesAsync());
            Assert.True(device.NoDatasets);
        }

        [Fact]
        public async Task FactoryResetClearsTheDataAndDisconnects()
        {
            using var standIn = new SensorStandIn();
            using var device = Connect(standIn);

            await device.PerformFactoryResetAsync();

            Assert.Empty(standIn.DataSets);
            // The factory reset also ends the connection.
            Assert.False(device.IsConnected);
        }

        [Fact]
        public async Task StartsTheBootloader()
        {
            using var standIn = new SensorStandIn();
            using var device = Connect(standIn);

            // Passes as long as the call completes without an exception.
            await device.StartBootloaderAsync();
        }
    }
}
