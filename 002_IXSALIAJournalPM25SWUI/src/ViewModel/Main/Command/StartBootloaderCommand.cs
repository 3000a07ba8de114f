/*
 * Starts the device bootloader after the user confirms, as an asynchronous device call whose
 * continuation shows either a success or an error message and logs faults. Execute does nothing
 * while the device is disconnected or when the user declines, and returns before the bootloader
 * start has completed.
 */
using System;
using JetBrains.Annotations;
using IXSALIA.Journal.PM25.Utils.Logging;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.Main.Command
{
    public class StartBootloaderCommand : BaseCommand
    {
        [NotNull] private static ILogger logger = LoggingFactory.GetLogger<StartBootloaderCommand>();
        [NotNull] private readonly MainViewModel viewModel;

        public StartBootloaderCommand([NotNull] MainViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute([NotNull] object parameter)
        {
            if (!this.viewModel.Device.IsConnected)
            {
                return ;
            }

            if (!MessageBoxUtils.ShowQuestion(Properties.Resources.ShouldBootloaderBeStarted,
                        Properties.Resources.ShouldBootloaderBeStartedTitle))
            {
                return;
            }

            // The returned task is not awaited; its continuation handles the outcome, and only
            // IsFaulted counts as failure.
            viewModel.Device.StartBootloaderAsync().ContinueWith(prevTask =>
            {
                if (prevTask.IsFaulted)
                {
                    MessageBoxUtils.ShowError(Properties.Resources.BootloaderCouldNotBeStartedSuccessfully);
                    logger.Error(
                        "the bootloader could not be started successfully or is already started",
                        prevTask.Exception);
                    return;
                }

                MessageBoxUtils.ShowInformation(Properties.Resources.BootloaderWasStartedSuccessfully);
            }
                );
        }
    }
}
