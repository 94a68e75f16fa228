using nSensProfile;
using AlsaRel;
using nSensSeriesProgrUI;
using System;
using System.Runtime.CompilerServices;
using WPF_Helper;
using nSensProfile.DataTypes.NovaxTypes;
using UtilsStandard;
using System.Windows;
using System.Security.Cryptography.X509Certificates;

namespace belbeDorCal
{
	/// <summary>
	/// Observable snapshot of one sensor's state: password flag, error, sensor infos, device
	/// address and last full measurement, each setter raising a change notification. MValFullErr is
	/// derived from both the error code and the measurement, so the setters of both also notify it.
	/// Clone copies the parts with binary copies, so a snapshot can be handed out and read apart
	/// from the live object.
	/// </summary>
	public class SensStatus : INotifyPropertyChangedEx, ICloneable
	{
		bool _PasswordProtected;
		ErrorSens _ErrorCode;
		SensInfos _SensInfos;
		Wrp.DeviceAddress? _DeviceAddress;

		/// <summary>
		/// Starts with a default error object so ErrorCode is never null when MValFullErr reads it.
		/// </summary>
		public SensStatus()
		{
			ErrorCode = new ErrorSens();
		}

		MvalFull _MValFull;

		/// <summary>
		/// Gibt es ein Passwort für Administrator ist true
		/// </summary>
		public bool PasswordProtected
		{
			get { return _PasswordProtected; }
			set { _PasswordProtected = value; Changed(); }
		}

		public ErrorSens ErrorCode
		{
			get
			{
				return _ErrorCode;
			}
			set
			{
				// MValFullErr is derived from the error code as well.
				_ErrorCode = value; Changed(); Changed(nameof(MValFullErr));

			}
		}

		public SensInfos SensInfos
		{
			get { return _SensInfos; }
			set { _SensInfos = value; Changed(); }
		}

		public Wrp.DeviceAddress? DeviceAddress
		{
			get { return _DeviceAddress; }
			set { _DeviceAddress = value; Changed(); }
		}

		public MvalFull MValFull
		{
			get { return _MValFull; }
			set { _MValFull = value; Changed(); Changed(nameof(MValFullErr)); }
		}

		/// <summary>
		/// Returns null when nothing is wrong. A non-OK error code gives a general error object.
		/// Otherwise, only when measurement flag bit 6 or 7 is set, a measurement error is built
		/// from text lines. The overflow and underflow bits are added only in that case.
		/// </summary>
		public ErrorObj MValFullErr
		{
			get
			{
				ErrorObj ret = null;
				if (!ErrorCode.IsOk)
				{
					ret = new ErrorObj(WpfHelper.FindTextRes("TbError"), ErrorCode);
				}
				else  if (MValFull != null)
				{
					if (MValFull.StatFlags.B6_errorTemp || MValFull.StatFlags.B7_errorHum)
					{
                        Conv.StringListCrLf err = new Conv.StringListCrLf();
                        err.Prefix = "-";

						if (MValFull.StatFlags.B7_errorHum)
						{
                            err.Add(WpfHelper.FindTextRes("TbErrHum"));
                        }

                        if (MValFull.StatFlags.B6_errorTemp)
						{
                            err.Add(WpfHelper.FindTextRes("TbErrTemp"));
                        }

						if (MValFull.StatFlags.B0_overFlowTemp)
						{
                            err.Add(WpfHelper.FindTextRes("TbTempOverflow"));
                        }

						if (MValFull.StatFlags.B1_underFlowTemp)
						{
                            err.Add(WpfHelper.FindTextRes("TbTempUnderflow"));
                        }

                        // The prefix changes before the last Add, so the flags line, showing the
                        // raw flag value as four hex digits, gets a different lead than the dash
                        // items.
                        err.Prefix = "\r\n";
                        err.Add(WpfHelper.FindTextRes("LblFlags") + Conv.IntToHexString(MValFull.StatFlags.Value, 4));
						ret = new ErrorObj(WpfHelper.FindTextRes("TbErrMeasurement"), err.ToString());
					}
				}
				return ret;
			}
		}

		/// <summary>
		/// PasswordProtected goes through its setter on the new object. The other fields are
		/// assigned to backing fields, so they raise no notifications.
		/// </summary>
		public virtual object Clone()
		{
			var val = new SensStatus();
			val.PasswordProtected = this.PasswordProtected;
			val._DeviceAddress = CloneManager.CopyObjectBinary(_DeviceAddress);
			val._ErrorCode = CloneManager.CopyObjectBinary(_ErrorCode);
			val._MValFull=CloneManager.CopyObjectBinary(_MValFull);
			val._SensInfos = CloneManager.CopyObjectBinary(_SensInfos);
			return val;
		}


	}
}
