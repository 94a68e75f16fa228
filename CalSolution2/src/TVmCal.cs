using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using UserControlsLib;
using UtilsStandard;

namespace CalSolution2
{
    /// <summary>
    /// View model of the calibration: the points of the active sensors, their dialogs, the
    /// calibration of all sensors and the certificates. The points are kept in a temporary file
    /// whenever they change, so they can be restored after a restart.
    /// </summary>
    public class TVmCal : INotifyPropertyChanged
    {
        public static readonly string TempFilePath = Path.Combine(Path.GetTempPath(), "CalSolution2CalPoints.xml");

        readonly ITVmMain vm;
        bool _CalEnabled;
        TCalDataSensors _CalDataSensors = new TCalDataSensors();
        TCalDataSensors _CalDataSensorsFromTempFile;
        TRefInput lastRefInput = new TRefInput();

        public event PropertyChangedEventHandler PropertyChanged;

        public TVmCal(ITVmMain vm)
        {
            this.vm = vm;
            _CalDataSensorsFromTempFile = TCalDataSensors.Load(TempFilePath);
        }

        /// <summary>
        /// Enabling takes one sensor for each channel whose sensor is online; disabling drops all
        /// calibration points.
        /// </summary>
        public bool CalEnabled
        {
            get { return _CalEnabled; }
            set
            {
                if (_CalEnabled == value)
                    return;
                _CalEnabled = value;
                CalDataSensors = value ? new TCalDataSensors(vm.DutChannelViewsGetActive().Select(v => v.SensChannel)) : new TCalDataSensors();
                Changed(nameof(CalEnabled));
            }
        }

        public TCalDataSensors CalDataSensors
        {
            get { return _CalDataSensors; }
            private set { _CalDataSensors = value; Changed(nameof(CalDataSensors)); }
        }

        /// <summary>The points of the temporary file; null when there are none.</summary>
        public TCalDataSensors CalDataSensorsFromTempFile
        {
            get { return _CalDataSensorsFromTempFile; }
            private set { _CalDataSensorsFromTempFile = value; Changed(nameof(CalDataSensorsFromTempFile)); }
        }

        TPersistentParameters PersPars => vm.PersPars;

