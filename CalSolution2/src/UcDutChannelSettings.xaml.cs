using System.Windows;
using System.Windows.Controls;
using UserControlsLib;

namespace CalSolution2
{
    /// <summary>
    /// Interaction logic for UcDutChannelSettings.xaml
    /// </summary>
    public partial class UcDutChannelSettings : UserControl
    {
        /// <summary>
        /// Each control starts with its own TUcDutChannelSettings instance (see the constructor),
        /// so a control that never sets this property shares it with no other.
        /// </summary>
        public static readonly DependencyProperty DutChannelSettingsProperty = DependencyProperty.Register(nameof(DutChannelSettings),
            typeof(TUcDutChannelSettings), typeof(UcDutChannelSettings), new PropertyMetadata(null));

        public TUcDutChannelSettings DutChannelSettings
        {
            get { return (TUcDutChannelSettings)GetValue(DutChannelSettingsProperty); }
            set { SetValue(DutChannelSettingsProperty, value); }
        }

        public static readonly DependencyProperty DutChannelViewProperty = DependencyProperty.Register(nameof(DutChannelView),
            typeof(UcDutChannelView), typeof(UcDutChannelSettings), new PropertyMetadata(null));

        public UcDutChannelView DutChannelView
        {
            get { return (UcDutChannelView)GetValue(DutChannelViewProperty); }
            set { SetValue(DutChannelViewProperty, value); }
        }

        public UcDutChannelSettings()
        {
            DutChannelSettings = new TUcDutChannelSettings();
            InitializeComponent();
            // Focus is deferred to Loaded because the field is not in the visual tree yet and
            // cannot take focus inside the constructor; the cast throws if the content is not a
            // TextBoxAutoSelect.
            Loaded += (se, ea) =>
            {
                (CvpName.ValueContent as TextBoxAutoSelect).Focus();
            };
        }
    }
}
