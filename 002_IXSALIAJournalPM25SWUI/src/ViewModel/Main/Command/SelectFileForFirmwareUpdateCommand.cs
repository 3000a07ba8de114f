/*
 * Lets the user pick one existing .enc firmware update file and stores its path in the main view
 * model; cancelling or closing the dialog leaves the previous path unchanged.
 */
using JetBrains.Annotations;
using Microsoft.Win32;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.Main.Command
{
    public class SelectFileForFirmwareUpdateCommand : BaseCommand
    {
        [NotNull] private readonly MainViewModel viewModel;

        public SelectFileForFirmwareUpdateCommand([NotNull] MainViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute([NotNull] object parameter)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "Firmware-Update-Datei (*.enc) |*.enc",
                CheckFileExists = true,
                Multiselect = false
            };
            bool? dialogResult = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true counts as a choice.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                viewModel.FirmwareUpdateFilePath = openFileDialog.FileName;
            }
        }
    }
}
