/*
 * Keeps a few settings: a port number, a flag for using it, a calibration flag, an adapter serial
 * string and a temperature unit. Each setter stores the value and then calls Changed(), even when
 * the new value equals the old one.
 */
using nSensSeriesProgrUI;
using System.Runtime.CompilerServices;
using WPF_Helper;

namespace belbeDorCal
{
	public class PersistentParameters : INotifyPropertyChangedEx
	{
		private int _ComPort;
		public int ComPort
		{
			get { return _ComPort; }
			set { _ComPort = value; Changed(); }
		}

		private bool _UseComPort;
		public bool UseComPort
		{
			get { return _UseComPort; }
			set { _UseComPort = value; Changed(); }
		}

		private bool _ValType_EnableCal;
		public bool ValType_EnableCal
		{
			get { return _ValType_EnableCal; }
			set { _ValType_EnableCal = value; Changed(); }
		}

		private string _UsbAdapterSerNum;
		public string UsbAdapterSerNum
		{
			get { return _UsbAdapterSerNum; }
			set { _UsbAdapterSerNum = value; Changed(); }
		}

		private UtilsStandard.MUnits _UnitTemperature;
		public UtilsStandard.MUnits UnitTemperature
		{
			get { return _UnitTemperature; }
			set { _UnitTemperature = value; Changed(); }
		}

		/// <summary>
		/// ComPort starts at 1. The assignment goes through the setter, so Changed() runs during
		/// construction.
		/// </summary>
		public PersistentParameters()
		{
			ComPort = 1;
		}
	}
}
