/*
 * Starts the WPF application. The constructor loads the log4net settings and hooks a handler that
 * logs any unhandled exception. OnStartup then builds the main view model, wraps it in the main
 * window, registers that window as the application's main window and shows it. Start and exit each
 * write an info log entry.
 */
using System;
using System.IO;
using System.Windows;
using IXSALIA.Journal.PM25.Utils.Logging;
using IXSALIA.Journal.PM25SW.UI.View;
using IXSALIA.Journal.PM25SW.UI.ViewModel;

namespace IXSALIA.Journal.PM25SW.UI
{
    public partial class App : Application
    {
        private static readonly ILogger logger = LoggingFactory.GetLogger<App>();

        public App()
        {
            // The relative file name resolves against the current working directory.
            log4net.Config.XmlConfigurator.Configure(new FileInfo("log4net.config"));
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            logger.Error(e.ExceptionObject);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            logger.Info("*** application started ***");

            MainWindow mainWindow = GetMainWindow();
            // Setting Current.MainWindow before Show lets the dialogs opened later use it as their
            // Owner.
            Current.MainWindow = mainWindow;
            Current.MainWindow.Show();
        }

        private MainWindow GetMainWindow()
        {
            var mainViewModel = new MainViewModel();
            return new MainWindow(mainViewModel);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            logger.Info("*** application terminated ***");
            base.OnExit(e);
        }
    }
}
