/*
 * Drives a whole firmware update through FirmwareUpdater to a SensorStandIn reached through
 * PM25Device. Update writes the image to a temporary file, collects every reported percentage and
 * awaits the completion event, so each test can inspect the error and what the sensor received.
 * With the bootloader started first, the image goes through; without it, the update fails at its
 * first frame. FileUtils.IsFilePathValid is checked as well.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using IXSALIA.Journal.PM25.Communication;
using IXSALIA.Journal.PM25.Communication.FirmwareUpdate;
using IXSALIA.Journal.PM25.Utils.File;
using PM25DeviceStandIn;
using Xunit;

namespace IXSALIA.Journal.PM25.Tests
{
    /// <summary>
    /// The firmware update through FirmwareUpdater against the stand-in's bootloader.
    /// </summary>
    public class FirmwareUpdaterTests
    {
        private static async Task<RunWorkerCompletedEventArgs> Update(PM25Device device, byte[] image, List<int> progress)
        {
            var file = new FileInfo(Path.GetTempFileName());
            File.WriteAllBytes(file.FullName, image);
            // Bridges the completion event to a task; WaitAsync turns a missing event into a
            // TimeoutException after 30 seconds.
            var completed = new TaskCompletionSource<RunWorkerCompletedEventArgs>();
            var updater = new FirmwareUpdater(device, file);
            updater.ProgressChanged += (sender, args) => progress.Add(args.ProgressPercentage);
            updater.FirmwareUpdateCompleted += (sender, args) => completed.SetResult(args);

            updater.Start();
            var result = await completed.Task.WaitAsync(TimeSpan.FromSeconds(30));
            file.Delete();
            return result;
        }

        [Fact]
        public async Task SendsTheImageToTheBootloader()
        {
            using var standIn = new SensorStandIn("1.04");
            using var device = PM25DeviceTests.Connect(standIn);
            var image = new byte[200];
            // A fixed seed gives the same 200 bytes on every run.
            new Random(7).NextBytes(image);
            var progress = new List<int>();

            await device.StartBootloaderAsync();
            var result = await Update(device, image, progress);

            Assert.Null(result.Error);
            // These are 64, 128, 192 and 200 of the 200 bytes as percentages.
            Assert.Equal(new[] {32, 64, 96, 100}, progress);
            Assert.Equal(image, standIn.ReceivedFirmware);
            Assert.Equal("1.04", device.ReadFirmwareVersion());
        }

        [Fact]
        public async Task AnUpdateWithoutTheBootloaderEndsWithAnError()
        {
            using var standIn = new SensorStandIn();
            using var device = PM25DeviceTests.Connect(standIn);

            // out of the bootloader the sensor takes the length frame's first byte, 86 = 'V', as a command
            var result = await Update(device, new byte[86], new List<int>());

            // The failure arrives as the completed event's Error, not as a thrown exception.
            Assert.IsType<IOException>(result.Error);
            Assert.Contains("frame 0", result.Error.Message);
            Assert.Null(standIn.ReceivedFirmware);
        }

        [Fact]
        public void IsFilePathValidOnlyForAnExistingFile()
        {
            var file = Path.GetTempFileName();

            // GetTempFileName creates the file, so the path is valid until the file is deleted.
            Assert.True(FileUtils.IsFilePathValid(file));
            File.Delete(file);
            Assert.False(FileUtils.IsFilePathValid(file));
        }
    }
}
