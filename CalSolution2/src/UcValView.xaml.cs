/*
 * Code-behind for a WPF control that declares only dependency properties: a nullable marker, a log
 * point, a channel kind and five string labels whose defaults are single letters. All display is
 * left to its XAML bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalSolution2 {
   public partial class UcValView : UserControl {
      public UcValView() {
         InitializeComponent();
      }

      #region "Dependency Properties"
      // Marker
      public static readonly DependencyProperty MarkerProperty = DependencyProperty.Register(
         "Marker", typeof(TStatValCv?), typeof(UcValView));
      /// <summary>
      /// Registered with the nullable type TStatValCv?, so the property accepts null as well as a
      /// TStatValCv value; its default is null because no metadata is given.
      /// </summary>
      public TStatValCv? Marker {
         get {
            return (TStatValCv?)GetValue(MarkerProperty);
         }

         set {
            SetValue(MarkerProperty, value);
         }
      }

      // LogPoint
      public static readonly DependencyProperty LogPointProperty = DependencyProperty.Register(
         "LogPoint", typeof(TLogPoint), typeof(UcValView));
      /// <summary>
      /// Has no default metadata, so LogPoint reads as the default of TLogPoint until it is set or
      /// bound.
      /// </summary>
      public TLogPoint LogPoint {
         get {
            return (TLogPoint)GetValue(LogPointProperty);
         }

         set {
            SetValue(LogPointProperty, value);
         }
      }

      // ChannelKind
      public static readonly DependencyProperty ChannelKindProperty = DependencyProperty.Register(
         "ChannelKind", typeof(TChannelKind), typeof(UcValView), new PropertyMetadata(TChannelKind.Cal_Hum));
      /// <summary>
      /// Defaults to TChannelKind.Cal_Hum from its metadata, so an unset control behaves as that
      /// channel kind.
      /// </summary>
      public TChannelKind ChannelKind {
         get {
            return (TChannelKind)GetValue(ChannelKindProperty);
         }

         set {
            SetValue(ChannelKindProperty, value);
         }
      }

      // SsgAct
      public static readonly DependencyProperty SsgActProperty = DependencyProperty.Register(
         "SsgAct", typeof(string), typeof(UcValView), new PropertyMetadata("A"));
      /// <summary>
      /// SsgAct and the four string properties after it default to the letters A through E in
      /// order; each can be replaced by setting or binding a different string.
      /// </summary>
      public string SsgAct {
         get {
            return (string)GetValue(SsgActProperty);
         }

         set {
            SetValue(SsgActProperty, value);
         }
      }

      // SsgMin
      public static readonly DependencyProperty SsgMinProperty = DependencyProperty.Register(
         "SsgMin", typeof(string), typeof(UcValView), new PropertyMetadata("B"));
      public string SsgMin {
         get {
            return (string)GetValue(SsgMinProperty);
         }

         set {
            SetValue(SsgMinProperty, value);
         }
      }

      // SsgMax
      public static readonly DependencyProperty SsgMaxProperty = DependencyProperty.Register(
         "SsgMax", typeof(string), typeof(UcValView), new PropertyMetadata("C"));
      public string SsgMax {
         get {
            return (string)GetValue(SsgMaxProperty);
         }

         set {
            SetValue(SsgMaxProperty, value);
         }
      }

      // SsgAver
      public static readonly DependencyProperty SsgAverProperty = DependencyProperty.Register(
         "SsgAver", typeof(string), typeof(UcValView), new PropertyMetadata("D"));
      public string SsgAver {
         get {
            return (string)GetValue(SsgAverProperty);
         }

         set {
            SetValue(SsgAverProperty, value);
         }
      }

      // SsgStdDev
      public static readonly DependencyProperty SsgStdDevProperty = DependencyProperty.Register(
         "SsgStdDev", typeof(string), typeof(UcValView), new PropertyMetadata("E"));
      /// <summary>
      /// Last of the five labels, defaulting to E; like the others it has no change callback, so
      /// setting it only updates bindings.
      /// </summary>
      public string SsgStdDev {
         get {
            return (string)GetValue(SsgStdDevProperty);
         }

         set {
            SetValue(SsgStdDevProperty, value);
         }
      }
      #endregion "Dependency Properties"
   }
}
