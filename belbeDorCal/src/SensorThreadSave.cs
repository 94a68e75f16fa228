/*
 * Serializes all access to one sensor profile behind a single lock. This covers opening a serial
 * port or USB adapter, polling status, reading sensor infos and calibration entries, and running
 * calibration and password operations. Each profile result is wrapped into ErrorSens. Polling
 * keeps a cached SensStatus: a measurement-only read by default, and a full read after open, on
 * first use, after an error or when the sensor reports no init. A clone of the cache is returned
 * to callers.
 */
using nSensProfile;
using AlsaRel;
using nSensSeriesProgrUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using WPF_Helper;
using nSensProfile.DataTypes.NovaxTypes;
using System.Windows;
using System.Windows.Controls;
using UserControlsLib;
using System.Windows.Threading;
using UtilsStandard;

namespace belbeDorCal
{
	public class SensorThreadSave: INotifyPropertyChangedEx
	{
		/// <summary>
		/// Adapters are found through the D2XX listing by device description and serial number
		/// prefix. The plain converters and the bus converter use separate values.
		/// </summary>
		public const string UsbAdaptBus_DeviceDescription = "USB-NBUS Bus Cnv";
		public const string UsbAdapt_SerialNumberPrefix = "NONBCNV@";
		public const string UsbAdaptBus_SerialNumberPrefix = "NONBCNB@";
		public static readonly string[] UsbAdapt_DeviceDescriptions = new string[] { "USB-NBUS Converter", "USB-NBUS Converter 2" };

		/// <summary>
		/// Normal selects the plain converters, Test52 the bus converter, and All both.
		/// </summary>
		public enum AdapterKindT
		{
			Normal,
			Test52,
			All
		}

		/// <summary>
		/// Warning levels that DoPreCal passes in PreCalPar, chosen by whether temperature or
		/// humidity is calibrated.
		/// </summary>
		public const double DefURefDistWarnLevelHum = 4.8;
		public const double DefURefDistWarnLevelTemp = 4.8;
		internal iSensProfile sensProf;
		/// <summary>
		/// Guards every sensProf call. A C# lock is reentrant on the same thread, so nested calls
		/// such as Open into Open, or ReadSensInfos into SensReadAdditionalInfos, take it again
		/// without blocking.
		/// </summary>
		object lockObj = new object();

		/// <summary>
		/// True at start, so the first status poll does a full read. Cleared when a poll consumes
		/// it.
		/// </summary>
		bool forceReinitSens_ = true;

		/// <summary>
		/// Cached status, created by the first poll and updated by DoChangePsw.
		/// </summary>
		public SensStatus _sensStatus;

		public int NovaxBAddress
		{
			get
			{
				lock (lockObj)
				{
					return sensProf.NovaxBAddress;
				}
			}
			set
			{
				lock (lockObj)
				{
					sensProf.NovaxBAddress = value;
				}
				// The notification is raised after the lock is released.
				Changed();
			}
		}

		public SensorThreadSave()
		{
			sensProf = new iSensProfile();
			// The default address is set before any open and is used as the UUT number.
			sensProf.NovaxBAddress = (int)Wrp.DeviceAddress.Default; // brauchen wir für UUT Nummer
		}

		/// <summary>
		/// Opens the port with the fixed baud rate and stop bits. A non-empty adapter serial opens
		/// that D2XX adapter, and an empty one opens the COM port. The next poll does a full read
		/// whether or not the open succeeded.
		/// </summary>
		public ErrorSens Open(int comport, string usbAdaptSerienummer)
		{
			int sens = 0;
			ErrorSens ret;
			lock (lockObj)
			{
				sensProf.ComPort = comport;
				sensProf.BaudRate = Const.COM_Baudrate;
				sensProf.TwoStopBit = iSensProfile.TwoStopBitDef;
				sensProf.NovaxB = true;

				if (!string.IsNullOrEmpty(usbAdaptSerienummer))
				{
					ret = new ErrorSens(sensProf.OpenComD2XX(ref sens, usbAdaptSerienummer));
				}
				else
				{
					ret = new ErrorSens(sensProf.OpenComEx());
				}

				ForceReinitSens();
			}

			return ret;
		}

