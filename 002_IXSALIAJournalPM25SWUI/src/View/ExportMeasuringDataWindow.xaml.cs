/*
 * Runs the measurement-data export as a dialog that starts the work itself. After its content
 * first renders, it executes the view model's export command, and it cancels every close request
 * while the view model reports that closing is not allowed.
 */
using System;
using System.Windows;
using IXSALIA.Journal.PM25SW.UI.ViewModel.ExportMeasuringData;

namespace IXSALIA.Journal.PM25SW.UI.View
{
    /// <summary>
    /// Interaction logic for ExportMeasuringDataWindow.xaml
    /// </summary>
    public partial class ExportMeasuringDataWindow : Window
    {
        private readonly ExportMeasuringDataViewModel viewModel;

        public ExportMeasuringDataWindow()
        {
            InitializeComponent();
        }
        public ExportMeasuringDataWindow(ExportMeasuringDataViewModel viewModel) : this()
        {
            this.viewModel = viewModel;
            this.DataContext = viewModel;
        }

        /// <summary>
        /// ContentRendered fires after the first layout and render, so the export starts only once
        /// the window is visible.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            ExecuteCommandsDuringInitialization();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !viewModel.IsClosingAllowed;
        }

        private void ExecuteCommandsDuringInitialization()
        {
            viewModel.PerformMeasureDataExportCommand.Execute(null);
        }
    }
}
