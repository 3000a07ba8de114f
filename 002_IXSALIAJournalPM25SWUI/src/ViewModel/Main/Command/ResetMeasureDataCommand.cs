/*
 * Resets the measurement data on the connected device after the user confirms, running the reset
 * asynchronously and reporting the result in a message box from the continuation; faults are also
 * logged. Execute returns right after starting the task, and does nothing when disconnected or
 * when the user declines.
 */
using System;
using JetBrains.Annotations;
using IXSALIA.Journal.PM25.Utils.Logging;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.Main.Command
{
    public class ResetMeasureDataCommand : BaseCommand
    {
        private static readonly ILogger logger = LoggingFactory.GetLogger<ResetMeasureDataCommand>();
        [NotNull] private readonly MainViewModel viewModel;
        public ResetMeasureDataCommand([NotNull] MainViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute([NotNull] object parameter)
        {
            if (!this.viewModel.Device.IsConnected)
            {
                return;
            }
            bool shouldResetMeasureData = MessageBoxUtils.ShowQuestion(
                Properties.Resources.ShouldMeasureDataBeResetted,
                Properties.Resources.ShouldMeasureDataBeResettedTitle);
            if (!shouldResetMeasureData)
            {
                return;
            }
            // The task is not awaited, so the message box appears whenever the reset finishes,
            // possibly after other commands have run.
            viewModel.Device.ResetMeasureDataAsync().ContinueWith(previousTask =>
            {
                if (previousTask.IsFaulted)
                {
                    logger.Error("the measure data could not be resetted", previousTask.Exception);
                    MessageBoxUtils.ShowError(Properties.Resources.CouldNotResetMeasureData);
                    return;
                }

                MessageBoxUtils.ShowInformation(Properties.Resources.ResettedMeasureDataSuccessfully);
            }
                );
        }
    }
}
