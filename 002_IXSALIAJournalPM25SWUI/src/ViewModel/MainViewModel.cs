/*
 * View model for the main window. It owns the one PM25Device, exposes the command objects the
 * window binds to, and mirrors UI state and the latest live values as bindable properties.
 * IsConnected follows the device through the ConnectionStateChanged subscription made in the
 * constructor. Callers outside this class set IsReading, the file paths and the port list. Live
 * values are copied from Device.Measurements once by UpdateMeasurements, or repeatedly by the
 * thread-pool loop in UpdateMeasurementsAsync until the device stops reading. Every setter raises
 * PropertyChanged, even when the value is unchanged.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using IXSALIA.Journal.PM25.Communication;
using IXSALIA.Journal.PM25.Communication.Data;
using IXSALIA.Journal.PM25.Communication.Event;
using IXSALIA.Journal.PM25SW.UI.Command;
using IXSALIA.Journal.PM25SW.UI.ViewModel.Main.Command;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel
{
    public class MainViewModel : BaseViewModel
    {
        private IEnumerable<string> availableComPorts;
        private string selectedComPort;
        private string firmwareUpdateFilePath;
        private string measureDataExportFilePath;
        private bool isConnected;
        /// <summary>
        /// The view's reading flag, separate from Device.IsReading, which is what the live value
        /// loop checks.
        /// </summary>
        private bool isReading;
        /// <summary>
        /// Backing fields for the shown live values; each stays 0 until the first
        /// UpdateMeasurements.
        /// </summary>
        private float mcPM1_0;
        private float mcPM2_5;
        private float mcPM4_0;
        private float mcPM10;
        private float ncPM0_5;
        private float ncPM1_0;
        private float ncPM2_5;
        private float ncPM4_0;
        private float ncPM10;
        private float tps;

        /// <summary>
        /// The one device this view model creates. Because it is readonly, the connection
        /// subscription stays with the same instance for the view model's whole lifetime.
        /// </summary>
        [NotNull] public readonly PM25Device Device;

        public MainViewModel()
        {
            Device = new PM25Device();
            // The handler runs on whichever thread raises the event, so IsConnected may be set off
            // the UI thread.
            Device.ConnectionStateChanged += Device_ConnectionStateChanged;
            InitCommands();
        }

        #region exposed commands

        /// <summary>
        /// InitCommands creates each command once and passes it this view model. These setters
        /// raise no PropertyChanged, so bindings that already exist do not see a command replaced
        /// later.
        /// </summary>
        public UpdateAvailableComPortsCommand UpdateAvailableComPortsCommand { get; set; }

        public ToggleDeviceConnectionStateCommand ToggleDeviceConnectionStateCommand { get; set; }

        public ToggleReadingLiveValuesCommand ToggleReadingLiveValuesCommand { get; set; }

        public StartReadingLiveValuesCommand StartReadingLiveValuesCommand { get; set; }

        public StopReadingLiveValuesCommand StopReadingLiveValuesCommand { get; set; }

        public ResetMeasureDataCommand ResetMeasureDataCommand { get; set; }

        public PerformFactoryResetCommand PerformFactoryResetCommand { get; set; }

        public StartBootloaderCommand StartBootloaderCommand { get; set; }

        public SelectFileForFirmwareUpdateCommand SelectFileForFirmwareUpdateCommand { get; set; }

        public InitiateFirmwareUpdateCommand InitiateFirmwareUpdateCommand { get; set; }

        public SelectFileForMeasureDataExportFileCommand SelectFileForMeasureDataExportFileCommand { get; set; }

        public InitiateMeasureDataExportCommand InitiateMeasureDataExportCommand { get; set; }

        public OpenInfoDialogCommand OpenInfoDialogCommand { get; set; }

        #endregion

        #region exposed properties

        public IEnumerable<string> AvailableComPorts
        {
            get { return availableComPorts; }
            set
            {
                availableComPorts = value;
                OnPropertyChanged("AvailableComPorts");
            }
        }

        /// <summary>
        /// The value is not checked against AvailableComPorts, so any string, including null, is
        /// accepted.
        /// </summary>
        public string SelectedComPort
        {
            get { return selectedComPort; }
            set
            {
                selectedComPort = value;
                OnPropertyChanged("SelectedComPort");
            }
        }

        /// <summary>
        /// Paths are stored as given; nothing here checks that the file exists.
        /// </summary>
        public string FirmwareUpdateFilePath
        {
            get { return firmwareUpdateFilePath; }
            set
            {
                firmwareUpdateFilePath = value;
                OnPropertyChanged("FirmwareUpdateFilePath");
            }
        }

        public string MeasureDataExportFilePath
        {
            get { return measureDataExportFilePath; }
            set
            {
                measureDataExportFilePath = value;
                OnPropertyChanged("MeasureDataExportFilePath");
            }
        }

        /// <summary>
        /// Device_ConnectionStateChanged writes this whenever the device raises its connection
        /// event.
        /// </summary>
        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                isConnected = value;
                OnPropertyChanged("IsConnected");
            }
        }

        public bool IsReading
        {
            get { return isReading; }
            set
            {
                isReading = value;
                OnPropertyChanged("IsReading");
            }
        }

        /// <summary>
        /// The ten value properties follow the order of Measurements: four mass concentrations,
        /// then five number concentrations, then the typical particle size.
        /// </summary>
        public float MCPM1_0
        {
            get { return mcPM1_0; }
            set
            {
                mcPM1_0 = value;
                OnPropertyChanged("MCPM1_0");
            }
        }

        public float MCPM2_5
        {
            get { return mcPM2_5; }
            set
            {
                mcPM2_5 = value;
                OnPropertyChanged("MCPM2_5");
            }
        }

        public float MCPM4_0
        {
            get { return mcPM4_0; }
            set
            {
                mcPM4_0 = value;
                OnPropertyChanged("MCPM4_0");
            }
        }

        public float MCPM10
        {
            get { return mcPM10; }
            set
            {
                mcPM10 = value;
                OnPropertyChanged("MCPM10");
            }
        }

        public float NCPM0_5
        {
            get { return ncPM0_5; }
            set
            {
                ncPM0_5 = value;
                OnPropertyChanged("NCPM0_5");
            }
        }

        public float NCPM1_0
        {
            get { return ncPM1_0; }
            set
            {
                ncPM1_0 = value;
                OnPropertyChanged("NCPM1_0");
            }
        }

        public float NCPM2_5
        {
            get { return ncPM2_5; }
            set
            {
                ncPM2_5 = value;
                OnPropertyChanged("NCPM2_5");
            }
        }

        public float NCPM4_0
        {
            get { return ncPM4_0; }
            set
            {
                ncPM4_0 = value;
                OnPropertyChanged("NCPM4_0");
            }
        }

        public float NCPM10
        {
            get { return ncPM10; }
            set
            {
                ncPM10 = value;
                OnPropertyChanged("NCPM10");
            }
        }

        public float TPS
        {
            get { return tps; }
            set
            {
                tps = value;
                OnPropertyChanged("TPS");
            }
        }

        #endregion

        /// <summary>
        /// Copies the device's latest live values into the shown values.
        /// </summary>
        public void UpdateMeasurements()
        {
            // Device.Measurements is read once, so all ten values come from one object even if the
            // property is replaced meanwhile. It must not be null here.
            Measurements measurements = Device.Measurements;
            // Each assignment raises its own PropertyChanged, so a view may briefly show a mix of
            // old and new values while the copy runs.
            MCPM1_0 = measurements.MC_PM1_0;
            MCPM2_5 = measurements.MC_PM2_5;
            MCPM4_0 = measurements.MC_PM4_0;
            MCPM10 = measurements.MC_PM10;

            NCPM0_5 = measurements.NC_PM0_5;
            NCPM1_0 = measurements.NC_PM1_0;
            NCPM2_5 = measurements.NC_PM2_5;
            NCPM4_0 = measurements.NC_PM4_0;
            NCPM10 = measurements.NC_PM10;

            TPS = measurements.TPS;
        }

        /// <summary>
        /// Copies the device's latest live values into the shown values about once a second, as long as
        /// the device is reading.
        /// </summary>
        public Task UpdateMeasurementsAsync()
        {
            // Runs on a thread-pool thread, so the setters and their PropertyChanged events fire
            // off the UI thread.
            return Task.Run(() =>
                {
                    // The flag is checked before each copy. If the device is not reading when the
                    // task starts, nothing is copied and the task ends at once. After reading
                    // stops, the loop ends within about a second.
                    while (Device.IsReading)
                    {
                        UpdateMeasurements();
                        // The one-second sleep sets the refresh rate: the view shows only the
                        // values present at each wake-up.
                        Thread.Sleep(1000);
                    }
                });
        }

        private void Device_ConnectionStateChanged(object sender, [NotNull] ConnectionStateEventArgs args)
        {
            IsConnected = args.IsConnected;
        }

        /// <summary>
        /// Each command receives this view model and reaches the device and the shown properties
        /// through it.
        /// </summary>
        private void InitCommands()
        {
            UpdateAvailableComPortsCommand = new UpdateAvailableComPortsCommand(this);
            ToggleDeviceConnectionStateCommand = new ToggleDeviceConnectionStateCommand(this);
            ToggleReadingLiveValuesCommand = new ToggleReadingLiveValuesCommand(this);
            StartReadingLiveValuesCommand = new StartReadingLiveValuesCommand(this);
            StopReadingLiveValuesCommand = new StopReadingLiveValuesCommand(this);
            ResetMeasureDataCommand = new ResetMeasureDataCommand(this);
            PerformFactoryResetCommand = new PerformFactoryResetCommand(this);
            StartBootloaderCommand = new StartBootloaderCommand(this);
            SelectFileForFirmwareUpdateCommand = new SelectFileForFirmwareUpdateCommand(this);
            InitiateFirmwareUpdateCommand = new InitiateFirmwareUpdateCommand(this);
            SelectFileForMeasureDataExportFileCommand = new SelectFileForMeasureDataExportFileCommand(this);
            InitiateMeasureDataExportCommand = new InitiateMeasureDataExportCommand(this);
            OpenInfoDialogCommand = new OpenInfoDialogCommand(this);
        }
    }
}
