/*
 * Holds the state of the measure-data export dialog: the device to read from, the target file path
 * and the progress display, with the export command created in the constructor. The command writes
 * Progress, Operation and IsProgressBarIndeterminate while it runs, and these raise
 * PropertyChanged so the bound view updates. MeasureDataExportFilePath and IsClosingAllowed are
 * plain properties without change notification.
 */
using IXSALIA.Journal.PM25.Communication;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.ExportMeasuringData
{
    public class ExportMeasuringDataViewModel : BaseViewModel
    {
        private bool isProgressBarIndeterminate;
        private int progress;
        private string operation;

        public readonly PM25Device Device;

        public ExportMeasuringDataViewModel(PM25Device device)
        {
            Device = device;
            // Device must be set first, because the command's constructor subscribes to an event
            // on it.
            InitCommands();
        }

        #region exposed commands

        public PerformMeasureDataExportCommand PerformMeasureDataExportCommand { get; set; }

        #endregion

        #region exposed properties

        public string MeasureDataExportFilePath { get; set; }

        public bool IsClosingAllowed { get; set; }

        public bool IsProgressBarIndeterminate
        {
            get { return isProgressBarIndeterminate; }
            set
            {
                isProgressBarIndeterminate = value;
                OnPropertyChanged("IsProgressBarIndeterminate");
            }
        }

        public int Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public string Operation
        {
            get { return operation; }
            set
            {
                operation = value;
                OnPropertyChanged("Operation");
            }
        }

        #endregion

        private void InitCommands()
        {
            PerformMeasureDataExportCommand = new PerformMeasureDataExportCommand(this);
        }
    }
}
