/*
 * STAND-IN for the PM2.5 sensor, which we don't have: not a product. It opens a Linux
 * pseudo-terminal and answers the sensor's serial protocol on it from its own state, so that
 * PM25Device.Connect(PortName) talks to it through System.IO.Ports.
 *   V firmware version, N serial number, L amount of data tuples, R read data sets,
 *   D reset measured data, X factory reset, ! start bootloader, S / E start / stop live values.
 * In its bootloader it takes a length frame (4 bytes, little-endian) and the image in frames of
 * 64 bytes, answers 0x06 to each frame and keeps the image; it cannot decrypt it, so its firmware
 * version stays. After the image's last byte it answers commands again.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace PM25DeviceStandIn
{
    public class SensorStandIn : IDisposable
    {
        public static readonly string[] ValueNames =
        {
            "MC PM1.0", "MC PM2.5", "MC PM4.0", "MC PM10", "NC PM0.5",
            "NC PM1.0", "NC PM2.5", "NC PM4.0", "NC PM10", "typical particle size"
        };

        private const int O_RDWR = 2, O_NOCTTY = 0x100;

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);

        private readonly object writeLock = new object();
        private readonly FileStream master;
        private readonly int slave;
        private readonly Random random = new Random();
        private volatile bool streaming;
        private volatile bool disposed;
        private List<byte> bootloaderInput;

        public SensorStandIn(string firmwareVersion = "1.04", string serialNumber = "0815A1B2",
                                 int dataSetCount = 2, int tuplesPerDataSet = 5)
        {
            FirmwareVersion = firmwareVersion;
            SerialNumber = serialNumber;
            DataSets = GenerateDataSets(dataSetCount, tuplesPerDataSet);
            SentLiveValues = new List<float[]>();

            int masterFd = posix_openpt(O_RDWR | O_NOCTTY);
            if (masterFd < 0 || grantpt(masterFd) != 0 || unlockpt(masterFd) != 0)
            {
                throw new IOException("no pseudo-terminal could be opened: errno " + Marshal.GetLastWin32Error());
            }

            PortName = Marshal.PtrToStringAnsi(ptsname(masterFd));
            // keep the terminal's other side open, so that it outlives a disconnect of the client
            slave = open(PortName, O_RDWR | O_NOCTTY);
            var termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);

            master = new FileStream(new SafeFileHandle((IntPtr) masterFd, true), FileAccess.ReadWrite, 1);
            new Thread(AnswerCommands) {IsBackground = true}.Start();
            new Thread(StreamLiveValues) {IsBackground = true}.Start();
        }

        /// <summary>The terminal's path: the port name that PM25Device.Connect takes.</summary>
        public string PortName { get; private set; }

        public string FirmwareVersion { get; private set; }

        public string SerialNumber { get; private set; }

        /// <summary>The stored data sets: per set number its data tuple lines.</summary>
        public SortedDictionary<int, List<string>> DataSets { get; private set; }

        /// <summary>The last firmware image received in the bootloader.</summary>
        public byte[] ReceivedFirmware { get; private set; }

        /// <summary>The values of every live block sent, in order.</summary>
        public List<float[]> SentLiveValues { get; private set; }

        private SortedDictionary<int, List<string>> GenerateDataSets(int dataSetCount, int tuplesPerDataSet)
        {
            var dataSets = new SortedDictionary<int, List<string>>();
            var time = DateTime.Now.Date.AddDays(-dataSetCount);
            for (int number = 1; number <= dataSetCount; number++)
            {
                dataSets[number] = Enumerable.Range(0, tuplesPerDataSet)
                    .Select(i => time.AddDays(number).AddMinutes(i).ToString("yyyy-MM-dd HH:mm:ss") + ";" +
                                 string.Join(";", NextValues().Select(Format)))
                    .ToList();
            }

            return dataSets;
        }

        /// <summary>Values that drift from call to call, as a sensor's do.</summary>
        private float[] NextValues()
        {
            float mass = 5 + (float) random.NextDouble() * 20;
            return new[]
            {
                mass, mass * 1.1f, mass * 1.15f, mass * 1.2f, mass * 6f,
                mass * 7f, mass * 7.2f, mass * 7.3f, mass * 7.35f, 0.4f + (float) random.NextDouble() * 0.4f
            }.Select(v => (float) Math.Round(v, 2)).ToArray();
        }

        private static string Format(float value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private void Send(string text)
        {
            Send(Encoding.UTF8.GetBytes(text));
        }

        private void Send(byte[] bytes)
        {
            lock (writeLock)
            {
                master.Write(bytes, 0, bytes.Length);
                master.Flush();
            }
        }

        private void AnswerCommands()
        {
            var buffer = new byte[1];
            try
            {
                while (!disposed && master.Read(buffer, 0, 1) == 1)
                {
                    if (bootloaderInput != null)
                    {
                        ReceiveFirmware(buffer[0]);
                    }
                    else
                    {
                        Answer((char) buffer[0]);
                    }
                }
            }
            catch (IOException)
            {
                // the terminal was closed
            }
        }

        private void Answer(char command)
        {
            switch (command)
            {
                case 'V':
                    Send("V Version: " + FirmwareVersion + "\n");
                    break;
                case 'N':
                    Send("N SerialNo:" + SerialNumber + "\n");
                    break;
                case 'L':
                    int tuples = DataSets.Values.Sum(set => set.Count);
                    Send(tuples == 0 ? "L No Data\n" : "L Data tuples: " + tuples + "\n");
                    break;
                case 'R':
                    var answer = new StringBuilder("R\n");
                    foreach (var dataSet in DataSets)
                    {
                        answer.Append("DataSet " + dataSet.Key + "\n");
                        dataSet.Value.ForEach(tuple => answer.Append(tuple + "\n"));
                    }

                    Send(answer.Append("End\n").ToString());
                    break;
                case 'D':
                case 'X':
                    DataSets.Clear();
                    Send(command + "\n");
                    break;
                case '!':
                    bootloaderInput = new List<byte>();
                    Send("!\n");
                    break;
                case 'S':
                    streaming = true;
                    break;
                case 'E':
                    streaming = false;
                    break;
            }
        }

        private void ReceiveFirmware(byte value)
        {
            bootloaderInput.Add(value);
            int imageBytes = bootloaderInput.Count - 4;
            if (imageBytes < 0)
            {
                return;
            }

            int imageLength = BinaryPrimitives.ReadInt32LittleEndian(CollectionsMarshal.AsSpan(bootloaderInput));
            if (imageBytes % 64 == 0 || imageBytes == imageLength)
            {
                Send(new byte[] {0x06});
            }

            if (imageBytes == imageLength)
            {
                ReceivedFirmware = bootloaderInput.Skip(4).ToArray();
                bootloaderInput = null;
            }
        }

        private void StreamLiveValues()
        {
            while (!disposed)
            {
                Thread.Sleep(1000);
                if (!streaming)
                {
                    continue;
                }

                var values = NextValues();
                var block = new StringBuilder("measured values:\n");
                for (int i = 0; i < values.Length; i++)
                {
                    block.Append("\t" + Format(values[i]) + " " + ValueNames[i] + "\n");
                }

                lock (SentLiveValues)
                {
                    SentLiveValues.Add(values);
                }

                Send(block.Append("\n").ToString());
            }
        }

        public void Dispose()
        {
            disposed = true;
            close(slave);
            master.Dispose();
        }
    }
}
