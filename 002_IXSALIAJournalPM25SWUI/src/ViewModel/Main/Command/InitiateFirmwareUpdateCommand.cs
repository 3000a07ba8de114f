/*
 * Opens the firmware update dialog modally over the main window, passing it the device and the
 * file path chosen in the main view model; it does nothing while the device is disconnected.
 */
using JetBrains.Annotations;
using System.Windows;
using IXSALIA.Journal.PM25SW.UI.View;
using IXSALIA.Journal.PM25SW.UI.ViewModel.PerformFirmwareUpdate;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.Main.Command
{
    public class InitiateFirmwareUpdateCommand : BaseCommand
    {
        [NotNull] private readonly MainViewModel viewModel;

        public InitiateFirmwareUpdateCommand([NotNull] MainViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute([NotNull] object parameter)
        {
            if (!this.viewModel.Device.IsConnected)
            {
                return;
            }
            // The path may still be null here; FirmwareUpdateWorker rejects a null or empty path
            // when the update starts.
            var performFirmwareUpdateViewModel = new PerformFirmwareUpdateViewModel(viewModel.Device)
            {FirmwareUpdateFilePath = viewModel.FirmwareUpdateFilePath};

            var performFirmwareUpdateWindow = new PerformFirmwareUpdateWindow(performFirmwareUpdateViewModel)
            {Owner = Application.Current.MainWindow};

            performFirmwareUpdateWindow.ShowDialog();
        }
    }
}
