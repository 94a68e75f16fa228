/*
 * Shows the targets handed to the constructor in the LbTargets list and keeps the chosen one in
 * the SelectedTarget dependency property. SelectTarget sets that property from code, and callers
 * read the choice from it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace nSensSeriesProgrUI
{
    /// <summary>
    /// The device step: the enabled targets with image and name; the chosen one is SelectedTarget.
    /// </summary>
    public partial class UcUpdateSelectDevice : UserControl
    {
        public static readonly DependencyProperty SelectedTargetProperty = DependencyProperty.Register(nameof(SelectedTarget), typeof(UpTargetSettings), typeof(UcUpdateSelectDevice));
        public UpTargetSettings SelectedTarget
        {
            get { return (UpTargetSettings)GetValue(SelectedTargetProperty); }
            set { SetValue(SelectedTargetProperty, value); }
        }

        public UcUpdateSelectDevice(IEnumerable<UpTargetSettings> targets)
        {
            InitializeComponent();
            // The enumerable is shown as given; this control does not filter it.
            LbTargets.ItemsSource = targets;
        }

        public void SelectTarget(UpTargetSettings target)
        {
            SelectedTarget = target;
        }
    }
}
