/*
 * Drives one device over a serial port with single-byte commands: each request discards pending
 * input, writes the command, waits, then reads the reply and parses it as text or, for data sets,
 * as a stream fed to a DataSetReader. Connect must run before any command, since every exchange
 * uses the port it opens, and Disconnect sets that port to null again. The Async variants wrap the
 * blocking methods in tasks started on one scheduler per device that runs up to three at a time.
 * Changes to connection, live reading and data availability go through property setters that raise
 * the matching events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXSALIA.Journal.PM25.Communication.Data;
using IXSALIA.Journal.PM25.Communication.Event;
using IXSALIA.Journal.PM25.Utils;
using IXSALIA.Journal.PM25.Utils.Logging;

namespace IXSALIA.Journal.PM25.Communication
{
    public class PM25Device : IDisposable
    {
        #region Fields

        private static readonly ILogger logger = LoggingFactory.GetLogger<PM25Device>();
        /// <summary>
        /// Created by Connect and set to null by Disconnect; the timeout properties and every
        /// command method use it directly, so they need a connected device.
        /// </summary>
        private SerialPort serialPort;
        private bool isConnected;
        private bool isReading;
        /// <summary>
        /// Set by GetAmountOfDataTuples when the device answers "No Data", and reset to false at
        /// the start of each count request.
        /// </summary>
        private bool noDatasets;
        /// <summary>
        /// One scheduler per device instance; every Async method starts its task here, and it runs
        /// at most three of them at once.
        /// </summary>
        private readonly TaskScheduler taskScheduler = new PMTaskScheduler();

        #endregion

        #region ctor
        public PM25Device()
        {
            // Gives Measurements a non-null value before the first live block is parsed.
            Measurements = new Measurements();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Replaced by a new instance each time StartReadingLiveValues receives a block containing
        /// the expected header and a blank line.
        /// </summary>
        public Measurements Measurements { get; set; }
        #endregion

        #region Events

        public event ConnectionStateEventHandler ConnectionStateChanged;

        public event ReadingStateEventHandler ReadingStateChanged;

        public event DatasetStateEventHandler DatasetStateChanged;

        public event ReadDataSetProgressEventHandler ReadDataSetProgressChanged;
        #endregion

        #region Properties

        /// <summary>
        /// Reads and writes the open port's own setting, which Connect initialises to 25 ms, so it
        /// needs an open connection.
        /// </summary>
        public int ReadTimeout
        {
            get { return serialPort.ReadTimeout; }
            set { serialPort.ReadTimeout = value; }
        }

        public int WriteTimeout
        {
            get { return serialPort.WriteTimeout; }
            set { serialPort.WriteTimeout = value; }
        }

        /// <summary>
        /// The getter first checks whether the port closed underneath it, so reading this can flip
        /// the state to false and raise ConnectionStateChanged; the setter raises the event on
        /// every set, even when the value is unchanged.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                CheckForConnection();
                return isConnected;
            }
            set
            {
                isConnected = value;
                TriggerConnectionStateChangedEvent(value);
            }
        }

        /// <summary>
        /// Every set raises ReadingStateChanged, including when StopReadingLiveValues sets false
        /// while it was already false.
        /// </summary>
        public bool IsReading
        {
            get { return isReading; }
            set
            {
                isReading = value;
                TriggerReadingStateChangedEvent(value);
            }
        }

        /// <summary>
        /// Every set raises DatasetStateChanged, so each GetAmountOfDataTuples call raises it at
        /// least once.
        /// </summary>
        public bool NoDatasets
        {
            get { return noDatasets; }
            set
            {
                noDatasets = value;
                TriggerDatasetsStateChangedEvent(value);
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Called from the NoDatasets setter after the field is updated, so the event carries the
        /// new value.
        /// </summary>
        private void TriggerDatasetsStateChangedEvent(bool value)
        {
            if (this.DatasetStateChanged != null)
            {
                DatasetStateChanged(this, new DatasetStateEventArgs(noDatasets));
            }
        }

        /// <summary>
        /// Releases the port if one exists; after Disconnect the field is null, so this does
        /// nothing then.
        /// </summary>
        public void Dispose()
        {
            if (serialPort != null)
            {
                serialPort.Dispose();
            }
        }

        /// <summary>
        /// Progress is a fraction from 0 to 1; ReadDataSets raises it only when it grows, and once
        /// more with 1.0 on completion.
        /// </summary>
        private void TriggerReadDataSetsProgressChangedEvent(double progress)
        {
            if (ReadDataSetProgressChanged != null)
            {
                ReadDataSetProgressChanged(this,new ReadDataSetProgressEventArgs { Progress = progress });
            }
        }

        /// <summary>
        /// Throws if already connected; otherwise disposes any earlier port object, opens a new one
        /// with the fixed settings and marks the device connected only after Open succeeds, so a
        /// failing Open raises no connection event.
        /// </summary>
        public void Connect(string com)
        {
            if (isConnected)
            {
                throw new InvalidOperationException("the device is already connected");
            }

            if (serialPort != null)
            {
                serialPort.Dispose();
            }

            serialPort = new SerialPort
                             {
                                 PortName = com,
                                 BaudRate = PM25ConnectionUtils.BaudRate,
                                 Parity = PM25ConnectionUtils.DeviceParity,
                                 DataBits = PM25ConnectionUtils.Databits,
                                 StopBits = PM25ConnectionUtils.DeviceStopBits,
                                 ReadTimeout = PM25ConnectionUtils.ReadTimeoutInMs,
                                 WriteTimeout = PM25ConnectionUtils.WriteTimeoutInMs
                             };

            serialPort.Open();

            IsConnected = true;
        }

        /// <summary>
        /// Throws if not connected, stops live reading first if it is active, then closes the port,
        /// sets it to null and raises ConnectionStateChanged with false.
        /// </summary>
        public void Disconnect()
        {
            if (!isConnected)
            {
                throw new InvalidOperationException("the device is already disconnected");
            }

            if (isReading)
            {
                StopReadingLiveValues();
            }

            //to be sure that the device does not lost any command 
            Thread.Sleep(1000);

            // Setting the field to null means a later Connect always starts from a fresh
            // SerialPort.
            serialPort.Close();
            serialPort = null;
            IsConnected = false;
        }

        /// <summary>
        /// Raw access to the port stream for callers that build their own frames; none of the
        /// command methods here call these two.
        /// </summary>
        public IEnumerable<byte> ReadRemaining()
        {
            return serialPort.BaseStream.ReadAllBytes();
        }

        public void SendFrame(IEnumerable<byte> frame)
        {
            serialPort.BaseStream.WriteBytes(frame);
        }

        /// <summary>
        /// SerialPort.ReadByte throws TimeoutException if nothing arrives within ReadTimeout; a
        /// return of -1 means end of stream and is turned into an IOException.
        /// </summary>
        public byte Read()
        {
            var readByte = serialPort.ReadByte();

            if (readByte == -1)
            {
                throw new IOException("the single byte could not be read");
            }

            return (byte)readByte;
        }

        public Task<string> ReadFirmwareVersionAsync()
        {
            var task = new Task<string>(ReadFirmwareVersion);
            task.Start(taskScheduler);
            return task;
        }
        
        /// <summary>
        /// Sends a one-byte request, waits the default three seconds, then decodes the whole reply
        /// as UTF-8. After trimming spaces and newlines the reply must hold at least 11 characters,
        /// and everything after the first 11 is returned: a 19-character reply gives its last 8,
        /// and exactly 11 gives an empty string.
        /// </summary>
        public string ReadSensorserialnumberVersion()
        {
            logger.Info("sensorserialnumber will be read");
            byte[] frame = new byte[1];
            frame[0] = 78;

            // The result is discarded so bytes left over from an earlier exchange are not parsed
            // as this reply.
            serialPort.BaseStream.ReadAllBytes();
            serialPort.BaseStream.WriteBytes(frame);
            // The reply is read only once after this fixed wait; anything arriving later stays
            // buffered until the next exchange's discard read.
            Thread.Sleep(PM25ConnectionUtils.DefaultBreakBetweenWriteAndReadInMs);
            var answer = serialPort.BaseStream.ReadAllBytes();

            logger.Debug(String.Format("sensorserialnumber string received: {0}", answer.ToHexString()));
            
            var rawSensorserialnumber = Encoding.UTF8.GetString(answer.ToArray());
            rawSensorserialnumber = rawSensorserialnumber.Trim(new[] { ' ', '\n' });
            if (rawSensorserialnumber.Length < 11)
            {
                throw new IOException("the sensorserialnumber could not be read");
            }

            return rawSensorserialnumber.Substring(11, rawSensorserialnumber.Length - 11);
        }

        public Task<string> ReadSensorserialnumberVersionAsync()
        {
            var task = new Task<string>(ReadSensorserialnumberVersion);
            task.Start(taskScheduler);
            return task;
        }

        /// <summary>
        /// Same exchange as the serial number read with a different command byte: discard pending
        /// input, send, wait three seconds, read once, trim spaces and newlines and drop the first
        /// 11 characters; fewer than 11 characters throws IOException.
        /// </summary>
        public string ReadFirmwareVersion()
        {
            logger.Info("firmware version will be read");
            byte[] frame = new byte[1];
            frame[0] = 86;
            
            serialPort.BaseStream.ReadAllBytes();
            serialPort.BaseStream.WriteBytes(frame);
            Thread.Sleep(PM25ConnectionUtils.DefaultBreakBetweenWriteAndReadInMs);
            var answer = serialPort.BaseStream.ReadAllBytes();

            logger.Debug(String.Format("raw firmware version string received: {0}", answer.ToHexString()));
            
            var rawVersion = Encoding.UTF8.GetString(answer.ToArray());
            rawVersion = rawVersion.Trim(new[] {' ', '\n'});
            if (rawVersion.Length < 11)
            {
                throw new IOException("the firmware version could not be read");
            }

            return rawVersion.Substring(11, rawVersion.Length - 11);
        }

        public Task ResetMeasureDataAsync()
        {
            var task = new Task(ResetMeasureData);
            
            task.Start(taskScheduler);
            return task;
        }

        /// <summary>
        /// Live reading is stopped first, and the loop waits until IsReading is false before the
        /// reset command goes out. The reply, read after two seconds rather than the default three,
        /// must be exactly two bytes whose first byte echoes the command byte; anything else,
        /// including an empty reply, throws IOException.
        /// </summary>
        private void ResetMeasureData()
        {
            // Wait blocks this task until the stop command has been written and IsReading cleared.
            StopReadingLiveValuesAsync().Wait();
            while (IsReading)
            {
                Thread.Sleep(100);
            }

            byte[] frame = new byte[1];
            frame[0] = 68;
            serialPort.BaseStream.ReadAllBytes();
            serialPort.BaseStream.WriteBytes(frame);
            Thread.Sleep(2000);
            var answer = serialPort.BaseStream.ReadAllBytes();

            if (answer.Count() != 2 || answer.First() != 68)
            {
                throw new IOException("the measure data could not be restored");
            }
        }

        public Task PerformFactoryResetAsync()
        {
            var task = new Task(PerformFactoryReset);
            
            task.Start(taskScheduler);
            return task;
        }

        public Task<IEnumerable<DataSet>> ReadDataSetsAsync()
        {
            var task = new Task<IEnumerable<DataSet>>(ReadDataSets);
            
            task.Start(taskScheduler);
            return task;
        }

        /// <summary>
        /// First asks how many data tuples exist; zero, including the "No Data" case, returns an
        /// empty sequence without sending the read command. Otherwise it sends the read command and
        /// polls the port every 200 ms, feeding each chunk to one DataSetReader until it reports
        /// IsFinished. If no bytes arrive for three seconds the loop ends with an IOException
        /// giving the expected and received tuple counts.
        /// </summary>
        private IEnumerable<DataSet> ReadDataSets()
        {
            int amountOfDataTuples = GetAmountOfDataTuples();

            // A negative parsed count is handled like zero.
            if (amountOfDataTuples <= 0)
            {
                return Enumerable.Empty<DataSet>();
            }

            logger.Info(String.Format("begin to read data sets (expected data tuple(s): {0})", amountOfDataTuples));
            byte[] frame = new byte[1];
            frame[0] = 82;

            serialPort.BaseStream.ReadAllBytes();
            serialPort.BaseStream.WriteBytes(frame);
            Thread.Sleep(PM25ConnectionUtils.DefaultBreakBetweenWriteAndReadInMs);

            var lastDataReception = DateTime.Now;
            var dataSetReader = new DataSetReader();
            int readDataTuples = 0;
            double lastProgress = 0;

            do
            {
                // A fresh 1 MiB buffer on each pass; only the first len bytes are passed on, so an
                // empty read adds nothing.
                var buffer = new byte[1024 * 1024];
                int len;

                try
                {
                    len = serialPort.BaseStream.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    len = 0;
                }
                
                var rawBytes = buffer.Take(len).ToList();

                // Only non-empty chunks restart the idle clock, so the three-second limit measures
                // time since the last byte, starting after the initial wait.
                if (rawBytes.Any())
                {
                    lastDataReception = DateTime.Now;
                }

                // The reader receives empty chunks too; its tuple count is cumulative across
                // calls.
                dataSetReader.ReadDataTuples(rawBytes);
                readDataTuples = dataSetReader.AmountOfReadDataTuples;

                double progress;
                if (amountOfDataTuples > 0)
                {
                    // Example: 50 of 200 expected tuples gives 0.25; the event fires only when
                    // this exceeds the last reported value, so polls without new tuples raise
                    // nothing.
                    progress = (double) readDataTuples/amountOfDataTuples;
                    if (progress > lastProgress)
                    {
                        TriggerReadDataSetsProgressChangedEvent(progress);
                        lastProgress = progress;
                    }
                }
                else
                {
                    progress = 0;
                }

                // A finished reader returns at once and raises a final 1.0 even if fewer tuples
                // were counted than expected.
                if (dataSetReader.IsFinished)
                {
                    TriggerReadDataSetsProgressChangedEvent(1.0);
                    logger.Info(String.Format("read {0} data set(s) with {1} data tuple(s) from device", dataSetReader.DataSets.Count(),
                                readDataTuples));
                    return dataSetReader.DataSets;
                }

                Thread.Sleep(200);
            } while (lastDataReception + PM25ConnectionUtils.TimeoutForReceivingAnswerForReadingDataSets > DateTime.Now);

            logger.Debug(String.Format("cannot read data sets from device, raw message:\n{0}", dataSetReader.RawDataAsString));
            throw new IOException(String.Format("the data sets could not be read (expected tuples: {0}, received tuples: {1})", amountOfDataTuples, readDataTuples));
        }

        /// <summary>
        /// Stops live reading, sends the reset command and after one second expects a reply whose
        /// first byte echoes it; on success it disconnects, so callers must Connect again before
        /// further commands. A failed check throws before Disconnect, leaving the port open.
        /// </summary>
        public void PerformFactoryReset()
        {
            StopReadingLiveValuesAsync().Wait();
            while (IsReading)
            {
                Thread.Sleep(100);
            }
            
            byte[] frame = new byte[1];
            frame[0] = 88;
            serialPort.BaseStream.ReadAllBytes();
            serialPort.BaseStream.WriteBytes(frame);
            Thread.Sleep(1000);
            var answer = serialPort.BaseStream.ReadAllBytes();

            if (answer.Count() < 1 || answer.First() != 88)
            {
                throw new IOException("the factory reset could not be performed");
            }

            Disconnect();
        }

        public Task<int> GetAmountOfDataTuplesAsync()
        {
            var task = new Task<int>(GetAmountOfDataTuples);
            task.Start(taskScheduler);
            return task;
        }

        /// <summary>
        /// Clears NoDatasets, sends the count command and reads the reply after three seconds. A
        /// reply containing "No Data" sets NoDatasets and yields 0. Otherwise the reply must be at
        /// least 14 bytes starting with the command byte, and the digits sit from index 14 up to
        /// but not including the last byte: an 18-byte reply gives three digit bytes at indices 14
        /// to 16, parsed with int.Parse, which throws FormatException on non-digits.
        /// </summary>
        private int GetAmountOfDataTuples()
        {
            NoDatasets = false;
            byte[] frame = new[]{(byte)76};
            serialPort.BaseStream.ReadAllBytes();
            serialPort.BaseStream.WriteBytes(frame);
            Thread.Sleep(PM25ConnectionUtils.DefaultBreakBetweenWriteAndReadInMs);
            var answer = serialPort.BaseStream.ReadAllBytes();

            var rawData = Encoding.UTF8.GetString(answer.ToArray());
            if (rawData.Contains("No Data"))
            {
                NoDatasets = true;
                return 0;
            }

            if (answer.Count() < 14 || answer.First() != 76)
            {
                throw new IOException("the amount of data tuples could not be gotten");
            }

            var dataTupelsAsAsciiLength = answer.Count() - 14 - 1;
            var dataTupelsAsAscii = new byte[dataTupelsAsAsciiLength];
            Array.Copy(answer.ToArray(), 14, dataTupelsAsAscii, 0, dataTupelsAsAsciiLength);
            return int.Parse(Encoding.UTF8.GetString(dataTupelsAsAscii));
        }

        /// <summary>
        /// Sends the start command, then keeps reading the port while isReading is true, replacing
        /// Measurements whenever a decoded chunk contains both the "measured values:" header line
        /// and a blank line. Chunks lacking either marker are dropped, not combined with later
        /// reads. After the loop ends it blocks for ten seconds before returning.
        /// </summary>
        public void StartReadingLiveValues()
        {
             var frame = new byte[1];
            frame[0] = 83;

            serialPort.BaseStream.ReadAllBytes();
            serialPort.BaseStream.WriteBytes(frame);

            // The condition reads the field on every pass, so the loop ends once
            // StopReadingLiveValues sets IsReading false from another thread.
            while(isReading)
            {
                var answer = serialPort.BaseStream.ReadAllBytes();
                var rawMeasurements = Encoding.UTF8.GetString(answer.ToArray());
                if (rawMeasurements.IndexOf("measured values:\n") != -1 && rawMeasurements.IndexOf("\n\n")!=-1)
                {
                    logger.Debug(rawMeasurements);
                    Measurements = new Measurements(rawMeasurements);
                }
            }


            Thread.Sleep(10000);
        }

        /// <summary>
        /// On the device's scheduler this task holds one of the three slots until reading stops and
        /// the ten-second pause ends.
        /// </summary>
        public Task StartReadingLiveValuesAsync()
        {
            var task = new Task(StartReadingLiveValues);

            task.Start(taskScheduler);
            return task;
        }

        /// <summary>
        /// Sends the stop command only while a port exists, and clears IsReading in either case,
        /// raising ReadingStateChanged even when nothing was sent.
        /// </summary>
        public void StopReadingLiveValues()
        {
            if (serialPort != null)
            {
              var frame = new byte[1];
               frame[0] = 69;

                serialPort.BaseStream.ReadAllBytes();
                serialPort.BaseStream.WriteBytes(frame);
            }
            IsReading = false;
        }

        /// <summary>
        /// Awaited with Wait by ResetMeasureData, PerformFactoryReset and StartBootloader before
        /// they send their own command.
        /// </summary>
        public Task StopReadingLiveValuesAsync()
        {
            var task = new Task(StopReadingLiveValues);

            task.Start(taskScheduler);
            return task;
        }

        public Task StartBootloaderAsync()
        {
            var task = new Task(StartBootloader);

            task.Start(taskScheduler);
            return task;
        }

        /// <summary>
        /// Same stop-then-command pattern as the resets; the reply, read after three seconds, must
        /// be non-empty and begin with the command byte, otherwise IOException. The connection
        /// stays open on success.
        /// </summary>
        public void StartBootloader()
        {
            StopReadingLiveValuesAsync().Wait();
            while (IsReading)
            {
                Thread.Sleep(100);
            }

            byte[] frame = new byte[1];
            frame[0] = 33;
            serialPort.BaseStream.ReadAllBytes();
            serialPort.BaseStream.WriteBytes(frame);
            Thread.Sleep(PM25ConnectionUtils.DefaultBreakBetweenWriteAndReadInMs);
            var answer = serialPort.BaseStream.ReadAllBytes();

            if (!answer.Any() || answer.First() != 33)
            {
                throw new IOException("the bootloader could not be started");
            }
        }
        #endregion

        #region Event trigger methods

        /// <summary>
        /// Reached through the IsConnected setter, so Connect, Disconnect and CheckForConnection
        /// all raise it.
        /// </summary>
        private void TriggerConnectionStateChangedEvent(bool isConnected)
        {
            if (this.ConnectionStateChanged != null)
            {
                ConnectionStateChanged(this, new ConnectionStateEventArgs(isConnected));
            }
        }

        private void TriggerReadingStateChangedEvent(bool isReading)
        {
            if (ReadingStateChanged != null)
            {
                ReadingStateChanged(this, new ReadingStateEventArgs(isReading));
            }
        }
        #endregion

        /// <summary>
        /// Detects a port that closed without Disconnect, such as an unplugged device: it sets
        /// IsConnected false and raises the event, but keeps the port object so Dispose or a new
        /// Connect can release it.
        /// </summary>
        private void CheckForConnection()
        {
            // plugged device was unplugged and the state must be set manually
            if (serialPort != null && !serialPort.IsOpen)
            {
                IsConnected = false;
            }
        }

        
    }
}
