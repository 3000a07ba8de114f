/*
 * Asks the user to confirm a factory reset of the connected device and, if confirmed, starts it
 * asynchronously. A continuation logs any fault and shows an error, or else shows a success
 * message. Execute returns before the reset completes, and does nothing when the device is
 * disconnected or the user declines.
 */
using System;
using JetBrains.Annotations;
using IXSALIA.Journal.PM25.Utils.Logging;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.Main.Command
{
    public class PerformFactoryResetCommand : BaseCommand
    {
        private static readonly ILogger logger = LoggingFactory.GetLogger<PerformFactoryResetCommand>();
        [NotNull] private readonly MainViewModel viewModel;

        public PerformFactoryResetCommand([NotNull] MainViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute([NotNull] object parameter)
        {
            if (!this.viewModel.Device.IsConnected)
            {
                return;
            }
            bool shouldPerformFactoryReset = MessageBoxUtils.ShowQuestion(
                Properties.Resources.ShouldFactoryResetBePerformed,
                Properties.Resources.ShouldFactoryResetBePerformedTitle);
            if (!shouldPerformFactoryReset)
            {
                return;
            }
            // The continuation checks only IsFaulted, so any other completed task leads to the
            // success message.
            viewModel.Device.PerformFactoryResetAsync().ContinueWith(prevTask =>
            {
                if (prevTask.IsFaulted)
                {
                    logger.Error("could not perform factory reset", prevTask.Exception);
                    MessageBoxUtils.ShowError(
                        Properties.Resources.FactoryResetCouldNotBePerformedSuccessfully);
                    return;
                }

                MessageBoxUtils.ShowInformation(
                    Properties.Resources.FactoryResetWasPerformedSuccessfully);
            }
                );
        }
    }
}
