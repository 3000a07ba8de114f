/*
 * Refreshes the COM port list in the main view model and preselects the first port. With no ports,
 * FirstOrDefault leaves the selection null, so a later connect attempt prompts the user instead.
 */
using System.Linq;
using JetBrains.Annotations;
using IXSALIA.Journal.PM25.Communication;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.Main.Command
{
    public class UpdateAvailableComPortsCommand : BaseCommand
    {
        [NotNull] private readonly MainViewModel viewModel;

        public UpdateAvailableComPortsCommand([NotNull] MainViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            viewModel.AvailableComPorts = PM25ConnectionUtils.GetComPorts();
            viewModel.SelectedComPort = viewModel.AvailableComPorts.FirstOrDefault();
        }
    }
}
