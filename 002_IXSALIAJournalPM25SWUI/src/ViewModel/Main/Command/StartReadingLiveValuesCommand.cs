/*
 * Starts live-value reading on a connected device. IsReading is set before the asynchronous start
 * so other commands see the device as busy, and it is reset to false if the start faults. On
 * success the main view model is told to update its measurements.
 */
using System;
using JetBrains.Annotations;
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
		
		/// <summary>
		/// Copy of viewModel.Device taken in the constructor; Execute itself reads
		/// viewModel.Device.
		/// </summary>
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
				viewModel.Device.IsReading = true;
				viewModel.Device.StartReadingLiveValuesAsync().ContinueWith(prevTask =>
				{
					if(prevTask.IsFaulted)
					{
						viewModel.Device.IsReading = false;
						logger.Error("could not perform start reading live values", prevTask.Exception);
					}
					else
					{
						viewModel.UpdateMeasurements();
					}
				}
				);
			}
		}

		#endregion
	}
}
