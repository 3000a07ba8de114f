/*
 * Toggles the serial connection to the device. Execute disconnects when connected and otherwise
 * connects on the port selected in the main view model. Each direction catches any exception from
 * the device call, shows an error box and logs it, and writes an info log entry only on success.
 */
using System;
using JetBrains.Annotations;
using IXSALIA.Journal.PM25.Utils.Logging;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.Main.Command
{
    public class ToggleDeviceConnectionStateCommand : BaseCommand
    {
        [NotNull]
        private static ILogger logger = LoggingFactory.GetLogger<ToggleDeviceConnectionStateCommand>();

        [NotNull] private readonly MainViewModel viewModel;


        public ToggleDeviceConnectionStateCommand([NotNull] MainViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            if (viewModel.Device.IsConnected)
            {
                Disconnect();
            }
            else
            {
                Connect();
            }
        }

        private void Connect()
        {
            // SelectedComPort is null when none is chosen or UpdateAvailableComPortsCommand found
            // no ports; the user is told instead of a connection being attempted.
            if (viewModel.SelectedComPort == null)
            {
                MessageBoxUtils.ShowInformation(Properties.Resources.CannotConnectWithoutSelectedCom);
                return;
            }

            // Copied to a local so the logged port is the one passed to Connect.
            string selectedComPort = viewModel.SelectedComPort;
            try
            {
                viewModel.Device.Connect(selectedComPort);
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(Properties.Resources.CannotDisconnect);
                logger.Error(
                    string.Format("could not connect with device ({0})", selectedComPort), ex);
                return;
            }

            logger.Info(string.Format("connected with device ({0})", selectedComPort));
        }

        private void Disconnect()
        {
            try
            {
                viewModel.Device.Disconnect();
            }
            catch (Exception ex)
            {
                MessageBoxUtils.ShowError(Properties.Resources.CannotDisconnect);
                logger.Error("could not disconnect from device", ex);
                return;
            }

            logger.Info("disconnected from device");
        }
    }
}
