/*
 * Code-behind for a WPF control that lets the user switch certificate generation on or off for
 * every sensor at once. Two click handlers walk the bound sensor collection and set each item's
 * CertGenerate flag to the same value.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalSolution2 {
   /// <summary>
   /// Interaction logic for UcCertConfigurator.xaml
   /// </summary>
   public partial class UcCertConfigurator : UserControl {
      public UcCertConfigurator() {
         InitializeComponent();
      }

      #region "Event Handlers"
      /// <summary>
      /// Expects CalDataSensors to be set or bound before the click, because the loop reads its
      /// CalDataSensors collection; with an empty collection the click changes nothing.
      /// </summary>
      private void CheckAllClick(object sender, RoutedEventArgs e) {
         foreach (var cds in CalDataSensors.CalDataSensors) {
            cds.CertGenerate = true;
         }
      }

      private void UnCheckAllClick(object sender, RoutedEventArgs e) {
         foreach (var cds in CalDataSensors.CalDataSensors) {
            cds.CertGenerate = false;
         }
      }
      #endregion "Event Handlers"

      #region "Dependency Properties"
      // CalDataSensors
      public static readonly DependencyProperty CalDataSensorsProperty = DependencyProperty.Register(
         "CalDataSensors", typeof(TCalDataSensors), typeof(UcCertConfigurator));
      public TCalDataSensors CalDataSensors {
         get {
            return (TCalDataSensors)GetValue(CalDataSensorsProperty);
         }

         set {
            SetValue(CalDataSensorsProperty, value);
         }
      }
      #endregion "Dependency Properties"
   }
}
