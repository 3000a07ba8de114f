/*
 * Command that reads the firmware version from the device and shows it, or shows "-" when the
 * device is disconnected or busy reading.
 */
using JetBrains.Annotations;
using IXSALIA.Journal.PM25.Communication;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.Info
{
  public class ReadFirmwareVersionCommand : BaseCommand
  {
      [NotNull]
      private readonly InfoViewModel viewModel;

    public ReadFirmwareVersionCommand([NotNull] InfoViewModel viewModel)
    {
        this.viewModel = viewModel;
    }

    #region implementation of ICommand

    public override void Execute(object parameter)
    {
      PM25Device device = this.viewModel.Device;
      // A busy or disconnected device is never queried, and the dash replaces any version shown
      // before.
      if (device.IsConnected && ! device.IsReading)
      {
        this.viewModel.FirmwareVersion = device.ReadFirmwareVersion();
      }
      else
      {
        this.viewModel.FirmwareVersion = "-";
      }
    }

    #endregion
  }
}
