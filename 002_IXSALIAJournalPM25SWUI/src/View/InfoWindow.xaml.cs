/*
 * Runs the view model's three read commands in turn while the window is being constructed:
 * software version, then firmware version, then sensor serial number. This fills the bound fields
 * before the window appears.
 */
using System.Windows;
using IXSALIA.Journal.PM25SW.UI.ViewModel.Info;

namespace IXSALIA.Journal.PM25SW.UI.View
{
    /// <summary>
    /// Interaction logic for InfoWindow.xaml
    /// </summary>
    public partial class InfoWindow : Window
    {
        private readonly InfoViewModel viewModel;

        public InfoWindow()
        {
            InitializeComponent();
        }
        public InfoWindow(InfoViewModel viewModel) : this()
        {
            this.DataContext = viewModel;
            this.viewModel = viewModel;
            // Called only after the field is set, because the commands are reached through it.
            ExecuteCommandsDuringInitialization();
        }

        private void ExecuteCommandsDuringInitialization()
        {
            viewModel.ReadSoftwareVersionCommand.Execute(null);
            viewModel.ReadFirmwareVersionCommand.Execute(null);
            viewModel.ReadSensorserialnumberCommand.Execute(null);
        }
    }
}
