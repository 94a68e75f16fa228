using System.Windows;
using System.Windows.Controls;

namespace CalSolution2 {
   /// <summary>
   /// Interaction logic for UcCalTable.xaml
   /// </summary>
   public partial class UcCalTable : UserControl {
      /// <summary>
      /// Table of one sensor's calibration data; DgCp's selection is cleared when focus leaves the
      /// grid.
      /// </summary>
      public UcCalTable() {
         InitializeComponent();
      }

      #region "Dependency Properties"
      // CalDataSens
      public static readonly DependencyProperty CalDataSensProperty = DependencyProperty.Register(
         "CalDataSens", typeof(TCalDataSens), typeof(UcCalTable));
      public TCalDataSens CalDataSens {
         get {
            return (TCalDataSens)GetValue(CalDataSensProperty);
         }

         set {
            SetValue(CalDataSensProperty, value);
         }
      }

      // VmMain
      public static readonly DependencyProperty VmMainProperty = DependencyProperty.Register(
         "VmMain", typeof(ITVmMain), typeof(UcCalTable));
      public ITVmMain VmMain {
         get {
            return (ITVmMain)GetValue(VmMainProperty);
         }

         set {
            SetValue(VmMainProperty, value);
         }
      }
      #endregion "Dependency Properties"

      /// <summary>
      /// LostFocus bubbles from child elements too; the selection is cleared only when the focus
      /// has left the grid, not when it moves between its cells.
      /// </summary>
      private void MainGrid_LostFocus(object sender, RoutedEventArgs e) {
         if (!MainGrid.IsKeyboardFocusWithin)
            DgCp.SelectedIndex = -1;
      }
   }
}
