namespace AlsaRel
{
    using System;

    /// <summary>
    /// Verbindung über einen LabMaster-aw-Neo, der den Bus auf den Bootloader eines Sensors oder auf sich selbst schaltet.
    /// </summary>
    public class KomProf : Wrp
    {
        public enum TSensorKind
        {
            P_iSens,
            P_awiSens
        }

        public KomProf(Func<TSensorKind> sensorKind)
        {
            LabMasterAwNeo = new TLabMasterAwNeo(this, sensorKind);
        }

        public TLabMasterAwNeo LabMasterAwNeo { get; private set; }

        public class TLabMasterAwNeo
        {
            /// <summary>
            /// Befehl des Masters: Bus auf ein Gerät schalten (Daten: TConDevice, TSensorKind).
            /// </summary>
            public const int GroupConnect = 0x0F;

            public enum TConDevice
            {
                BlHumSens,
                Master
            }

            readonly KomProf kom;
            readonly Func<TSensorKind> sensorKind;

            public TLabMasterAwNeo(KomProf kom, Func<TSensorKind> sensorKind)
            {
                this.kom = kom;
                this.sensorKind = sensorKind;
            }

            /// <summary>
            /// Ein LabMaster-aw-Neo hängt am WinUSB-Treiber, hat also einen Gerätepfad.
            /// </summary>
            public static bool IsLabMasterAwNeo(string winUsbDevicePath)
            {
                return !string.IsNullOrEmpty(winUsbDevicePath);
            }

            public ErrorsNovax ConnectDevice(TConDevice device)
            {
                return kom.SendCommand(GroupConnect, 0, new[] { (byte)device, (byte)sensorKind() }, out _);
            }
        }
    }
}
