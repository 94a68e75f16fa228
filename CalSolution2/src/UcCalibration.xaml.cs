/*
 * Code-behind for a WPF user control that only builds its XAML tree and exposes a single
 * calibration view model, VmCal, as a dependency property; with no default metadata it stays null
 * until set or bound.
 */
using System.Windows;
using System.Windows.Controls;
using UserControlsLib;
using WPF_Helper;

namespace CalSolution2 {
   /// <summary>
   /// Interaction logic for UcCalibration.xaml
   /// </summary>
   public partial class UcCalibration : UserControl {
      public UcCalibration() {
         InitializeComponent();
      }

      #region "Dependency Properties"
      // VmCal
      public static readonly DependencyProperty VmCalProperty = DependencyProperty.Register(
         "VmCal", typeof(TVmCal), typeof(UcCalibration));
      public TVmCal VmCal {
         get {
            return (TVmCal)GetValue(VmCalProperty);
         }

         set {
            SetValue(VmCalProperty, value);
         }
      }
      #endregion "Dependency Properties"
   }
}
