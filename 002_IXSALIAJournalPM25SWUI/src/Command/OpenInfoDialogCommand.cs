/*
 * Opens the info dialog modally over the main window, giving it a new info view model built around
 * the main view model's device; Execute blocks until the dialog closes.
 */
using JetBrains.Annotations;
using System.Windows;
using IXSALIA.Journal.PM25SW.UI.View;
using IXSALIA.Journal.PM25SW.UI.ViewModel;
using IXSALIA.Journal.PM25SW.UI.ViewModel.Info;

namespace IXSALIA.Journal.PM25SW.UI.Command
{
    public class OpenInfoDialogCommand : BaseCommand
    {
        [NotNull] private readonly MainViewModel viewModel;

        public OpenInfoDialogCommand(MainViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            var infoViewModel = new InfoViewModel(viewModel.Device);
            var infoWindow = new InfoWindow(infoViewModel) {Owner = Application.Current.MainWindow};
            infoWindow.ShowDialog();
        }
    }
}
