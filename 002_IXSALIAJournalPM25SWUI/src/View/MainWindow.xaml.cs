/*
 * Main window bound to the supplied view model, which fills its list of available COM ports while
 * the window is still being constructed.
 */
using System.Windows;
using IXSALIA.Journal.PM25SW.UI.ViewModel;

namespace IXSALIA.Journal.PM25SW.UI.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainViewModel viewModel;

        public MainWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The field is set before the command runs, because the command is reached through that
        /// field.
        /// </summary>
        public MainWindow(MainViewModel viewModel) : this()
        {
            this.DataContext = viewModel;
            this.viewModel = viewModel;
            ExecuteCommandsDuringInitialization();
        }

        private void ExecuteCommandsDuringInitialization()
        {
            viewModel.UpdateAvailableComPortsCommand.Execute(null);
        }
    }
}
