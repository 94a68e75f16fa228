/*
 * Wires the application's shared objects: at startup it takes the main view model from resources,
 * loads persisted parameters into it from XML and creates the sensor object, all reachable through
 * GetCurrent().
 */
using System;
using System.Diagnostics;
using System.Windows;
using UtilsStandard;

namespace belbeDorCal
{
   /// <summary>
   /// Interaction logic for App.xaml
   /// </summary>
   public partial class App : Application
   {
      static bool unhandledExceptionDisplayed;

      /// <summary>
      /// The count includes this process, so 1 means no other process with the same name is
      /// running.
      /// </summary>
      public static int GetInstanceCount()
      {
         return Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length;
      }

      public static App GetCurrent()
      {
         // Callers must handle null in the designer.
         if (WPF_Helper.WpfHelper.IsInDesignTime()) { return null; };
         return (App)App.Current;
      }

      public WaitCursorBgw WaitCursor = new WaitCursorBgw();
      public SensorThreadSave Sens { get; private set; }
      public ViewModel VmMain { get; private set; }
      public PersistentParametersStorage PersStorage { get; private set; }
      
      private void Application_Startup(object sender, StartupEventArgs e)
      {
         VmMain = (ViewModel)FindResource("vmMain");
         // VmMain must be set first because the storage is built around it before loading.
         PersStorage = new PersistentParametersStorage(VmMain);
         PersStorage.LoadFromXml();
         Sens = new SensorThreadSave();
      }

      public StartupEventArgs CmdArgs { get; private set; }
      protected override void OnStartup(StartupEventArgs e)
      {
         CmdArgs = e;

         // Attached before base.OnStartup raises Startup, so startup failures are also shown.
         this.DispatcherUnhandledException += App_DispatcherUnhandledException;
         base.OnStartup(e);
      }

      void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
      {
         // Only the first unhandled exception is displayed; e.Handled stays unset.
         if (!unhandledExceptionDisplayed)
         {
            unhandledExceptionDisplayed = true;
            MessageBox.Show(e.Exception.ToString(), "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Hand);
         }
      }

   }
}
