/*
 * Runs a firmware update on a background worker. Execute builds a FirmwareUpdateWorker for the
 * dialog's device and file path, hooks its progress and completion events and starts it. On
 * completion a failure is logged and reported, while success triggers an asynchronous firmware
 * version read whose result, if any, goes into the success message. The invalid-file, failure and
 * success paths each end by closing the dialog.
 */
using System;
using System.ComponentModel;
using JetBrains.Annotations;
using System.Threading.Tasks;
using System.Windows;
using IXSALIA.Journal.PM25.Communication;
using IXSALIA.Journal.PM25.Utils.File;
using IXSALIA.Journal.PM25.Utils.Logging;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.PerformFirmwareUpdate.Command
{
    public class PerformFirmwareUpdateCommand : BaseCommand
    {
        private static readonly ILogger logger = LoggingFactory.GetLogger<PerformFirmwareUpdateCommand>();
        [NotNull] private readonly PerformFirmwareUpdateViewModel viewModel;

        /// <summary>
        /// Replaced on each Execute; RunWorkerCompleted reads this field, so it refers to the most
        /// recently started worker.
        /// </summary>
        [CanBeNull] FirmwareUpdateWorker firmwareUpdateWorker;

        public PerformFirmwareUpdateCommand([NotNull] PerformFirmwareUpdateViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                firmwareUpdateWorker = new FirmwareUpdateWorker(viewModel.Device, viewModel.FirmwareUpdateFilePath);
            }
            catch (InvalidFileException ex)
            {
                logger.Error("could not perform a firmware update", ex);
                MessageBoxUtils.ShowError(Properties.Resources.FirmwareUpdateCouldNotBePerformed + "\n\n" + ex.Message);
                CloseWindow();
                return;
            }

            firmwareUpdateWorker.ProgressChanged += ProgressChanged;
            firmwareUpdateWorker.RunWorkerCompleted += RunWorkerCompleted;
            firmwareUpdateWorker.RunWorkerAsync();
        }

        private void ProgressChanged(object sender, [NotNull] ProgressChangedEventArgs e)
        {
            viewModel.Progress = e.ProgressPercentage;
        }

        private void RunWorkerCompleted(object sender, [NotNull] RunWorkerCompletedEventArgs e)
        {
            // The worker's own property carries the updater's error; e.Error is not used because
            // DoWork itself only waits for completion.
            if (firmwareUpdateWorker.ExceptionDuringExecution != null)
            {
                logger.Error("could not perform a firmware update", firmwareUpdateWorker.ExceptionDuringExecution);
                MessageBoxUtils.ShowError(Properties.Resources.FirmwareUpdateCouldNotBePerformed);
                CloseWindow();
            }
            else
            {
                Task<string> readFirmwareVersionTask = viewModel.Device.ReadFirmwareVersionAsync();
                readFirmwareVersionTask.ContinueWith(prevTask =>
                    {
                        // A failed version read still reports the update as successful, just
                        // without a version.
                        if (prevTask.IsFaulted)
                        {
                            MessageBoxUtils.ShowInformation(
                                Properties.Resources.FirmwareUpdateWasPerformedSuccessfully);
                        }
                        else
                        {
                            string text = string.Format(
                                Properties.Resources.FirmwareUpdateWasPerformedSuccessfullyWithReadVersion,
                                prevTask.Result);
                            MessageBoxUtils.ShowInformation(text);
                        }
                        CloseWindow();
                    }
                    );
            }
        }

        private void CloseWindow()
        {
            // Runs on the dispatcher because the version-read continuation may call it from a
            // worker thread; the last window in Application.Current.Windows is the one closed.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    viewModel.IsClosingAllowed = true;
                    Application.Current.Windows[Application.Current.Windows.Count - 1].Close();
                }));
        }
    }
}