		/// <summary>
		/// For the first USB adapter, lists the plain converters and fails when none is found or
		/// when serial numbers repeat. The duplicate check comes last, so it wins when both apply.
		/// Otherwise it opens the first listed adapter by its serial.
		/// </summary>
		public ErrorSens Open(int comport, bool firstUsbAdapter)
		{
			ErrorSens ret = new ErrorSens();
			lock (lockObj)
			{
				if (firstUsbAdapter)
				{
					List<Wrp.UsbItem> adaptersDuplicates;
					var adapters = Wrp.D2XX_GetItemsList(UsbAdapt_DeviceDescriptions, UsbAdapt_SerialNumberPrefix, out adaptersDuplicates);
					if (adapters.Count < 1)
					{
						ret = new ErrorSens(ErrorSens.ErrSens.USB_AdapterNotFound);
					}
					if (adaptersDuplicates.Count > 0)
					{
						ret = new ErrorSens(ErrorSens.ErrSens.USB_AdapterSnrDoubles);
					}
					if (ret.IsOk)
					{
						// The port number is passed as 0 because a non-empty serial makes the
						// inner Open use the D2XX adapter.
						ret = Open(0, adapters[0].Sernum);
					}
				}
				else
				{
					ret = Open(comport, string.Empty);
				}
				ForceReinitSens();
				return ret;
			}
		}

		public ErrorSens Close()
		{
			ErrorSens ret;
			lock (lockObj)
			{
				ret = new ErrorSens(sensProf.CloseCom());
			}
			return ret;
		}

		/// <summary>
		/// Merges the plain and bus converter lists, plain first, along with their duplicate lists.
		/// Kinds not selected add empty lists. Example: All with 2 plain and 1 bus adapter returns
		/// 3 items.
		/// </summary>
		public static List<Wrp.UsbItem> GetUsbAdapters(out List<Wrp.UsbItem> snrDuplicatesError, AdapterKindT kind)
		{
			List<Wrp.UsbItem> snrDuplicatesErrN = new List<Wrp.UsbItem>();
			List<Wrp.UsbItem> snrDuplicatesErrB = new List<Wrp.UsbItem>();
			List<Wrp.UsbItem> listN = new List<Wrp.UsbItem>();
			List<Wrp.UsbItem> listB = new List<Wrp.UsbItem>();
			if (kind == AdapterKindT.Normal || kind == AdapterKindT.All)
			{
				listN = Wrp.D2XX_GetItemsList(UsbAdapt_DeviceDescriptions, UsbAdapt_SerialNumberPrefix, out snrDuplicatesErrN);
			}
			if (kind == AdapterKindT.Test52 || kind == AdapterKindT.All)
			{
				listB = Wrp.D2XX_GetItemsList(UsbAdaptBus_DeviceDescription, UsbAdaptBus_SerialNumberPrefix, out snrDuplicatesErrB);
			}
			List<Wrp.UsbItem> ret = new List<Wrp.UsbItem>(listN);
			ret.AddRange(listB);
			snrDuplicatesError = new List<Wrp.UsbItem>(snrDuplicatesErrN);
			snrDuplicatesError.AddRange(snrDuplicatesErrB);
			return ret;
		}

		enum ReadAction
		{
			Full, OnlyMeasVals
		}

		/// <summary>
		/// The duplicate list is discarded.
		/// </summary>
		public static List<Wrp.UsbItem> GetUsbAdapters(AdapterKindT kind)
		{
			return GetUsbAdapters(out _, kind);
		}

		public Wrp.UsbItem OpenedUsbItem()
		{
			lock (lockObj)
			{
				return sensProf.OpenedUsbItem;
			}
		}

