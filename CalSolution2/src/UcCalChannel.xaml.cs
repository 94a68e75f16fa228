/*
 * Code-behind for a WPF user control that holds no logic of its own. It builds its XAML tree and
 * exposes three dependency properties for the parent to bind: sensor calibration data, a
 * horizontal scroll offset and the main view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WPF_Helper;

namespace CalSolution2 {
   public partial class UcCalChannel : UserControl {
      public UcCalChannel() {
         InitializeComponent();
      }

      #region "Dependency Properties"
      // CalDataSens
      public static readonly DependencyProperty CalDataSensProperty = DependencyProperty.Register(
         "CalDataSens", typeof(TCalDataSens), typeof(UcCalChannel));
      public TCalDataSens CalDataSens {
         get {
            return (TCalDataSens)GetValue(CalDataSensProperty);
         }

         set {
            SetValue(CalDataSensProperty, value);
         }
      }

      // HorizontalScrollOffset
      public static readonly DependencyProperty HorizontalScrollOffsetProperty = DependencyProperty.Register(
         "HorizontalScrollOffset", typeof(Double), typeof(UcCalChannel), new PropertyMetadata(0.0d));
      /// <summary>
      /// Starts at 0.0 from the registered metadata, so an instance that is never bound shows no
      /// offset.
      /// </summary>
      public double HorizontalScrollOffset {
         get {
            return (double)GetValue(HorizontalScrollOffsetProperty);
         }

         set {
            SetValue(HorizontalScrollOffsetProperty, value);
         }
      }

      // VmMain
      public static readonly DependencyProperty VmMainProperty = DependencyProperty.Register(
         "VmMain", typeof(ITVmMain), typeof(UcCalChannel));
      /// <summary>
      /// Typed as the ITVmMain interface rather than the TVmMain class used by UcAboutContent, so
      /// any implementation of that interface can be bound here.
      /// </summary>
      public ITVmMain VmMain {
         get {
            return (ITVmMain)GetValue(VmMainProperty);
         }

         set {
            SetValue(VmMainProperty, value);
         }
      }
      #endregion "Dependency Properties"
   }
}
