/*
 * Stops live-value reading with a synchronous device call when the device is connected, and
 * otherwise does nothing; this command itself does not set any IsReading flag.
 */
using JetBrains.Annotations;
using IXSALIA.Journal.PM25.Communication;
using IXSALIA.Journal.PM25.Utils.Logging;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.Main.Command
{
    public class StopReadingLiveValuesCommand : BaseCommand
    {
        private static readonly ILogger logger = LoggingFactory.GetLogger<StopReadingLiveValuesCommand>();
        [NotNull] private MainViewModel viewModel;

        /// <summary>
        /// Set from viewModel.Device in the constructor; Execute goes through viewModel.Device
        /// instead.
        /// </summary>
        [CanBeNull] public PM25Device Device { get; set; }

        public StopReadingLiveValuesCommand([NotNull] MainViewModel viewModel)
        {
            this.viewModel = viewModel;

            Device = viewModel.Device;
        }

        public override void Execute([NotNull] object parameter)
        {
            if (viewModel.Device.IsConnected)
            {
                viewModel.Device.StopReadingLiveValues();
            }
        }
    }
}
