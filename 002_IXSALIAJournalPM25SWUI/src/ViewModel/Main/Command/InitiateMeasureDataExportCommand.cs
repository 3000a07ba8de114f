/*
 * Opens the measure-data export dialog modally over the main window for the main view model's
 * device and chosen export path. It returns silently when the device reports no data sets. It
 * throws InvalidOperationException when no export path has been chosen;
 * SelectFileForMeasureDataExportFileCommand sets that path.
 */
using System;
using JetBrains.Annotations;
using System.Windows;
using IXSALIA.Journal.PM25.Utils.Logging;
using IXSALIA.Journal.PM25SW.UI.View;
using IXSALIA.Journal.PM25SW.UI.ViewModel;
using IXSALIA.Journal.PM25SW.UI.ViewModel.ExportMeasuringData;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.Main.Command
{
    public class InitiateMeasureDataExportCommand : BaseCommand
    {
        [NotNull] private readonly MainViewModel viewModel;

        public InitiateMeasureDataExportCommand([NotNull] MainViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute([NotNull] object parameter)
        {
            // Checked before the path, so with no data sets a missing path goes unreported.
            if (viewModel.Device.NoDatasets)
            {
                return;
            }

            if (viewModel.MeasureDataExportFilePath == null)
            {
                throw new InvalidOperationException();
            }

            var exportMeasuringDataViewModel = new ExportMeasuringDataViewModel(viewModel.Device)
            {
                MeasureDataExportFilePath = viewModel.MeasureDataExportFilePath
            };
            var performMeasureDataExportWindow =
                new ExportMeasuringDataWindow(exportMeasuringDataViewModel) {Owner = Application.Current.MainWindow};
            performMeasureDataExportWindow.ShowDialog();
        }
    }
}
