/*
 * View model for the information dialog. It holds the device and three strings: the software
 * version, the firmware version and the sensor serial number. Its three commands fill these in
 * when executed. Each setter raises PropertyChanged with the property's name passed as a string,
 * so that name must match the property exactly for bound views to refresh.
 */
using IXSALIA.Journal.PM25.Communication;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.Info
{
    public class InfoViewModel : BaseViewModel
    {
        private string softwareVersion;
        private string firmwareVersion;
        private string sensorserialnumber;

        /// <summary>
        /// A public readonly field rather than a property; the commands reach the device through
        /// it.
        /// </summary>
        public readonly PM25Device Device;

        public InfoViewModel(PM25Device device)
        {
            Device = device;
            InitCommands();
        }

        #region exposed commands

        public ReadSoftwareVersionCommand ReadSoftwareVersionCommand { get; set; }

        public ReadFirmwareVersionCommand ReadFirmwareVersionCommand { get; set; }

        public ReadSensorserialnumberCommand ReadSensorserialnumberCommand { get; set; }

        #endregion

        #region exposed properties

        public string SoftwareVersion
        {
            get { return softwareVersion; }
            set
            {
                softwareVersion = value;
                OnPropertyChanged("SoftwareVersion");
            }
        }

        public string FirmwareVersion
        {
            get { return firmwareVersion; }
            set
            {
                firmwareVersion = value;
                OnPropertyChanged("FirmwareVersion");
            }
        }

        public string Sensorserialnumber
        {
            get { return sensorserialnumber; }
            set
            {
                sensorserialnumber = value;
                // The raised name keeps the property's lowercase spelling, and a binding must use
                // that same spelling.
                OnPropertyChanged("Sensorserialnumber");
            }
        }

        #endregion

        private void InitCommands()
        {
            ReadSoftwareVersionCommand = new ReadSoftwareVersionCommand(this);
            ReadFirmwareVersionCommand = new ReadFirmwareVersionCommand(this);
            ReadSensorserialnumberCommand = new ReadSensorserialnumberCommand(this);
        }
    }
}
