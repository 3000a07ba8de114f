/*
 * View model for the firmware update dialog. It holds the device, the chosen image path, a
 * bindable progress value and a closing flag, and creates the command that performs the update.
 */
using IXSALIA.Journal.PM25.Communication;
using IXSALIA.Journal.PM25SW.UI.ViewModel.PerformFirmwareUpdate.Command;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.PerformFirmwareUpdate
{
    public class PerformFirmwareUpdateViewModel : BaseViewModel
    {
        private int progress;

        public readonly PM25Device Device;

        public PerformFirmwareUpdateViewModel(PM25Device device)
        {
            Device = device;
            InitCommands();
        }

        #region exposed commands

        public PerformFirmwareUpdateCommand PerformFirmwareUpdateCommand { get; set; }

        #endregion

        #region exposed properties

        /// <summary>
        /// This path and IsClosingAllowed are plain auto-properties that raise no PropertyChanged;
        /// only Progress notifies bound views.
        /// </summary>
        public string FirmwareUpdateFilePath { get; set; }

        public bool IsClosingAllowed { get; set; }

        public int Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                OnPropertyChanged("Progress");
            }
        }

        #endregion

        private void InitCommands()
        {
            PerformFirmwareUpdateCommand = new PerformFirmwareUpdateCommand(this);
        }
    }
}
