using System;
using JetBrains.Annotations;
using System.Threading.Tasks;
using IXSALIA.Journal.PM25.Communication;
using IXSALIA.Journal.PM25.Utils.Logging;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.Main.Command
{
	public class StartReadingLiveValuesCommand : BaseCommand
	{
		[NotNull]
		private static readonly ILogger logger = LoggingFactory.GetLogger<StartReadingLiveValuesCommand>();
		[NotNull]
		private MainViewModel viewModel;
		
		[CanBeNull]
		public PM25Device Device { get; set; }
		
		public StartReadingLiveValuesCommand([NotNull] MainViewModel viewModel)
		{
			this.viewModel = viewModel;

			Device = viewModel.Device;
		}

		#region implementation of ICommand

		public override void Execute(object parameter)
		{
			if (viewModel.Device.IsConnected)
			{
				Task task = viewModel.Device.StartReadingLiveValuesAsync();
				task.ContinueWith(prevTask =>
				{
					if(prevTask.IsFaulted)
					{
						logger.Error("could not perform start reading live values", prevTask.Exception);
					}
					else
					{
						viewModel.MCPM1_0 = Device.Measurements.MC_PM1_0;
						viewModel.MCPM2_5 = Device.Measurements.MC_PM2_5;
						viewModel.MCPM4_0 = Device.Measurements.MC_PM4_0;
						viewModel.MCPM10  = Device.Measurements.MC_PM10;

						viewModel.NCPM0_5 = Device.Measurements.NC_PM0_5;
						viewModel.NCPM1_0 = Device.Measurements.NC_PM1_0;
						viewModel.NCPM2_5 = Device.Measurements.NC_PM2_5;
						viewModel.NCPM4_0 = Device.Measurements.NC_PM4_0;
						viewModel.NCPM10  = Device.Measurements.NC_PM10;

						viewModel.TPS = Device.Measurements.TPS;
					}
				}
				);
			}
		}

		#endregion
	}
}
