/*
 * Command that shows the program's own version from the executing assembly, without contacting the
 * device.
 */
using System.Reflection;
using JetBrains.Annotations;

namespace IXSALIA.Journal.PM25SW.UI.ViewModel.Info
{
  public class ReadSoftwareVersionCommand : BaseCommand
  {
      [NotNull]
      private readonly InfoViewModel viewModel;

    public ReadSoftwareVersionCommand([NotNull] InfoViewModel viewModel)
    {
        this.viewModel = viewModel;
    }

    #region implementation of ICommand

    public override void Execute(object parameter)
    {
      // The executing assembly is the one holding this command, and Version.ToString gives all
      // four parts, such as 1.2.0.0.
      this.viewModel.SoftwareVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }

    #endregion
  }
}
