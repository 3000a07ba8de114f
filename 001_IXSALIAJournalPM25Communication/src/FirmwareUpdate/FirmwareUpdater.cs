/*
 * Start runs the transfer on a background thread. Transfer reads the whole file into memory and
 * hands it to SendImage. It logs any exception and then raises FirmwareUpdateCompleted with that
 * exception as Error, or null when the transfer succeeds. SendImage swaps in short timeouts for
 * the transfer, sends the length as frame 0 and the image chunks as frames 1 onward, and reports
 * progress after each chunk. A missing or wrong acknowledgement stops the transfer. Both events
 * are raised on the worker thread.
 */
using System;
using System.Buffers.Binary;
using System.ComponentModel;
using System.IO;
using System.Threading;
using IXSALIA.Journal.PM25.Utils.Logging;

namespace IXSALIA.Journal.PM25.Communication.FirmwareUpdate
{
    /// <summary>
    /// Sends an encrypted firmware image (.enc) unchanged to a device in its bootloader: a frame
    /// with the image's length (4 bytes, little-endian), then the image in frames of 64 bytes; the
    /// device acknowledges each frame with 0x06 and decrypts the image itself.
    /// </summary>
    public class FirmwareUpdater
    {
        private const int FrameSize = 64;
        private const byte Acknowledge = 0x06;

        private static readonly ILogger logger = LoggingFactory.GetLogger<FirmwareUpdater>();
        private readonly PM25Device device;
        private readonly FileInfo firmwareFile;

        public FirmwareUpdater(PM25Device device, FileInfo firmwareFile)
        {
            this.device = device;
            this.firmwareFile = firmwareFile;
        }

        public event ProgressChangedEventHandler ProgressChanged;

        public event RunWorkerCompletedEventHandler FirmwareUpdateCompleted;

        /// <summary>
        /// Starts the transfer on a background thread and returns at once.
        /// </summary>
        public void Start()
        {
            new Thread(Transfer) {IsBackground = true}.Start();
        }

        private void Transfer()
        {
            Exception error = null;
            try
            {
                SendImage(System.IO.File.ReadAllBytes(firmwareFile.FullName));
            }
            catch (Exception e)
            {
                logger.Error(String.Format("the firmware update with {0} failed", firmwareFile.FullName), e);
                error = e;
            }

            if (FirmwareUpdateCompleted != null)
            {
                // Cancelled is always false and Result is always null, so subscribers must check
                // Error to tell success from failure.
                FirmwareUpdateCompleted(this, new RunWorkerCompletedEventArgs(null, error, false));
            }
        }

        private void SendImage(byte[] image)
        {
            int readTimeout = device.ReadTimeout;
            int writeTimeout = device.WriteTimeout;
            // Both timeouts use PM25ConnectionUtils' default break during the transfer, and the
            // finally block restores the caller's values even when a frame fails.
            device.ReadTimeout = PM25ConnectionUtils.DefaultBreakBetweenWriteAndReadInMs;
            device.WriteTimeout = PM25ConnectionUtils.DefaultBreakBetweenWriteAndReadInMs;
            try
            {
                // Drains bytes left over from earlier exchanges, so the first byte read below
                // answers the length frame.
                device.ReadRemaining();
                var length = new byte[4];
                BinaryPrimitives.WriteInt32LittleEndian(length, image.Length);
                SendFrame(0, length);

                for (int offset = 0; offset < image.Length; offset += FrameSize)
                {
                    // The last frame is shorter when the length is not a multiple of 64: a
                    // 150-byte image goes out as frames 1 to 3, holding 64, 64 and 22 bytes.
                    int end = Math.Min(offset + FrameSize, image.Length);
                    SendFrame(offset / FrameSize + 1, image[offset..end]);
                    // The product is computed in long so that end * 100 cannot overflow. For a
                    // 150-byte image this gives 42, 85 and 100. An empty image skips the loop, so
                    // the division never sees zero.
                    int percent = (int) ((long) end * 100 / image.Length);
                    if (ProgressChanged != null)
                    {
                        ProgressChanged(this, new ProgressChangedEventArgs(percent, null));
                    }
                }

                logger.Info(String.Format("firmware image of {0} bytes sent", image.Length));
            }
            finally
            {
                device.ReadTimeout = readTimeout;
                device.WriteTimeout = writeTimeout;
            }
        }

        private void SendFrame(int frameNumber, byte[] frame)
        {
            device.SendFrame(frame);
            byte answer = device.Read();
            if (answer != Acknowledge)
            {
                throw new IOException(String.Format("frame {0} was not acknowledged, the device answered 0x{1:X2}",
                    frameNumber, answer));
            }
        }
    }
}
