/*
 * Exposes the programming step's state as dependency properties that the owner sets or binds, and
 * does no programming itself. Its only actions are raising PrgBtnClick when the button is clicked
 * and animating the progress bar through SetProgressInPercentSmooth. The owner subscribes to the
 * event, runs the work and reports back through these properties and the progress method.
 */
using AlsaRel;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace nSensSeriesProgrUI
{
    /// <summary>
    /// The programming step: target, file and adapter, the log, the progress and the start button.
    /// </summary>
    public partial class UcProgram : UserControl
    {
        public static readonly DependencyProperty ProgressVisibleProperty = DependencyProperty.Register(nameof(ProgressVisible), typeof(bool), typeof(UcProgram));
        public bool ProgressVisible
        {
            get { return (bool)GetValue(ProgressVisibleProperty); }
            set { SetValue(ProgressVisibleProperty, value); }
        }

        /// <summary>
        /// PrgButtonEnabled defaults to true, unlike ProgressVisible, which defaults to false, so
        /// the button is usable before the owner sets anything.
        /// </summary>
        public static readonly DependencyProperty PrgButtonEnabledProperty = DependencyProperty.Register(nameof(PrgButtonEnabled), typeof(bool), typeof(UcProgram), new PropertyMetadata(true));
        public bool PrgButtonEnabled
        {
            get { return (bool)GetValue(PrgButtonEnabledProperty); }
            set { SetValue(PrgButtonEnabledProperty, value); }
        }

        public static readonly DependencyProperty PrgButtonTextProperty = DependencyProperty.Register(nameof(PrgButtonText), typeof(string), typeof(UcProgram));
        public string PrgButtonText
        {
            get { return (string)GetValue(PrgButtonTextProperty); }
            set { SetValue(PrgButtonTextProperty, value); }
        }

        public static readonly DependencyProperty AdapterProperty = DependencyProperty.Register(nameof(Adapter), typeof(Wrp.UsbItem), typeof(UcProgram));
        public Wrp.UsbItem Adapter
        {
            get { return (Wrp.UsbItem)GetValue(AdapterProperty); }
            set { SetValue(AdapterProperty, value); }
        }

        public static readonly DependencyProperty FilePathProperty = DependencyProperty.Register(nameof(FilePath), typeof(string), typeof(UcProgram));
        public string FilePath
        {
            get { return (string)GetValue(FilePathProperty); }
            set { SetValue(FilePathProperty, value); }
        }

        public static readonly DependencyProperty TargetSettingsProperty = DependencyProperty.Register(nameof(TargetSettings), typeof(UpTargetSettings), typeof(UcProgram));
        public UpTargetSettings TargetSettings
        {
            get { return (UpTargetSettings)GetValue(TargetSettingsProperty); }
            set { SetValue(TargetSettingsProperty, value); }
        }

        public static readonly DependencyProperty ListBoxItemsSourceProperty = DependencyProperty.Register(nameof(ListBoxItemsSource), typeof(IEnumerable), typeof(UcProgram));
        public IEnumerable ListBoxItemsSource
        {
            get { return (IEnumerable)GetValue(ListBoxItemsSourceProperty); }
            set { SetValue(ListBoxItemsSourceProperty, value); }
        }

        public event EventHandler PrgBtnClick;

        public UcProgram()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Moves the progress bar to percent within a quarter second; back to 0 at once.
        /// </summary>
        public void SetProgressInPercentSmooth(int percent)
        {
            // A percent lower than the current value gets a zero duration, so a reset jumps
            // instead of sliding. For example, at 80 a call with 0 is immediate, while a call with
            // 90 glides over 250 ms. Value reads the animated value, so in mid-animation the
            // comparison uses wherever the bar currently is.
            var duration = TimeSpan.FromMilliseconds(percent < PbProgress.Value ? 0 : 250);
            // BeginAnimation replaces any running animation on Value and starts from the current
            // animated value. The animation holds its end value afterwards, so setting Value
            // directly has no visible effect while it holds.
            PbProgress.BeginAnimation(RangeBase.ValueProperty, new DoubleAnimation(percent, duration));
        }

        private void PrgButton_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber a click does nothing; the sender is this control, not the button.
            PrgBtnClick?.Invoke(this, EventArgs.Empty);
        }
    }
}
