/*
 * Asks for a .zip target file for the measure-data export and stores the chosen path in the main
 * view model, which InitiateMeasureDataExportCommand requires; a cancelled dialog keeps the old
 * path.
 */
using JetBrains.Annotations;
using Microsoft.Win32;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.Main.Command
{
    public class SelectFileForMeasureDataExportFileCommand : BaseCommand
    {
        [NotNull] private readonly MainViewModel viewModel;

        public SelectFileForMeasureDataExportFileCommand([NotNull] MainViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute([NotNull] object parameter)
        {
            // CheckFileExists is off, so a new file name that does not exist yet can be chosen.
            var saveFileDialog = new SaveFileDialog {Filter = "ZIP-Datei (*.zip) |*.zip", CheckFileExists = false};
            bool? dialogResult = saveFileDialog.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                viewModel.MeasureDataExportFilePath = saveFileDialog.FileName;
            }
        }
    }
}