        void Changed(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>The given points, else those of CalDataSensors.</summary>
        void StoreTempFile(TCalDataSensors data = null)
        {
            (data ?? CalDataSensors).Store(TempFilePath);
            CalDataSensorsFromTempFile = TCalDataSensors.Load(TempFilePath);
        }

        /// <summary>
        /// The stored points of the sensors that are online now; false when none of them is.
        /// </summary>
        public bool RestoreCalpointsFromTempFile()
        {
            TCalDataSensors restored = TCalDataSensors.Load(TempFilePath);
            if (restored == null || restored.AttachChannels(vm.DutChannelViewsGetActive().Select(v => v.SensChannel)) == 0)
                return false;
            _CalEnabled = true;
            CalDataSensors = restored;
            Changed(nameof(CalEnabled));
            return true;
        }

        /// <summary>
        /// Asks for the reference and adds the point, with each sensor's statistic values now;
        /// nothing while calibration is off.
        /// </summary>
        public void AddCalPointAllSensUi()
        {
            if (!CalEnabled)
                return;
            TRefInput refInput = CloneManager.CopyObject(lastRefInput);
            refInput.UseMoveAverage = PersPars.CalSettings.UseMoveAverage;
            if (!ShowRefInput(refInput))
                return;
            TStatVals[] StatValsOf(nLnSCh.TSensChannel ch) => (ch?.Tag as TSensChannelTag)?.Statistic.CalculatedStatValsCopy;
            // Every sensor needs statistic values, and the moving average must have observed the
            // moving time (at most the statistic's window).
            int minObsTime = Math.Min(PersPars.CalSettings.MovingTime, PersPars.FilterTime);
            if (CalDataSensors.CalDataSensors.Any(s => !(StatValsOf(s.SensChannel) is TStatVals[] vals) || refInput.UseMoveAverage && vals[0].ObsTime < minObsTime))
            {
                new PopupWindow(Application.Current?.MainWindow).ShowMessageDialog(InfoKind.Warning, TextResources.ErrCalNotReady);
                return;
            }
            lastRefInput = refInput;
            DateTime now = DateTime.Now;
            CalDataSensors.AddCalPoint(refInput, ch => StatValsOf(ch) is TStatVals[] vals ? new TLogPoint(vals, now) : new TLogPoint());
            StoreTempFile();
        }

        public bool EditRefInputUi(TCalibrationPoint calPoint)
        {
            TRefInput refInput = CloneManager.CopyObject(calPoint.RefInput);
            if (!ShowRefInput(refInput))
                return false;
            calPoint.RefInput = refInput;
            StoreTempFile();
            return true;
        }

        bool ShowRefInput(TRefInput refInput)
        {
            var pw = new PopupWindow(Application.Current?.MainWindow);
            pw.BevoreShow += (se, ea) =>
            {
                ea.PopWindVm.ImageLeftContent = null;
                ea.PopWindVm.AdditionalContent = new UcRefInput(PersPars) { RefInput = refInput };
            };
            return pw.ShowMessageDialog(InfoKind.Question, MessageBoxButton.OKCancel, Buttons.OK, TextResources.CaptCalPoint) == Buttons.OK;
        }

        public void DeleteCalPoint(TCalibrationPoint calPoint)
        {
            CalDataSensors.DeleteCalPoint(calPoint);
            StoreTempFile();
        }

        public async Task CalibrateAllSensorsUiAsync()
        {
            string job = vm.JobCounter.JobAdd(nameof(CalibrateAllSensorsUiAsync));
            TCalDataSensors data = CalDataSensors;
            try
            {
                await Task.Run(() => data.Calibrate());
                StoreTempFile(data);
            }
            catch (Exception e)
            {
                TVmMain.DispErrWindow(TVmMain.ErrKind.Exception, e, ErrTxtGenerator);
                return;
            }
            finally
            {
                vm.JobCounter.JobRemove(job);
            }
            bool ok = data.CalDataSensors.All(s => s.IsCalibrationOk);
            new PopupWindow(Application.Current?.MainWindow).ShowMessageDialog(ok ? InfoKind.Info : InfoKind.Warning,
                ok ? TextResources.TbCalSucc : TextResources.TbCalNotSuccessful);
        }

        public void ShowCalStatusPopUp(TCalResult calResult)
        {
            string text;
            InfoKind kind = InfoKind.Error;
            switch (calResult?.Status)
            {
                case TCalResult.TStatus.Success: text = TextResources.TbCalSucc; kind = InfoKind.Info; break;
                case TCalResult.TStatus.NotSuccessful: text = TextResources.TbCalNotSuccessful; break;
                case TCalResult.TStatus.ComError: text = TextResources.TbCalComErr; break;
                case TCalResult.TStatus.CalError: text = TextResources.TbCalErr; break;
                default: text = TextResources.TbCalNotTrans; kind = InfoKind.Info; break;
            }
            if (!string.IsNullOrEmpty(calResult?.Message))
                text += "\r\n\r\n" + calResult.Message;
            new PopupWindow(Application.Current?.MainWindow).ShowMessageDialog(kind, text);
        }

        /// <summary>
        /// A Word certificate, from the template of the calibration settings, for each sensor
        /// marked for it.
        /// </summary>
        public async void CertGenerate()
        {
            if (TVmMain.VersionWord == null)
            {
                new PopupWindow(Application.Current?.MainWindow).ShowMessageDialog(InfoKind.ErrorMessage, TextResources.TbOfficeNotInstalled);
                return;
            }
            string job = vm.JobCounter.JobAdd(nameof(CertGenerate));
            try
            {
                var connection = new TWordCertConnection(PersPars.CalSettings.CertTemplate);
                foreach (TCalDataSens sens in CalDataSensors.CalDataSensors.Where(s => s.CertGenerate).ToArray())
                {
                    Exception err = await connection.TransferAsync(sens);
                    if (err != null && !PersPars.CalSettings.SkipCertErrors)
                        TVmMain.DispErrWindow(TVmMain.ErrKind.Exception, err, TWordCertConnection.TransferErrGenerator);
                }
            }
            finally
            {
                vm.JobCounter.JobRemove(job);
            }
        }

        /// <summary>
        /// The message of a failed calibration operation instead of its whole exception.
        /// </summary>
        public static string ErrTxtGenerator(TVmMain.ErrKind kind, object err, string prop, ref bool suppressPop)
        {
            return err is Exception e ? TextResources.TbOperationFail + "\r\n\r\n" + e.Message : prop;
        }
    }
}