		/// <summary>
		/// A full read gets sensor infos, device address, password flag and SetToInitState, each
		/// only if the step before succeeded, and then the measurement. OnlyMeasVals goes straight
		/// to the measurement. When the port is not open, the status gets a no-connection error and
		/// its infos and measurement are cleared.
		/// </summary>
		ErrorSens ReadSensStatus(ref SensStatus sensStatus, ReadAction readAction)
		{
			ErrorSens ret = new ErrorSens();
			lock (lockObj)
			{
				if (sensProf.Opened)
				{
					if (readAction != ReadAction.OnlyMeasVals)
					{
						SensInfos sensInfo;
						ret = ReadSensInfos(out sensInfo);

						if (ret.IsOk)
						{
							ret = new ErrorSens(sensProf.GetDeviceAddress(out Wrp.DeviceAddress deviceAddress));
							if (ret.IsOk)
							{
								sensStatus.DeviceAddress = deviceAddress;
							}
						}

						if (ret.IsOk)
						{
							sensStatus.SensInfos = sensInfo;
						}

						if (ret.IsOk)
						{
							ret = new ErrorSens(sensProf.IsPasswordSet(out bool IsPasswordSet));
							// PasswordProtected is assigned even if the query failed.
							sensStatus.PasswordProtected = IsPasswordSet;
						}

						if (ret.IsOk)
						{
							ret = new ErrorSens(sensProf.SetToInitState());
						}
					}
					if (ret.IsOk)
					{
						ret = ReadMvalFull(out MvalFull mvalFull);
						// A successful read with flag B8 set becomes NoInit. The measurement is
						// still stored in the status.
						if (ret.IsOk && mvalFull.StatFlags.B8_noInit)
						{
							ret = new ErrorSens(ErrorSens.ErrSens.NoInit);
						}
						sensStatus.MValFull = mvalFull;
					}
				}
				else
				{
					ret = new ErrorSens(ErrorsNovax.ErrProt.CommunicationError_No_Hardware_Connection_with_Sensor);
					sensStatus.MValFull = null;
					sensStatus.SensInfos = null;
					// Only this branch writes the error into the status here. On the open path the
					// caller stores the result.
					sensStatus.ErrorCode = ret;
				}

				return ret;
			}
		}

		// read sensor and reopen if reinit is needed
		public void ForceReinitSens()
		{
			// Consumed by the next GetSensorStatusHandled, which then does a full read.
			forceReinitSens_ = true;
		}

		/// <summary>
		/// A full read is forced by the pending flag, a missing cache, a previous error, or the
		/// caller's forceReInit. The measurement read always runs first, so a forced poll reads
		/// measurements twice. Example: after a failed poll the stored error is not OK, so the next
		/// poll reads fully. The reinit output is true only when that full read succeeds.
		/// </summary>
		public ErrorSens GetSensorStatusHandled(out SensStatus status, bool forceReInit, out bool reinit)
		{
			ErrorSens ret;
			reinit = false;
			lock (lockObj)
			{
				if (forceReinitSens_)
				{
					forceReinitSens_ = false;
					forceReInit = true;
				}

				if (_sensStatus == null)
				{
					_sensStatus = new SensStatus();
					forceReInit = true;
				}

				if (!_sensStatus.ErrorCode.IsOk)
				{
					forceReInit = true;
				}

				ret = ReadSensStatus(ref _sensStatus, ReadAction.OnlyMeasVals);
				// NoInit, which the measurement read reports when the init flag is clear, triggers a
				// full read that runs SetToInitState again.
				if (ret.ErrorCodeAsInt == (int)ErrorSens.ErrSens.NoInit || forceReInit)
				{
					ret = ReadSensStatus(ref _sensStatus, ReadAction.Full);
					if (ret.IsOk)
					{
						reinit = true; // need reinit in GUI to update data 
					}
				}
				// Stored so that a failed poll forces a full read next time.
				_sensStatus.ErrorCode = ret;

				status = (SensStatus)_sensStatus.Clone(); //copy data to read it outside of waiting lock

				// The returned error comes from the clone taken under the lock.
				return status.ErrorCode;
			}
		}

