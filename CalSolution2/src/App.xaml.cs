/*
 * Lets only one copy of the app run by holding a mutex named after the App type's GUID; a second
 * copy continues only when its command-line arguments ask to open a file, and then shows a
 * button-less message popup instead of the main window. OnStartup sets up constants and an
 * unhandled-exception handler before base startup.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace CalSolution2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App 
    {
        public bool IsMultiInstance { get; private set; }
        private void App_Startup(object sender, StartupEventArgs e)
        {
            bool createdNew;
            // The mutex is requested as initially owned; createdNew is false when another process
            // already created a mutex with this name.
            var mutex = new Mutex(true, GetType().GUID.ToString(), out createdNew);
            if (createdNew || TVmMain.ShouldOpenFileFromCmdArgs(Environment.GetCommandLineArgs()))
            {
                IsMultiInstance = !createdNew;
                var mainWindow = new MainWindow();
                // The mutex handle stays open until the main window closes.
                mainWindow.Closed += (sender2, args) => mutex.Close();

                if (!IsMultiInstance)
                {
                    mainWindow.Show();
                    return;
                }
                var assTitle = new UtilsStandard.AssemblyInformation().AssemblyTitle;
                void OnBevoreShow(object se, UserControlsLib.PopupWindow.BevoreShowEventArgs ea)
                {
                    ea.PopWindVm.Title = assTitle;
                    ea.PopWindVm.ButtonVisibility = Visibility.Collapsed;
                }

                var popupWindow = new UserControlsLib.PopupWindow();
                popupWindow.BevoreShow += OnBevoreShow;
                popupWindow.ShowMessageDialog(UserControlsLib.InfoKind.Ok, TextResources.TbLoadExcel);
                return;
            }
            // Reached when another instance holds the mutex and the arguments name no file to
            // open.
            MessageBox.Show(TextResources.TbRunning);
            mutex.Close();
            Current.Shutdown();

        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Constants.Create();
            DispatcherUnhandledException += (se, ea) =>
            {
                MessageBox.Show(ea.Exception.ToString(), "Unhandled Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
                // Rethrowing after the message means the exception is not marked handled and
                // propagates further.
                throw ea.Exception;
            };
            base.OnStartup(e);
        }
      
    }
}
