/*
 * Code-behind for a WPF control that exposes the persistent parameters and a reference input
 * object as dependency properties. Two mouse handlers set a humidity or temperature flag to true
 * on the bound RefInput.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UserControlsLib;
using DialogResult = System.Windows.Forms.DialogResult;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace CalSolution2 {
   public partial class UcRefInput : UserControl {
      public UcRefInput() {
         InitializeComponent();
      }

      /// <summary>
      /// Chains to the parameterless constructor, so InitializeComponent runs before the parameters
      /// are stored in the dependency property.
      /// </summary>
      public UcRefInput(TPersistentParameters PersistentParameters) : this() {
         this.PersistentParameters = PersistentParameters;
      }

      #region "Event Handlers"
      /// <summary>
      /// Only ever sets CalHum to true, never back to false, and needs RefInput to be set or bound
      /// before the click.
      /// </summary>
      private void ClickHumSetting(object sender, MouseButtonEventArgs e) {
         RefInput.CalHum = true;
      }

      private void ClickTempSetting(object sender, MouseButtonEventArgs e) {
         RefInput.CalTemp = true;
      }
      #endregion "Event Handlers"

      #region "Dependency Properties"

      // PersistentParameters
      public static readonly DependencyProperty PersistentParametersProperty = DependencyProperty.Register(
         "PersistentParameters", typeof(TPersistentParameters), typeof(UcRefInput));
      public TPersistentParameters PersistentParameters {
         get {
            return (TPersistentParameters)GetValue(PersistentParametersProperty);
         }

         set {
            SetValue(PersistentParametersProperty, value);
         }
      }

      // RefInput
      public static readonly DependencyProperty RefInputProperty = DependencyProperty.Register(
         "RefInput", typeof(TRefInput), typeof(UcRefInput));
      public TRefInput RefInput {
         get {
            return (TRefInput)GetValue(RefInputProperty);
         }

         set {
            SetValue(RefInputProperty, value);
         }
      }
      #endregion
   }
}
