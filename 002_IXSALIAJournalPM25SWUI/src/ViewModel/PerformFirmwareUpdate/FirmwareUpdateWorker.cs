/*
 * Wraps a FirmwareUpdater in a BackgroundWorker after validating the firmware file path. DoWork
 * starts the updater and then polls a flag every 10 ms until the updater's completion event sets
 * it, so the worker completes only after the update itself has finished. The updater's progress is
 * forwarded through ReportProgress. Its error, if any, is kept in ExceptionDuringExecution for the
 * completion handler.
 */
using System;
using System.ComponentModel;
using JetBrains.Annotations;
using System.IO;
using System.Threading;
using IXSALIA.Journal.PM25.Communication;
using IXSALIA.Journal.PM25.Communication.FirmwareUpdate;
using IXSALIA.Journal.PM25.Utils.File;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.PerformFirmwareUpdate
{
    public class FirmwareUpdateWorker : BackgroundWorker
    {
        [NotNull] private readonly PM25Device device;
        [NotNull] private readonly FileInfo firmwareUpdateFile;
        [NotNull] private readonly FirmwareUpdater firmwareUpdater;
        private bool isFirmwareUpdateFinished;

        public FirmwareUpdateWorker([NotNull] PM25Device device, [NotNull] string firmwareUpdateFile)
        {
            // Both checks run before any field is set, so an invalid path throws
            // InvalidFileException and no updater is created.
            if (string.IsNullOrEmpty(firmwareUpdateFile))
            {
                throw new InvalidFileException("Bitte geben Sie eine Datei für das Firmware-Update an.");
            }

            if (!FileUtils.IsFilePathValid(firmwareUpdateFile))
            {
                throw new InvalidFileException(
                    string.Format("Die angegebene Datei ({0}) für das Firmware-Update ist ungültig.",
                        firmwareUpdateFile));
            }

            this.device = device;
            this.firmwareUpdateFile = new FileInfo(firmwareUpdateFile);

            firmwareUpdater = new FirmwareUpdater(this.device, this.firmwareUpdateFile);

            // Required for ReportProgress, which otherwise throws InvalidOperationException.
            WorkerReportsProgress = true;

            DoWork += FirmwareUpdateWorker_DoWork;
            firmwareUpdater.ProgressChanged += FirmwareUpdater_ProgressChanged;
            firmwareUpdater.FirmwareUpdateCompleted += FirmwareUpdater_FirmwareUpdateCompleted;
        }

        [CanBeNull]
        public Exception ExceptionDuringExecution { get; private set; }

        /// <summary>
        /// Also true before the update has run, since no error has been recorded yet.
        /// </summary>
        public bool WasSuccessful
        {
            get { return ExceptionDuringExecution == null; }
        }

        #region private members

        private void FirmwareUpdateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            firmwareUpdater.Start();

            while (!isFirmwareUpdateFinished)
            {
                Thread.Sleep(10);
            }
        }

        private void FirmwareUpdater_ProgressChanged(object sender, [NotNull] ProgressChangedEventArgs e)
        {
            ReportProgress(e.ProgressPercentage, e.UserState);
        }

        private void FirmwareUpdater_FirmwareUpdateCompleted(object sender, [NotNull] RunWorkerCompletedEventArgs e)
        {
            // The error is stored before the flag is set, so DoWork exits only once the error is
            // available to RunWorkerCompleted.
            ExceptionDuringExecution = e.Error;
            isFirmwareUpdateFinished = true;
        }
        #endregion
    }
}
