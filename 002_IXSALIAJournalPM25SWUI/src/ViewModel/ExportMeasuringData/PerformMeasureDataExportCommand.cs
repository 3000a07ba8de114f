/*
 * Exports measure data in two phases. It first reads all data sets from the device asynchronously
 * with determinate progress, then writes them to the chosen file through a zip writer with an
 * indeterminate bar. Progress and status text go to the export view model. Read failure, write
 * failure and success each end with a message box and CloseWindow.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using System.IO;
using System.Windows;
using IXSALIA.Journal.PM25.Communication;
using IXSALIA.Journal.PM25.Communication.Data;
using IXSALIA.Journal.PM25.Communication.Event;
using IXSALIA.Journal.PM25.Utils.Logging;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.ExportMeasuringData
{
    public class PerformMeasureDataExportCommand : BaseCommand
    {
        [NotNull] private static ILogger logger = LoggingFactory.GetLogger<PerformMeasureDataExportCommand>();
        [NotNull] private readonly ExportMeasuringDataViewModel viewModel;

        public PerformMeasureDataExportCommand([NotNull] ExportMeasuringDataViewModel viewModel)
        {
            this.viewModel = viewModel;
            // Attached once here and detached in the read continuation, so it serves only the
            // first run of this instance.
            this.viewModel.Device.ReadDataSetProgressChanged += ReadDataSetsProgressChanged;
        }

        public override void Execute([CanBeNull] object parameter)
        {
            ReadDatasets();
        }

        private void ReadDatasets()
        {
            viewModel.IsProgressBarIndeterminate = false;
            viewModel.Operation = Properties.Resources.ExportMeasureDataRead;
            // Per-run handler that sets Progress directly on whichever thread raises the event.
            viewModel.Device.ReadDataSetProgressChanged += Device_ReadDataSetProgressChanged;

            viewModel.Device.ReadDataSetsAsync().ContinueWith(prevTask =>
                {
                    viewModel.Device.ReadDataSetProgressChanged -= ReadDataSetsProgressChanged;
                    viewModel.Device.ReadDataSetProgressChanged -= Device_ReadDataSetProgressChanged;

                    if (prevTask.IsFaulted)
                    {
                        logger.Error("could not read data sets", prevTask.Exception);
                        MessageBoxUtils.ShowError(Properties.Resources.CouldNotExportMeasureData);
                        CloseWindow();
                        return;
                    }

                    // SaveDatasets is called from this continuation rather than through the
                    // dispatcher.
                    SaveDatasets(prevTask.Result);
                }
                );
        }

        private void Device_ReadDataSetProgressChanged(object sender, [NotNull] ReadDataSetProgressEventArgs args)
        {
            // A Progress of 0.456 gives 45.6, which the int cast truncates to 45.
            viewModel.Progress = (int) (args.Progress*100);
        }

        private void SaveDatasets([NotNull] IEnumerable<DataSet> datasets)
        {
            // The zip write reports no progress, so the bar switches to indeterminate mode.
            viewModel.IsProgressBarIndeterminate = true;
            viewModel.Operation = Properties.Resources.ExportMeasureDataSave;

            var dataSetZipWriter = new DataSetZipWriter();
            try
            {
                dataSetZipWriter.Write(new FileInfo(viewModel.MeasureDataExportFilePath), datasets);
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("could not save measure data export file (file path = {0})",
                    viewModel.MeasureDataExportFilePath), ex);
                // IO and access errors append their message after a blank line; other exceptions
                // show only the generic text.
                if (ex is IOException || ex is UnauthorizedAccessException)
                {
                    MessageBoxUtils.ShowError(Properties.Resources.CouldNotSaveMeasureDataExportFile + "\n\n" +
                                              ex.Message);
                }
                else
                {
                    MessageBoxUtils.ShowError(Properties.Resources.CouldNotSaveMeasureDataExportFile);
                }

                CloseWindow();
                return;
            }

            MessageBoxUtils.ShowInformation(Properties.Resources.ExportMeasureDataSuccessful);
            CloseWindow();
        }

        private void ReadDataSetsProgressChanged(object sender, [NotNull] ReadDataSetProgressEventArgs args)
        {
            // Marshalled with BeginInvoke, so Progress is set on the UI thread without blocking
            // the thread that raised the event.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => viewModel.Progress = (int) (args.Progress*100)));
        }

        private void CloseWindow()
        {
            // Queued on the dispatcher because callers run in task continuations. IsClosingAllowed
            // is set in the same call just before Close, and the window closed is whichever is
            // last in Application.Current.Windows.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    viewModel.IsClosingAllowed = true;
                    Application.Current.Windows[Application.Current.Windows.Count - 1].Close();
                }));
        }
    }
}