		/// <summary>
		/// On failure the output is reset to its default, so callers never keep a partly filled
		/// measurement.
		/// </summary>
		ErrorSens ReadMvalFull(out MvalFull mVals)
		{
			ErrorSens ret;
			lock (lockObj)
			{
				ret = new ErrorSens(sensProf.GetSensMeasValsFull(out mVals));
				if (!ret.IsOk)
				{
					mVals = default(MvalFull);
				}
			}
			return ret;
		}

		/// <summary>
		/// Builds a new nested part from factory calibration, its date and the visum, each step
		/// only after the previous one succeeds. Any failure leaves nSensHT null.
		/// </summary>
		ErrorSens SensReadAdditionalInfos(SensInfos sensInfos)
		{
			ErrorSens ret = new ErrorSens();
			lock (lockObj)
			{
				sensInfos.nSensHT = new T_nSensHT();
				if (ret.IsOk)
				{
					ret = new ErrorSens(sensProf.GetFactCal(out T_Calstruct factcal));
					sensInfos.nSensHT.FactCal = factcal;
				}
				if (ret.IsOk)
				{
					// Devices with capability below 6 are not asked for the calibration date, and
					// their date stays null.
					if (sensInfos.Cap_Device >= 6)
					{
						ret = new ErrorSens(sensProf.GetLastFactCal(out DateTime? lastFactCal));
						if (ret.IsOk)
						{
							sensInfos.nSensHT.LastFactCal = lastFactCal;
						}
					}
					else
					{
						sensInfos.nSensHT.LastFactCal = null;
					}
				}
				if (ret.IsOk)
				{
					ret = new ErrorSens(sensProf.GetSensVisum(out string visum));
					sensInfos.nSensHT.Visum = visum;
				}
			}
			if (!ret.IsOk)
			{
				sensInfos.nSensHT = null;
			}
			return ret;
		}

		/// <summary>
		/// Reads in order: kind (Unknown becomes DeviceUnknown), name, device capability (below
		/// CAP_DeviceMin becomes CapDeviceToLow), required master capability, serial, firmware and
		/// additional infos. The first failure skips the rest, and the output is set to null.
		/// </summary>
		ErrorSens ReadSensInfos(out SensInfos sensInfos)
		{
			int cap = 0;
			ErrorSens ret;
			ret = new ErrorSens();
			lock (lockObj)
			{
				sensInfos = new SensInfos();
				if (ret.IsOk)
				{
					ret = new ErrorSens(sensProf.CheckGUID(out iSensProfile.SensorKind sensType));
					if (ret.IsOk)
					{
						sensInfos.SensorKind = sensType;
						if (sensType == iSensProfile.SensorKind.Unknown)
						{
							ret = new ErrorSens(ErrorSens.ErrSens.DeviceUnknown);
						}
					}
				}
				if (ret.IsOk)
				{
					ret = new ErrorSens(sensProf.GetDeviceName(out string devicename));
					if (ret.IsOk)
					{
						sensInfos.DeviceName = devicename;
					}
				}

				if (ret.IsOk)
				{
					ret = new ErrorSens(sensProf.GetProfileCap(out cap));
				}
				if (ret.IsOk)
				{
					sensInfos.Cap_Device = cap;
					if (sensInfos.Cap_Device < Const.CAP_DeviceMin) // ab Version 1, because Version was not supported in Version 0
					{
						ret = new ErrorSens(ErrorSens.ErrSens.CapDeviceToLow);
					}
				}
				if (ret.IsOk)
				{
					ret = new ErrorSens(sensProf.GetReqMCap(out cap));
				}
				if (ret.IsOk)
				{
					sensInfos.Cap_Req = cap;
					// The device may not need a master capability above this program's CAP_Master.
					if (sensInfos.Cap_Req > Const.CAP_Master) // ab Version 1, because Version was not supported in Version 0
					{
						ret = new ErrorSens(ErrorSens.ErrSens.CapMasterToLow);
					}
				}
				if (ret.IsOk)
				{
					ret = new ErrorSens(sensProf.GetSensSnr(out string snr));
					sensInfos.SerialNumber = snr;
				}
				if (ret.IsOk)
				{
					ret = new ErrorSens(sensProf.GetDevSWVers(out string firmware));
					if (ret.IsOk)
					{
						// The capability is appended as three digits. Example: firmware text F
						// with capability 7 becomes "F C007".
						sensInfos.Firmware = firmware + " C" + string.Format("{0:d3}", sensInfos.Cap_Device);
					}
				}
				if (ret.IsOk)
				{
					ret = SensReadAdditionalInfos(sensInfos);
				}
			}
			if (!ret.IsOk)
			{
				sensInfos = null;
			}

			return ret;
		}

