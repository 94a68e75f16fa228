/*
 * Runs a sensor through device states. The constructor starts with SetScanForDevice. SetInitialize
 * installs DSInitializing, which swaps in a new profile and then moves either to DsOnline or back
 * to scanning. DsOnline polls full measurement values and falls back to scanning on a no-init
 * reading or repeated failures. TSensInfo is a separate XML-serializable record of sensor details.
 */
using AlsaRel;
using NovaxProt = AlsaRel;
using nSensProfile;
using nSensProfile.DataTypes.NovaxTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using static nSensProfile.iSensProfile;
using System.Xml.Serialization;

#region Sensor


namespace nLnSChNS
{
    public class DSInitializing : DeviceState
    {
        /// <summary>
        /// Stays false if any profile step throws; Run uses it to choose the next state.
        /// </summary>
        bool initialized;
        public DSInitializing(NovaxDevice novaxDevice)
        {
            try
            {
                target = novaxDevice;
                // The I/O stream is taken before the old profile is disposed so the new profile
                // reuses the same connection; any exception in these steps leaves initialized false.
                Stream comStream = target.Profile.Iostream;    //  Take the 'old' profile of the sensor
                target.Profile.Dispose();                       //  Dispose old profile
                target.Profile = target.SupportedDevice.ProfileCreator(comStream); //  Create a new one
                target.Profile.SetFlagNoInit(false);            //  Script is triggered the first time
                initialized = true;
            }
            catch { initialized = false; }
        }
        /// <summary>
        /// The cast requires the target to be a Sensor, since only Sensor defines SetDsOnline.
        /// </summary>
        public override void Run()
        {
            if (initialized)
            {
                ((Sensor)target).SetDsOnline();
            }
            else target.SetScanForDevice();
        }
    }
    public class DsOnline : DeviceState
    {
        /// <summary>
        /// Holds the last accepted reading; it is left unchanged when a read fails or has B8_noInit
        /// set.
        /// </summary>
        public MvalFull mvalFull;

        /// <summary>
        /// Counts consecutive failed reads; any ok response resets it, including one with B8_noInit
        /// set.
        /// </summary>
        private int retryCnt;
        public MvalFull MeasVals { get { return (mvalFull); } }

        public DsOnline(NovaxDevice novaxDevice) { target = novaxDevice; }
        public override void Run()
        {
            if (((iSensProfile)target.Profile).GetSensMeasValsFull(out nSensProfile.DataTypes.NovaxTypes.MvalFull mvalFull).IsOk)
            {
                // A reading flagged B8_noInit is not stored and sends the device back to scanning.
                if (mvalFull.StatFlags.B8_noInit) target.SetScanForDevice();
                else
                    this.mvalFull = mvalFull;
                this.retryCnt = 0;
            }
            else this.retryCnt++;
            // Example: three failures in a row leave retryCnt at 3 and polling continues; a fourth
            // makes it 4, which exceeds 3 and triggers SetScanForDevice.
            if (this.retryCnt > 3) target.SetScanForDevice();
        }
    }

    public class Sensor : NovaxDevice, INotifyPropertyChanged
    {
        public const int MinNsensCap = 0x0E;
        public const string nSensMinFirmware = "V2.10";

        /// <summary>
        /// Every entry uses MinNsensCap and the same ProfileCreator, which DSInitializing calls
        /// through SupportedDevice.ProfileCreator.
        /// </summary>
        public static readonly List<SupportedDevice> SUPPORTED_DEVICES = new List<SupportedDevice>
        {
            new SupportedDevice(iSensProfile.DEVICEGUID_HT_Exx, string.Empty, MinNsensCap, 1, new ProfileCreatorDelegate(ProfileCreator)),
            new SupportedDevice(iSensProfile.DEVICEGUID_HT_Cxx, string.Empty, MinNsensCap, 1, new ProfileCreatorDelegate(ProfileCreator)),
            new SupportedDevice(iSensProfile.DEVICEGUID_T_Nxx, string.Empty, MinNsensCap, 1, new ProfileCreatorDelegate(ProfileCreator))
        };
        private static NovaxProt.NovaxCom ProfileCreator(Stream comStream) { return new nSensProfile.iSensProfile(comStream); }

        public Sensor( Stream iostream) : base("", iostream, SUPPORTED_DEVICES, SCANTYPE_DEVICE)
        {
            SetScanForDevice();
        }


        public override void SetInitialize()
        {
            // The current State must be non-null, because its Server becomes the new state's
            // target; the state is replaced before base.SetInitialize runs.
            State = new DSInitializing(this.State.Server);
            base.SetInitialize();
        }

        public void SetDsOnline()
        {
            State = new DsOnline(this);
        }


        public override void DisposeManaged() {}
        public override void DisposeUnManaged() {}

    }


    [Serializable]
    public class TSensInfo
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor.
        /// </summary>
        public TSensInfo() { }
        public TSensInfo(string Sensor, string SerialNumber,
            string FirmwareVersion, SensorKind sensorKind) : this()
        {
            SensorName = Sensor;
            this.SerialNumber = SerialNumber;
            this.FirmwareVersion = FirmwareVersion;
            SensorKind = sensorKind;
        }
        [XmlAttribute]
        public SensorKind SensorKind
        { get; set; }
        [XmlAttribute]
        public string SensorName
        { get; set; }
        [XmlAttribute]
        public string SerialNumber
        { get; set; }
        /// <summary>
        /// Without XmlAttribute, XmlSerializer writes this as a child element instead of an
        /// attribute.
        /// </summary>
        public string FirmwareVersion
        { get; set; }
    }

    #endregion
    
}
