/*
 * Fills the info view model's sensor serial number by a synchronous device read, but only while
 * the device is connected and not reading live values; otherwise it shows "-" as a placeholder.
 */
using JetBrains.Annotations;
using IXSALIA.Journal.PM25.Communication;
using IXSALIA.Journal.PM25.Utils.Logging;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.Info
{
  public class ReadSensorserialnumberCommand : BaseCommand
  {
      [NotNull]
      private static readonly ILogger logger = LoggingFactory.GetLogger<ReadSensorserialnumberCommand>();

      [NotNull]
      private readonly InfoViewModel viewModel;

    public ReadSensorserialnumberCommand([NotNull] InfoViewModel viewModel)
    {
        this.viewModel = viewModel;
    }

    #region implementation of ICommand

    public override void Execute(object parameter)
    {
      PM25Device device = this.viewModel.Device;
      if (device.IsConnected && ! device.IsReading)
      {
        this.viewModel.Sensorserialnumber = device.ReadSensorserialnumberVersion();
      }
      else
      {
        this.viewModel.Sensorserialnumber = "-";
      }
    }

    #endregion
  }
}