		/// <summary>
		/// When writing, sets the password first, then writes temperature, humidity and dummy kind.
		/// When reading, only gets them. A range-corrected warning is accepted: the corrected value
		/// is copied back into settings and later steps still run. A password used for writing is
		/// reset to empty afterwards, unless the result is a timeout.
		/// </summary>
		public ErrorSens ReadWriteDummySettings(bool write, ref UcDummySetConf settings, string psw)
		{
			ErrorSens ret = new ErrorSens();
			bool needPasswordSet = false;
			lock (lockObj)
			{
				if (ret.IsOk)
				{
					if (write)
					{
						needPasswordSet = !string.IsNullOrEmpty(psw);
						ret = new ErrorSens(sensProf.SetDumValTempPsw(string.IsNullOrEmpty(psw) ? string.Empty : psw));
						// With no password given, an object-not-available answer counts as
						// success.
						if (string.IsNullOrEmpty(psw) && ret.IsObjectNotAvailable)
						{
							ret = new ErrorSens();
						}
					}
				}
				if (ret.IsOk)
				{
					double value = settings.Temperature;
					ret = new ErrorSens(sensProf.GetSetDummyVal(write, false, ref value));
					if (ret.IsWRN_ranCorr || ret.IsOk)
					{
						settings.Temperature = value;
					}
				}
				if (ret.IsOk || ret.IsWRN_ranCorr)
				{
					double humValue = settings.Humidity;
					var rethum = new ErrorSens(sensProf.GetSetDummyVal(write, true, ref humValue));
					if (rethum.IsWRN_ranCorr || rethum.IsOk)
					{
						settings.Humidity = humValue;
					}
					// The humidity result replaces ret only when it is not OK. So an OK humidity
					// step keeps an earlier temperature warning.
					if (!rethum.IsOk)
					{
						ret = rethum;
					}
				}

				if (ret.IsOk || ret.IsWRN_ranCorr)
				{
					var val = settings.DummyKind;
					var retv = new ErrorSens(sensProf.GetSetDummyKind(write, ref val));
					if (retv.IsOk)
					{
						settings.DummyKind = val;
					}
					if (!retv.IsOk)
					{
						ret = retv;
					}
				}

				// Resetting the password is skipped after a timeout. A failure while resetting
				// overrides the earlier result.
				if (!ret.IsTimeout && needPasswordSet)
				{
					var retPsw = new ErrorSens(sensProf.SetDumValTempPsw(string.Empty));
					if (!retPsw.IsOk)
					{
						ret = retPsw;
					}
				}
			}


			return ret;
		}

		public ErrorSens ReadRefEntryAsCalPointEntry(int refEntry, out CalPointEntry calPointEntry)
		{
			ErrorSens ret;
			lock (lockObj)
			{
				// The salt's nominal temperature is passed to GetCalRefCompHum; only the reference
				// humidity of the result is used.
				ret = new ErrorSens(sensProf.GetCalRefCompHum(refEntry, iSensProfile.SaltNomTemp, out tCalRefData calRefData));

				if (ret.IsOk)
				{
					calPointEntry = new CalPointEntry();
					calPointEntry.CalPointEntryInf_ = new CalPointEntryInf(calRefData.RefHum);
					// The reference index is cast to the special reference index enum.
					calPointEntry.SimulatedRefEntryIndex = new RefEntryIndex() { Value = (RefEntryIndex.SpezRefEntryIndex)refEntry };
				}
				else
				{
					calPointEntry = null;
				}
			}
			return ret;
		}

