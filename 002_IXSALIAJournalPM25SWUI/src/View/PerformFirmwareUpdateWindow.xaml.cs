/*
 * Firmware update dialog that starts the update itself. After its content first renders, it
 * executes the view model's update command, and it cancels each close request whenever the view
 * model reports that closing is not allowed.
 */
using System;
using System.Windows;
using IXSALIA.Journal.PM25SW.UI.ViewModel.PerformFirmwareUpdate;

namespace IXSALIA.Journal.PM25SW.UI.View
{
    /// <summary>
    /// Interaction logic for PerformFirmwareUpdateWindow.xaml
    /// </summary>
    public partial class PerformFirmwareUpdateWindow : Window
    {
        private readonly PerformFirmwareUpdateViewModel viewModel;

        public PerformFirmwareUpdateWindow()
        {
            InitializeComponent();
        }
        public PerformFirmwareUpdateWindow(PerformFirmwareUpdateViewModel viewModel) : this()
        {
            this.viewModel = viewModel;
            this.DataContext = viewModel;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            ExecuteCommandsDuringInitialization();
        }

        /// <summary>
        /// The flag is read again on every close attempt, whether it comes from the user or from a
        /// Close call, so the window closes as soon as the view model allows it.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !viewModel.IsClosingAllowed;
        }

        private void ExecuteCommandsDuringInitialization()
        {
            viewModel.PerformFirmwareUpdateCommand.Execute(null);
        }
    }
}
