/*
 * Switches live-value reading on or off depending on the device state. Starting sets the device's
 * IsReading flag and launches the asynchronous read, whose continuation clears the flag and
 * reports a fault. It then starts the view model's asynchronous measurement updates without
 * waiting for the read to begin. Stopping starts the asynchronous stop and clears the view model's
 * IsReading flag at once.
 */
using System;
using JetBrains.Annotations;
using IXSALIA.Journal.PM25.Utils.Logging;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.Main.Command
{
    public class ToggleReadingLiveValuesCommand : BaseCommand
    {
        [NotNull]
        private static ILogger logger = LoggingFactory.GetLogger<ToggleReadingLiveValuesCommand>();

        [NotNull] private readonly MainViewModel viewModel;

        public ToggleReadingLiveValuesCommand([NotNull] MainViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            // Connected and idle starts reading. A device still flagged as reading is stopped even
            // if disconnected. Disconnected and idle does nothing.
            if (viewModel.Device.IsConnected && !viewModel.Device.IsReading)
            {
                StartReading();
                return;
            }
            if (viewModel.Device.IsReading)
            {
                StopReading();
            }
        }

        private void StartReading()
        {
            // The catch sees only exceptions thrown synchronously while starting the two calls;
            // faults inside the read task go to the continuation.
            try
            {
                viewModel.Device.IsReading = true;

                viewModel.Device.StartReadingLiveValuesAsync().ContinueWith(prevTask =>
                    {
                        if (prevTask.IsFaulted)
                        {
                            viewModel.Device.IsReading = false;
                            logger.Error("could not read from device ", prevTask.Exception);
                            MessageBoxUtils.ShowError(Properties.Resources.CannotDisconnect);
                        }
                    });

                viewModel.UpdateMeasurementsAsync();
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(Properties.Resources.CannotDisconnect);
                logger.Error("could not read from device ", ex);
                return;
            }

            logger.Info("reading from device");
        }

        private void StopReading()
        {
            try
            {
                // The stop task is not awaited, so the flag is cleared and success is logged
                // before the device has stopped.
                viewModel.Device.StopReadingLiveValuesAsync();
                viewModel.IsReading = false;
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(Properties.Resources.CannotDisconnect);
                logger.Error("could not stop reading from device", ex);
                return;
            }

            logger.Info("stopped reading from device");
        }
    }
}