		/// <summary>
		/// Gets the list of used entry indices, then reads the info for each one. After the first
		/// failure no more entries are added and the partial collection is returned unsorted. On
		/// success the entries are ordered ascending by Calsoll.
		/// </summary>
		public ErrorSens ReadCalPointEntries(bool tempCal, out ObservableCollection<CalPointEntry> calPointEtries)
		{
			ErrorSens ret = new ErrorSens();
			calPointEtries = new ObservableCollection<CalPointEntry>();
			lock (lockObj)
			{

				byte[] calPointEntriesOrder = new byte[0];
				if (ret.IsOk)
				{
					ret = new ErrorSens(sensProf.GetUsedCalPointEntries(tempCal, out calPointEntriesOrder));
				}

				if (ret.IsOk)
				{
					foreach (var calPointEntryOrder in calPointEntriesOrder)
					{
						CalPointEntry calPointEntry = new CalPointEntry();
						CalPointEntryInf calPointEntryinf = null;
						if (ret.IsOk)
						{
							ret = new ErrorSens(sensProf.GetCalPointEntryInf(tempCal, calPointEntryOrder, out calPointEntryinf));
						}
						if (ret.IsOk)
						{
							calPointEntry.CalPointEntryInf_ = calPointEntryinf;
							calPointEntry.CalPointEntryIndex = calPointEntryOrder;
							calPointEntry.TempCal = tempCal;
							calPointEtries.Add(calPointEntry);
						}
					}
				}
				if (ret.IsOk)
				{
					// OrderBy is stable, so entries with equal Calsoll keep the sensor's order.
					var ordered = new ObservableCollection<CalPointEntry>(calPointEtries.OrderBy((CalPointEntry) => { return CalPointEntry.CalPointEntryInf_.Calsoll; }).ToList());
					calPointEtries = ordered;
				}
			}
			return ret;
		}

		public ErrorSens DoClrCal(bool tempCal, CalPar calPar)
		{
			lock (lockObj)
			{
				return new ErrorSens(sensProf.DoClrCal(tempCal, calPar));
			}
		}

		public ErrorSens DoPreCal(bool tempCal, double sollVal, out PreCalInfo preCalInfo)
		{
			lock (lockObj)
			{
				PreCalPar preCalPar = new PreCalPar();
				// The current local time is stored in the pre-calibration parameters.
				preCalPar.URefDistWarnLevel = tempCal ? DefURefDistWarnLevelTemp : DefURefDistWarnLevelHum;
				preCalPar.DatTim.FromDateTime(DateTime.Now);
				return new ErrorSens(sensProf.DoPreCal(tempCal, preCalPar, out preCalInfo));
			}
		}

		public ErrorSens DoStoreCal(bool tempCal, CalPar calPar, out StoreCalInfo sci)
		{
			lock (lockObj)
			{
				return new ErrorSens(sensProf.DoStoreCal(tempCal, calPar, out sci));
			}
		}

		/// <summary>After a successful change the status takes the sensor's password state again.</summary>
		public ErrorSens DoChangePsw(tPswChng pswChng)
		{
			lock (lockObj)
			{
				var ret = new ErrorSens(sensProf.DoChangePsw(pswChng));
				// The password state is read again only if the change succeeded and a cached
				// status exists. If that read fails, the flag stays as it was and the change
				// result is still returned.
				if (ret.IsOk && _sensStatus != null && sensProf.IsPasswordSet(out bool pswIsSet).IsOk)
					_sensStatus.PasswordProtected = pswIsSet;
				return ret;
			}
		}

		public ErrorSens IsPasswordSet(out bool pswIsSet)
		{
			lock (lockObj)
			{
				return new ErrorSens(sensProf.IsPasswordSet(out pswIsSet));
			}
		}
	}
}
