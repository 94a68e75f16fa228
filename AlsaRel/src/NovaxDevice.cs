/*
 * Identifies a device over its NovaxCom profile and decides whether this program supports it. A
 * state object in State does one step per Run. SetScanForDevice installs DSScan, whose Run calls
 * Scan. Scan reads GUID, profile capability, required master capability, firmware version and
 * name. It sets Compatibility only when all five reads succeed, and calls SetInitialize only for a
 * compatible device. Derived classes override SetInitialize to install their next state. If they
 * do not, State remains the scan state and each later Run scans again. Every assignment to State
 * raises StateChanged and then PropertyChanged.
 */
namespace AlsaRel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using UtilsStandard;

    public delegate NovaxCom ProfileCreatorDelegate(Stream comStream);

    public enum Compatibility
    {
        Compatible,
        /// <summary>
        /// GUID unbekannt.
        /// </summary>
        SensorAndProductNotCompatible,
        /// <summary>
        /// Profil-Capability des Geräts zu niedrig.
        /// </summary>
        ProductNotCompatible,
        /// <summary>
        /// Das Gerät verlangt eine höhere Master-Capability.
        /// </summary>
        MasterNotCompatible
    }

    /// <summary>
    /// One entry of the supported list: Scan matches the device's GUID against DevGuid. It then
    /// requires a reported profile capability of at least MinProfileCap and a required master
    /// capability of at most MasterCap.
    /// </summary>
    public class SupportedDevice
    {
        public SupportedDevice(Guid devGuid, string name, int minProfileCap, int masterCap, ProfileCreatorDelegate profileCreator)
        {
            DevGuid = devGuid;
            Name = name;
            MinProfileCap = minProfileCap;
            MasterCap = masterCap;
            ProfileCreator = profileCreator;
        }
        public Guid DevGuid { get; private set; }
        public string Name { get; private set; }
        public int MinProfileCap { get; private set; }
        /// <summary>
        /// Capability dieses Masters; das Gerät darf nicht mehr verlangen.
        /// </summary>
        public int MasterCap { get; private set; }
        public ProfileCreatorDelegate ProfileCreator { get; private set; }
    }

    /// <summary>
    /// A state only acts through target, which derived states set to their device.
    /// </summary>
    public abstract class DeviceState
    {
        protected NovaxDevice target;
        public NovaxDevice Server => target;
        /// <summary>
        /// Ein Schritt des Zustands.
        /// </summary>
        public abstract void Run();
    }

    /// <summary>
    /// Zustandsmaschine eines Geräts: Suche (GUID, Capabilities, Firmware, Name), Prüfung gegen die unterstützten
    /// Geräte, dann SetInitialize und die Zustände des Profils.
    /// </summary>
    public abstract class NovaxDevice : IDisposableBase, INotifyPropertyChanged
    {
        public const int SCANTYPE_DEVICE = 0;

        public class DeviceStateChangedEventArgs : EventArgs
        {
            public DeviceState OldState { get; set; }
            public DeviceState NewState { get; set; }
        }

        /// <summary>
        /// Sucht das Gerät bei jedem Run, bis es ein unterstütztes findet.
        /// </summary>
        public class DSScan : DeviceState
        {
            public DSScan(NovaxDevice novaxDevice) { target = novaxDevice; }
            public override void Run() { target.Scan(); }
        }

        /// <summary>
        /// The stream is handed in, not opened here, so Profile.CloseCom does not close it.
        /// </summary>
        protected NovaxDevice(string name, Stream ioStream, List<SupportedDevice> supportedDevices, int scanType)
        {
            UserFriendlyName = name;
            SupportedDevices = supportedDevices;
            ScanType = scanType;
            // Profile allows answers of up to 1024 payload bytes, decodes text as code page 1252
            // and sends requests without a bus address byte.
            Profile = new NovaxCom(ioStream, 1024, STRf.Cp1252, false, Wrp.TNovaxMode.Slave);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DeviceStateChangedEventArgs> StateChanged;

        public List<SupportedDevice> SupportedDevices { get; private set; }
        public int ScanType { get; private set; }
        public NovaxCom Profile { get; set; }
        public SupportedDevice SupportedDevice { get; private set; }
        public Guid DevGuid { get; private set; }
        public string SwVers { get; private set; }
        public string UserFriendlyName { get; private set; }
        public Compatibility? Compatibility { get; private set; }
        public bool IsCompatible => Compatibility == AlsaRel.Compatibility.Compatible;

        DeviceState state;
        public DeviceState State
        {
            get { return state; }
            // There is no equality check, so assigning the same state again still raises both
            // events.
            protected set
            {
                DeviceState old = state;
                state = value;
                StateChanged?.Invoke(this, new DeviceStateChangedEventArgs { OldState = old, NewState = value });
                Changed(nameof(State));
            }
        }

        protected void Changed(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Each call creates a new DSScan instance, so StateChanged fires even when scanning was
        /// already running.
        /// </summary>
        public void SetScanForDevice()
        {
            State = new DSScan(this);
        }

        /// <summary>
        /// Wird für ein kompatibles Gerät gerufen; die abgeleitete Klasse setzt hier ihren ersten Zustand.
        /// </summary>
        public virtual void SetInitialize()
        {
        }

        void Scan()
        {
            // The reads run in order and stop at the first failure. Nothing below is changed then,
            // so the previous GUID, version, name and Compatibility stay until a full scan
            // succeeds.
            if (!Profile.GetDevGuid(out _005545.XX_MetaBlDll.T_GUID guid).IsOk
                || !Profile.GetProfileCap(out int profileCap).IsOk
                || !Profile.GetReqMCap(out int reqMCap).IsOk
                || !Profile.GetDevSWVers(out string swVers).IsOk
                || !Profile.GetDeviceName(out string name).IsOk)
                return;
            DevGuid = guid.GUID;
            SwVers = swVers;
            UserFriendlyName = name;
            // A GUID not in SupportedDevices leaves SupportedDevice null.
            SupportedDevice = SupportedDevices.FirstOrDefault(n => n.DevGuid == DevGuid);
            // The checks go in this order. Example: MinProfileCap 3 and MasterCap 5 with a device
            // reporting 4 and 6 gives MasterNotCompatible. A required capability of 5 is accepted,
            // because equal values pass.
            if (SupportedDevice == null)
                Compatibility = AlsaRel.Compatibility.SensorAndProductNotCompatible;
            else if (profileCap < SupportedDevice.MinProfileCap)
                Compatibility = AlsaRel.Compatibility.ProductNotCompatible;
            else if (reqMCap > SupportedDevice.MasterCap)
                Compatibility = AlsaRel.Compatibility.MasterNotCompatible;
            else
                Compatibility = AlsaRel.Compatibility.Compatible;
            // This is raised after every complete scan, even when the value did not change.
            Changed(nameof(Compatibility));
            // If the device is not compatible, nothing else happens, and the current state keeps
            // its scan step for the next Run.
            if (IsCompatible)
                SetInitialize();
        }
    }
}
