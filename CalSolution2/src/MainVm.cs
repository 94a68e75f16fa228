/*
 * Hosts the main window, stores the persistent parameters as XML, and defines the per-channel
 * settings kept with them. The window takes its view model from the XAML resource "Vm" and
 * restores size, state and splitter position from the view model's PersPars. It forwards closing
 * and drag-and-drop events to the view model. The splitter position is kept in two slots, one for
 * the maximized state and one for every other window state. PersistentParametersStorage writes
 * PersPars to a fixed file under the common application data folder and reads it back from there.
 */
using nLnSChNS;


using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;


using UserControlsLib;

using UtilsStandard;

using WPF_Helper;

using TVmSensorsAndChannels = System.Collections.ObjectModel.ObservableCollection<CalSolution2.UcDutChannelView>;

namespace CalSolution2

{
    using OnlyOneCallbackDelegate = Action<string, object>;

    public partial class MainWindow : Window
    {
        private TVmMain vm;

        /// <summary>
        /// Default 260. Any change writes the new value back to PersPars in the slot for the
        /// current window state.
        /// </summary>
        public static readonly DependencyProperty SplitterPosProperty
            = DependencyProperty.Register(nameof(SplitterPos), typeof(double), typeof(MainWindow),
                new UIPropertyMetadata(260.0, (se, ea) => ((MainWindow)se).StoreSplitterPos()));

        public double SplitterPos
        {
            get
            {
                return (double)GetValue(SplitterPosProperty);
            }
            set
            {
                SetValue(SplitterPosProperty, value);
            }
        }

        public MainWindow()
        {
            // Changes tooltip behaviour for every element: 40000 ms display time, and tooltips on
            // disabled controls too. OverrideMetadata throws if called again for the same type, so
            // MainWindow can be constructed only once per process.
            System.Windows.Controls.ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject),
                new FrameworkPropertyMetadata(40000));
            System.Windows.Controls.ToolTipService.ShowOnDisabledProperty.OverrideMetadata(typeof(DependencyObject),
                new FrameworkPropertyMetadata(true));

            InitializeComponent();

            // Must follow InitializeComponent, which creates the XAML resources that hold "Vm".
            vm = (TVmMain)FindResource("Vm");
            WindowSizeAndStateSaver.SetWinPrefs(this, vm.PersPars.WindowPrefs);
            // Runs after SetWinPrefs so the restored window state picks the maximized or the
            // normal splitter slot.
            RestoreSplitterPos();

            AllowDrop = true;
        }

        private void StoreSplitterPos()
        {
            var windowMode = Application.Current.MainWindow.WindowState;

            // Minimized counts as normal here, so a change while minimized lands in the normal
            // slot.
            if (windowMode == WindowState.Maximized)
                vm.PersPars.SplitterPosMaximized = SplitterPos;
            else
                vm.PersPars.SplitterPosNormal = SplitterPos;
        }

        public void RestoreSplitterPos()
        {
            var windowMode = Application.Current.MainWindow.WindowState;

            // Setting SplitterPos runs its change callback, which writes the same value back to
            // the same slot.
            if (windowMode == WindowState.Maximized)
                SplitterPos = vm.PersPars.SplitterPosMaximized;
            else
                SplitterPos = vm.PersPars.SplitterPosNormal;
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            RestoreSplitterPos();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The view model sees the event before the base class, so it can set Cancel before
            // closing goes on.
            vm.OnMainWindowClosingHandler(e);
            base.OnClosing(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            vm.DragDropDragOver(e);
            base.OnDragOver(e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            vm.DragDropDrop(e);
            base.OnDrop(e);
        }
    }

    public class PersistentParametersStorage
    {
        private TVmMain vm;

        public PersistentParametersStorage(TVmMain vm)
        {
            this.vm = vm;
        }

        // return path to the file-location
        public static string GetPath(bool withFileName)
        {
            // Builds CommonApplicationData\company\title\ with a trailing backslash, taking
            // company and title from the assembly attributes. When withFileName is true, the GUID
            // file name with .xml is appended.
            var info = new AssemblyInformation();

            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + "\\" + info.AssemblyCompany + "\\" + info.AssemblyTitle + "\\"
                + (withFileName ? GuidForFilename.ToString() + ".xml" : string.Empty);
        }

        public static readonly Guid GuidForFilename = Guid.Parse("CA8FAFA3-20EC-47EB-9B06-5B455B8D5F66");

        // store persistent parameters to xml-file
        public void SaveToXML()
        {
            try
            {
                // CreateDirectory does nothing for an existing folder and creates any missing
                // parent folders.
                Directory.CreateDirectory(Path.GetDirectoryName(GetPath(true)));

                DataStorageSimple.StoreObjToXML(GetPath(true), vm.PersPars);
            }
            catch (Exception ea)
            {
                // Errors are shown to the user and not rethrown, so a failed save does not stop
                // the caller.
                var win = new PopupWindow(Application.Current.MainWindow);
                var txt = string.Format(TextResources.TbErrSaveConf, ea.Message);

                win.ShowMessageDialog(InfoKind.Exclamation, txt);
            }
        }

        public delegate void LoadFromXmlErrorDelegate(Exception e);

        // load persistent parameters from XML-file
        public void LoadFromXml(LoadFromXmlErrorDelegate errorDelegate)
        {
            var fileName = GetPath(true);

            try
            {
                // The file is opened read-only while other readers stay allowed. A missing file,
                // unreadable XML or a wrong root type all end in the catch.
                using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var pmd = DataStorageSimple.ReadObjFromXML(stream, typeof(TPersistentParameters));
                    vm.PersPars = (TPersistentParameters)pmd;
                }
            }
            catch (Exception e)
            {
                // PersPars is only replaced when both the read and the cast succeed. With a null
                // errorDelegate the error is dropped.
                errorDelegate?.Invoke(e);
            }
        }
    }

    public class TUcDutChannelSettings : INotifyPropertyChangedBase
    {
        public const int ChannelNameMaxLength = 12;

        [System.Xml.Serialization.XmlAttribute]
        public string Key { get; set; } // unique for each device channels

        private string _ChannelName;

        public string ChannelName
        {
            get
            {
                return _ChannelName;
            }

            set
            {
                // Longer names are cut to 12 characters, e.g. "ChannelNumber01" is stored as
                // "ChannelNumbe"; null stays null.
                if (value?.Length > ChannelNameMaxLength)
                    value = value.Substring(0, ChannelNameMaxLength);
                _ChannelName = value;
                // Changed() is called on every set, even when the value is unchanged.
                Changed();
            }
        }

        /// <summary>
        /// New settings start opened.
        /// </summary>
        private bool _Opened = true;

        public bool Opened
        {
            get
            {
                return _Opened;
            }

            set
            {
                _Opened = value;
                Changed();
            }
        }
    }
}
