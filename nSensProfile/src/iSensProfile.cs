using System;
using System.Collections.Generic;
using System.Text;
using AlsaRel;
using NovaxProt = AlsaRel;
using nSensProfile.DataTypes.NovaxTypes;
using BinStructHelperStandard = AlsaRel;

namespace nSensProfile
{
  /// <summary>
  /// Driver for the sensor probe profile on top of NovaxCom. Each call maps to a command group and
  /// index on the device and returns the protocol error object. Out parameters are set to a default
  /// before the request, so callers must check the returned error before using them.
  /// </summary>
  public class iSensProfile : NovaxCom
  {
    /// <summary>
    /// Default Hum Warnlevel nach Salt Abgleich in % rF
    /// </summary>
    public const double DefURefDistWarnLevelHum = 4.8;
    /// <summary>
    /// Default Temp Warnlevel nach Salt Abgleich in °C
    /// </summary>
    public const double DefURefDistWarnLevelTemp = 4.8;

    /// <summary>
    /// Maximale Anzahl möglicher Eintäge im HumRefEntryStorage
    /// </summary>
    public const int MaxHumRefEntriesCnt = 15;

    /// <summary>
    /// Maximale Anzahl möglicher Eintäge im T/RH Calpoint Storage
    /// </summary>
    public const int MaxHumCalPointsEntriesCnt = 13;

    /// <summary>
    /// Maximale Anzahl möglicher Eintäge im T Calpoint Storage
    /// </summary>
    public const int MaxTempCalPointsEntriesCnt = 2;

    /// <summary>
    /// Nenntemperatur der Salzreferenzen in °C
    /// </summary>
    public const double SaltNomTemp = 25d;

    /// <summary>
    /// Code page 1252 for strings on the wire, passed to the base constructor. On .NET Core this
    /// code page needs a registered encoding provider, or the static initializer throws.
    /// </summary>
    public static readonly System.Text.Encoding Encoding = STRf.Cp1252;

    /// <summary>
    /// The order of these members matters to IsTempOnly and HumSensors, and SensorKindFromGuid maps
    /// device GUIDs onto them. Unknown is the result for any GUID that is not recognised.
    /// </summary>
    public enum SensorKind
    {
      /// <summary>
      /// Unbekannt, Error
      /// </summary>
      Unknown,
      /// <summary>
      /// Silizium Sensor mit Temperatur + rF
      /// </summary>
      HT_Exx,
      /// <summary>
      /// Silizium Sensor mit Temperatur + rF
      /// </summary>
      HT_Cxx,
      /// <summary>
      /// Pt100 mit Temperatur
      /// </summary>
      T_Nxx
    }


    // 
    // klassenbezogenen Standardwerte
    // 

    /// <summary>
    /// Power off Time for Reset
    /// </summary>
    /// <see cref="">ms</see>
    public const int PowerOffTimeForReset = 1000;

    /// <summary>
    /// Höchste Geräteadresse
    /// </summary>
    public const int DeviceAddressMax = 127;

    /// <summary>
    /// Standard Baudrate
    /// </summary>
    public const int BaudrateDef = 38400;

    /// <summary>
    /// Anlaufzeit ohne Bootloader in ms
    /// </summary>
    public const int StartUpTimeWoBl = 1000;

    /// <summary>
    /// Standardmäßig zwei Stoppbits
    /// </summary>
    public const bool TwoStopBitDef = true;

    /// <summary>
    /// Byte values are device reference indices and are not in ascending humidity order. Salt23,
    /// Salt43 and Salt58 were given 12, 13 and 11, so never renumber these by position.
    /// </summary>
    public enum RefIndexes : byte
    {
      /// <summary>
      /// Reference for 4.01± 0.37 %rF at 25°C (LiCl).
      /// </summary>
      Salt4 = 0,
      /// <summary>
      /// Reference for 6.27 ± 0.20 %rF at 25°C (KOH).
      /// </summary>
      Salt6 = 1,
      /// <summary>
      /// Reference for 10.62 ± 0.29 %rF at 25°C (LiOH).
      /// </summary>
      Salt11 = 2,
      /// <summary>
      /// Reference for 23.1 ± 0.4 %rF at 25°C (MgCl2).
      /// </summary>
      Salt23 = 12,
      /// <summary>
      /// Reference for 33.0 ± 0.2 %rF at 25°C (MgCl2, Ca(NO3)2).
      /// </summary>
      Salt33 = 3,
      /// <summary>
      /// Reference for 42.8 ± 0.5 %rF at 25°C (Ca(NO3)2).
      /// </summary>
      Salt43 = 13,
      /// <summary>
      /// Reference for 52.9 ± 0.3 %rF at 25°C (NaNO3).
      /// </summary>
      Salt53 = 4,
      /// <summary>
      /// Reference for 58.2 ± 0.75 %rF at 25°C (MgNO2).
      /// </summary>
      Salt58 = 11,
      /// <summary>
      /// Reference for 75.25 ± 0.25 %rF at 25°C (NaCl).
      /// </summary>
      Salt75 = 5,
      /// <summary>
      /// Reference for 84.2 ± 0.2	%rF at 25°C (KI).
      /// </summary>
      Salt84 = 6,
      /// <summary>
      /// Reference for 90.0 ± 0.3	%rF at 25°C (KNO2)
      /// </summary>
      Salt90 = 7,
      /// <summary>
      /// Reference for 97.2 ± 0.4 %rF at 25°C (BaCl2).
      /// </summary>
      Salt97 = 8,
      /// <summary>
      /// Reference for 97.6 ± 0.3 %rF at 25°C (K2SO4)
      /// 
      /// </summary>
      Salt98 = 9,
      /// <summary>
      /// Referenz für 100.0 %rF bei 25°C (H2O)
      /// </summary>
      Water = 10
    }

    /// <summary>
    /// Ref Kind für AutoAbgleich Referenz
    /// </summary>
    public enum TRefKind
    {
      /// <summary>
      /// UserReference
      /// </summary>
      UserReference,
      /// <summary>
      /// 6,27 ± 0.20	%rF bei 25°C (KOH).
      /// </summary>
      SAL6,
      /// <summary>
      /// 10.62 ± 0.29	%rF at 25°C (LiOH).
      /// </summary>
      SAL11,
      /// <summary>
      /// 33.0 ± 0.2 %rF at 25°C (MgCl2, Ca(NO3)2).
      /// </summary>
      SAL33,
      /// <summary>
      /// 52.9 ± 0.3 %rF bei 25°C (NaNO3).
      /// </summary>
      SAL53,
      /// <summary>
      /// 75.25 ± 0.25	%rF at 25°C (NaCl).
      /// </summary>
      SAL75,
      /// <summary>
      /// 84.2 ± 0.2	%rF at 25°C (KI).
      /// </summary>
      SAL84,
      /// <summary>
      /// 90.0 ± 0.3	%rF at 25°C (KNO2)
      /// </summary>
      SAL90,
      /// <summary>
      /// 97.2 ± 0.4	%rF bei 25°C (BaCl2)
      /// </summary>
      SAL97
    }

    /// <summary>Type T_SpezRefEntryIndex</summary>
    public enum T_SpezRefEntryIndex : byte
    {
      /// <summary>RefEntry_01</summary>
      RefEntry_01 = 0,
      /// <summary>RefEntry_02</summary>
      RefEntry_02 = 1,
      /// <summary>RefEntry_03</summary>
      RefEntry_03 = 2,
      /// <summary>RefEntry_04</summary>
      RefEntry_04 = 3,
      /// <summary>RefEntry_05</summary>
      RefEntry_05 = 4,
      /// <summary>RefEntry_06</summary>
      RefEntry_06 = 5,
      /// <summary>RefEntry_07</summary>
      RefEntry_07 = 6,
      /// <summary>RefEntry_08</summary>
      RefEntry_08 = 7,
      /// <summary>RefEntry_09</summary>
      RefEntry_09 = 8,
      /// <summary>RefEntry_10</summary>
      RefEntry_10 = 9,
      /// <summary>RefEntry_11</summary>
      RefEntry_11 = 10,
      /// <summary>RefEntry_12</summary>
      RefEntry_12 = 11,
      /// <summary>RefEntry_13</summary>
      RefEntry_13 = 12,
      /// <summary>RefEntry_14</summary>
      RefEntry_14 = 13,
      /// <summary>RefEntry_15</summary>
      RefEntry_15 = 14,
      /// <summary>
      /// indirekt angewählter RefEnry über AutoGen
      /// </summary>
      AutoGen = 253,
      /// <summary>
      /// indirekt angewählter RefEnry über ManCal
      /// </summary>
      ManCal = 254,
      /// <summary>
      /// Rücksetzen
      /// </summary>
      NoCal = 255
    }

    /// <summary>
    /// Result of CheckPsw(string, out TPswStat). Unknown remains whenever the underlying request
    /// fails.
    /// </summary>
    public enum TPswStat
    {
      /// <summary>
      /// Status unbekannt
      /// </summary>
      Unknown,
      /// <summary>
      /// Passwort nicht gesetzt
      /// </summary>
      NotProtected,
      /// <summary>
      /// falsches Passwort
      /// </summary>
      ProtectedWrong,
      /// <summary>
      /// Richtiges Passwort
      /// </summary>
      ProtectedOk
    }

    /// <summary>
    /// Reads a byte at group 769 (0x301), index 7 and widens it to int, so the value is always in
    /// the range 0..255.
    /// </summary>
    public NovaxProt.ErrorsNovax GetSensRefEntriesCount(out int value)
    {
      byte tmp;
      var err = GetNumeric<byte>(769, 7, out tmp);
      value = tmp;
      return err;
    }

    #region Basic Functions

    /// <summary>
    /// Adresse abfragen
    /// </summary>
    /// <param name="address">Adresse, wird nur bei etwas anderem als ok gesetzt</param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetDeviceAddress(out DeviceAddress address)
    {
      // If the read fails, address receives the default byte cast to DeviceAddress.
      byte addr;
      var err = GetNumeric<byte>(0xf2, 0, out addr);
      address = (DeviceAddress)addr;
      return err;
    }

    /// <summary>
    /// Überlastung des Heizstromes in V<br>
    /// </summary>
    /// <param name="value">negatv oder positiv</param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetSensHeatVoltage(out int value)
    {
      // The device sends a signed 16-bit value, so the result can be negative.
      return GetNumeric<short, int>(0x0301, 8, out value);
    }

    /// <summary>
    /// maximale Heizspannung Bediener<br>
    /// </summary>
    /// <param name="value">negatv oder positiv</param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetSensMaxHeatVoltageMan(out int value)
    {
      return GetNumeric<short, int>(0x0301, 9, out value);
    }

    /// <summary>
    /// maximale Heizspannung Protokoll<br>
    /// </summary>
    /// <param name="value">negatv oder positiv</param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetSensMaxHeatVoltageProt(out int value)
    {
      return GetNumeric<short, int>(0x0301, 10, out value);
    }

    /// <summary>
    /// Gain für Taupunktabokoppelung<br>
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetSensGainDewProtect(out double value)
    {
      // Raw unsigned value scaled by 10000. For example, a raw 2500 gives 0.25.
      return GetNumeric<UInt16>(0x0301, 11, out value, 10000);
    }

    /// <summary>
    /// Dummykind setzen bzw. lesen
    /// </summary>
    /// <param name="set">Wenn <c>true</c> dann Set sonst Get</param>
    /// <param name="dummyKind">Dummy-Kind</param>
    /// <returns>nicht definiert bei Get</returns>
    public NovaxProt.ErrorsNovax GetSetDummyKind(bool set, ref DataTypes.NovaxTypes.TDummyKind.T_DummyKind dummyKind)
    {
      // The set and get paths share group 0x0101, index 0. The enum travels as a single byte.
      if (set) return SetNumeric<byte, DataTypes.NovaxTypes.TDummyKind.T_DummyKind>(0x0101, 0, dummyKind);
      return GetNumeric<byte, DataTypes.NovaxTypes.TDummyKind.T_DummyKind>(0x0101, 0, out dummyKind);
    }

    /// <summary>
    /// Passwort zum Setzen Dummy Temperatur
    /// </summary>
    /// <param name="psw">Psw</param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax SetDumValTempPsw(string psw)
    {
      // The password is sent as a fixed-length string field of PswLen characters.
      return SetStrF(0x0101, 3, psw, DataTypes.NovaxTypes.tPswChng.PswLen);
    }

    /// <summary>
    /// simum Device for Profile only<br>
    /// 
    /// XU  = 336<br>
    /// Index= 1<br>
    ///  <see cref="DataTypes.NovaxTypes.T_SimInput"></see>
    /// </summary>
    /// <param name="simInput">Ojekt mit SimVal und SimInputKind</param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax SetCalSimInput(DataTypes.NovaxTypes.T_SimInput simInput)
    {
      // Group 0x150 is decimal 336. The trailing true is passed unchanged by every set request in
      // this class.
      return base.SendReqCmd(new NovaxProt.NovaxCommand(0x150, 1, simInput.ToByteBuff()), true);
    }

    /// <summary>
    /// simum Device for Profile only<br>
    /// 
    /// XU  = 336<br>
    /// Index= 1<br>
    ///  <see cref="DataTypes.NovaxTypes.T_SimInput"></see>
    /// </summary>
    /// <param name="simInput">Ojekt mit SimVal und SimInputKind</param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetCalSimInput(DataTypes.NovaxTypes.T_SimInput simInput)
    {
      return base.GetBinStruct(new NovaxProt.NovaxCommand(0x150, 1), simInput);
    }

    /// <summary>
    /// simum Device for Profile only<br>
    /// 
    /// XU  = 336<br>
    /// Index= 0<br>
    /// prog het<br>
    /// <see cref="DataTypes.NovaxTypes.TSimKind"></see>
    /// </summary>
    /// <param name="simKind">übergebnes TSimKind.T_SimKind</param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax SetSimKind(DataTypes.NovaxTypes.TSimKind.T_SimKind simKind)
    {
      // The payload is the byte 0xD5 followed by the one-byte TSimKind. dataBuff has room for
      // exactly two bytes, so CopyTo throws if ToByteBuff ever returns more than one byte.
      DataTypes.NovaxTypes.TSimKind tmp = new DataTypes.NovaxTypes.TSimKind();
      tmp.SimKind = simKind;
      byte[] dataBuff = new byte[2];
      dataBuff[0] = 0xD5;
      tmp.ToByteBuff().CopyTo(dataBuff, 1);

      return base.SendReqCmd(new NovaxProt.NovaxCommand(0x150, 0, dataBuff), true);
    }

    /// <summary>
    /// simum Device for Profile only<br>
    /// 
    /// XU  = 336<br>
    /// Index= 0<br>
    /// prog het<br>
    /// <see cref="DataTypes.NovaxTypes.TSimKind"></see>
    /// </summary>
    /// <param name="simKind">übergebnes TSimKind.T_SimKind</param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetSimKind(out DataTypes.NovaxTypes.TSimKind.T_SimKind? simKind)
    {
      // simKind stays null unless the read succeeds.
      DataTypes.NovaxTypes.TSimKind tmp = new DataTypes.NovaxTypes.TSimKind();
      simKind = null;
      var errnov = GetBinStruct(new NovaxProt.NovaxCommand(0x150, 0), tmp);
      if (errnov.IsOk) simKind = tmp.SimKind;
      return errnov;
    }

    /// <summary>
    /// Dummyvale setzen bzw. lesen
    /// </summary>
    /// <param name="set">Wenn <c>true</c> dann Set sonst Get</param>
    /// <param name="humidity">Wenn <c>true</c> dann ist der Dummy hum sonst temp</param>
    /// <param name="value">Wert, bei set==true dann kommt evtl um Fehler verminderten Wert zurück</param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetSetDummyVal(bool set, bool humidity, ref double value)
    {
      if (set)
      {
        // den zu setzenden Wert übergeben und den verminderten bei Erfolg wieder zurückbekommen und übergeben
        NovaxProt.FromSlave fsl;

        // Index 2 selects humidity and index 1 temperature, with the value scaled by 100. fsl is
        // inspected for a reply even when err is not OK.
        var err = SetNumeric<short>(0x0101, humidity ? 2 : 1, value, 100, out  fsl, 2);
        if ((fsl != null) && (fsl.dd != null))
        {
          // The slave echoes the stored short, which may be reduced from the requested value.
          // Dividing it by 100 gives the actual value; for example, an echo of 4750 becomes 47.5.
          BinStructHelperStandard.Numeric<short> num = BinStructHelperStandard.Numeric<short>.FromByteBuffS(fsl.dd.ToArray(), 0);
          value = (double)Convert.ChangeType(num.Value, typeof(double));
          value /= 100;
        }

        return err;
      }
      // Same scaling on read: a raw 2315 gives 23.15.
      return GetNumeric<short>(0x0101, humidity ? 2 : 1, out value, 100);
    }
    #endregion
    #region Device Specific 0x300
    /// <summary>
    /// Taupunktabschaltung<br>
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetSensStartDewProtect(out double value)
    {
      // Raw unsigned value scaled by 100. For example, 1200 gives 12.0.
      return GetNumeric<UInt16>(0x0301, 12, out value, 100);
    }
    /// <summary>
    /// Herstelldatum
    /// </summary>
    /// <param name="x"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetSensDateOfManufacture(out T_DATIM x)
    {
      return GetBinStruct(new NovaxProt.NovaxCommand(0x301, 4), out x);
    }
    /// <summary>
    /// letzter Abgleich
    /// </summary>
    /// <param name="x"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetSensDateOfLastTest(out T_DATIM x)
    {
      return GetBinStruct(new NovaxProt.NovaxCommand(0x301, 5), out x);
    }
    /// <summary>
    /// Charakteristikdokumentennummer in max 20 chars<br>
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetSensCharactDocNr(out string str)
    {
      // Fixed-length strings of up to 20 characters. Indices 0, 1, 2, 3 and 13 of group 0x301
      // select the different identity texts.
      return GetStrF(0x301, 0, out str, 20);
    }
    /// <summary>
    /// Seriennummer in max 20 chars<br>
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>

    public NovaxProt.ErrorsNovax GetSensSnr(out string str)
    {
      return GetStrF(0x301, 1, out str, 20);
    }

    /// <summary>
    /// Gibt an, ob es einen bereits werksabgeglichenen Sensor ist<br>
    ///
    /// Bei bereits werkseitig abgeglichenen Sensoren wird die letzte Werkseitig<br>
    /// TempAbg geliefert. Bar, nF und COI Messwerte entsprechen dann auch nicht<br>
    /// den Standardwerten. Der Bediener sieht somit sofort, dass der Sensor abgeglichen ist<br>
    /// <see cref="DataTypes.NovaxTypes.T_Calstruct.CalibratedCalPointEntries"></see>
    /// </summary>
    /// <param name="present"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetIsFactoryCalExisting(out bool present)
    {
      // The same command as GetFactCal. At least one calibrated cal point counts as a factory
      // calibration being present.
      present = false;
      T_Calstruct tmp;
      var err = GetBinStruct(new NovaxProt.NovaxCommand(0x301, 14), out tmp);
      if (err.IsOk) present = tmp.CalibratedCalPointEntries > 0;
      return err;
    }


    /// <summary>
    /// Sensortype
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetSensType(out string str)
    {
      return GetStrF(0x301, 2, out str, 20);
    }
    /// <summary>
    /// Registertabellenindex
    /// </summary>
    /// <param name="val"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetRegTabIndex(out int val)
    {
      return GetNumeric<UInt16, int>(0x300, 0, out val);
    }
    /// <summary>
    /// Registertabellenfähigkeit
    /// </summary>
    /// <param name="val"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetRegTabCapability(out int val)
    {
      return GetNumeric<UInt16, int>(0x300, 1, out val);
    }
    /// <summary>
    /// benötigte Registertabellenfähigkeit bei Erweiterung<br>
    /// akt Registertabellenfähigkeit muss immer größer oder gleich dieser sein
    /// </summary>
    /// <param name="val"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetTabReqCapLev(out int val)
    {
      return GetNumeric<UInt16, int>(0x300, 2, out val);
    }

    /// <summary>
    /// Überschriebene Heizspannung
    /// </summary>
    /// <param name="val">Wenn Null dann nicht überschrieben</param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetHeatVoltageOverride(out int? val)
    {
      // 0xFFFF means the heat voltage is not overridden and yields null. Every other raw value is
      // returned as-is.
      val = null;
      UInt16 tmp;
      var err = GetNumeric<UInt16>(0x400, 0, out tmp);
      if (err.IsOk)
      {
        if (tmp != 0xFFFF) val = tmp;
      }
      return err;
    }



    /// <summary>
    /// Sensorvisum's die den Sensor letzt getestet haben<br>
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetSensVisum(out string str)
    {
      return GetStrF(0x301, 3, out str, 20);
    }
    /// <summary>
    /// Sensortemplate für S->FM100 Schnittstelle
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetSensTemplate(out string str)
    {
      return GetStrF(0x301, 13, out str, 20);
    }

    /// <summary>
    /// Liefert die Größe des aktuellen Datenbaustein in Byte<br>
    /// in Verbindung mit Typ 0xF1 (=Werkseinstellung) <br>
    /// </summary>
    /// <param name="size"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetSensSizeOfFactDb(out int size)
    {
      return GetNumeric<UInt16, int>(0x0301, 0xF1, out size);
    }
    /// <summary>
    /// Liefert den Datenbaustein in Byte<br>
    /// in Verbindung mit Typ 0xF0 (=Werkseinstellung) <br>
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetSensFactDbDirect(DataTypes.NovaxTypes.MAStr mastr, out byte[] data)
    {
      NovaxProt.FromSlave fsl;
      // mastr.DataCount is passed as the expected reply length, so the request expects as many
      // bytes as mastr specifies.
      var err = SendReqCmd(new NovaxProt.NovaxCommand(0x0301, 0xF0, mastr.ToByteBuff()), false, out fsl, mastr.DataCount.Value);
      if (err.IsOk)
      {
        data = fsl.dd.ToArray();
        return err;
      }
      data = null;
      return err;
    }

    /// <summary>
    /// aktuelle Werksabgleich Parameter
    /// </summary>
    /// <param name="factCal"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetFactCal(out DataTypes.NovaxTypes.T_Calstruct factCal)
    {
      return GetBinStruct(new NovaxProt.NovaxCommand(0x0301, 14), out factCal);
    }

    /// <summary>
    /// letzten Werksabgleich
    /// </summary>
    /// <param name="lastFactCal"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetLastFactCal(out DateTime? lastFactCal)
    {
      // Stays null unless reading the date block at index 5 succeeds. This is the same block as
      // GetSensDateOfLastTest.
      lastFactCal = null;
      T_DATIM datim;
      var err = GetBinStruct(new NovaxProt.NovaxCommand(0x0301, 5), out datim);
      if (err.IsOk)
      {
        lastFactCal = datim.GetDateTime();
      }
      return err;
    }
    #endregion 0x300 Device Spec
    #region Device Measurand 0x100
    /// <summary>
    /// aktuellen Messwerte mit allen Werten als T_FullMval
    /// </summary>
    /// <param name="vals"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetSensMeasValsFull(out DataTypes.NovaxTypes.MvalFull vals)
    {
      return GetBinStruct(new NovaxProt.NovaxCommand(0x100, 2), out vals);
    }
    #endregion 0x100 Measurand
    #region Profile Functions

    /// <summary>
    ///  führt ein generelles Reset of the Moduls durch
    ///  in DEPENDENCIES tunneln!
    /// </summary>
    /// <param name="toBootloader">true um en Modul ins Bootpendant zu zwingen</param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax DoReset(bool toBootloader)
    {
      // Command 0x05 with index 2 enters the bootloader and index 0 does a plain reset. The module
      // restarts, so a missing answer is expected.
      NovaxProt.ErrorsNovax ec = SendReqCmd(new NovaxProt.NovaxCommand(0x05, toBootloader ? 0x02 : 0x00), true);
      if (ec.IsTimeout)
      {
        // A timeout is turned into a fresh error object, so a reset that got no reply is reported
        // as success. Any other error is passed through.
        ec = new NovaxProt.ErrorsNovax();
      }
      return ec;
    }

    /// <summary>
    /// Vorabgleich auf Temp oder RH<br>
    /// RH = 0x201<br>
    /// Temp = 0x251<br>
    /// <see cref="DataTypes.NovaxTypes.PreCalPar"></see>
    /// <see cref="DataTypes.NovaxTypes.PreCalInfo"></see>
    /// </summary>
    /// <param name="tempCal">Wenn <c>true</c> dann TempProfile sonst Standard RH</param>
    /// <param name="preCalPar">Vorabgleichparamter</param>
    /// <param name="preCalInfo">Informationsrückgabe</param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax DoPreCal(bool tempCal, DataTypes.NovaxTypes.PreCalPar preCalPar, out DataTypes.NovaxTypes.PreCalInfo preCalInfo)
    {
      // Temperature uses group 0x251 and RH uses 0x201. Index 0 is the pre-calibration step and
      // must come before DoStoreCal.
      return SetBinStruct<PreCalInfo>(new NovaxProt.NovaxCommand(tempCal ? 0x251 : 0x201, 0, preCalPar.ToByteBuff()), out preCalInfo);
    }

    /// <summary>
    /// Regt den Abgleich auf Temp oder RH ein<br>
    /// RH = 0x201<br>
    /// Temp = 0x251<br>
    /// Vorraussetzung ist aber ein vorher aufgerufenes DoPrecal, sonst gibt es einen Abgleichfehler<br>
    /// With the command the calculated raw calibration parameters are stored in the<br>
    /// corresponding profile entry which is stored in the calibration map and may be referenced<br>
    /// by a reference entry<br>
    /// <see cref="DataTypes.NovaxTypes.nsCalStoreInfo.eStoreDone"></see><br>
    /// <see cref="DataTypes.NovaxTypes.nsCalStoreInfo.sStoreOverridden"></see><br>
    /// <see cref="DataTypes.NovaxTypes.nsCalStoreInfo.sStoreDoneOverrideNeeded"></see><br>
    /// </summary>
    /// <param name="tempCal">Temp oder RH</param>
    /// <param name="calPar">Abgleichparameter</param>
    /// <param name="sci">Storeinfoobjekt</param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax DoStoreCal(bool tempCal, DataTypes.NovaxTypes.CalPar calPar, out DataTypes.NovaxTypes.StoreCalInfo sci)
    {
      // Storing takes longer on the device, so the answer timeout is raised by 2000 ms over the
      // normal answer timeout for this request.
      TimeoutSetAnswertimeoutOverride(Timeout.ToAnswerTimeout + 2000); // generell 4 Sekunden auf Answer warten 
      return SetBinStruct<StoreCalInfo>(new NovaxProt.NovaxCommand(tempCal ? 0x251 : 0x201, 1, calPar.ToByteBuff()), out sci);
    }

    /// <summary>
    /// Löscht den Abgleich des <see cref="DataTypes.NovaxTypes.CalPar.calPointEntryIndex"/> auf Temp oder RH<br>
    /// RH = 0x201<br>
    /// Temp = 0x251<br>
    /// Vorraussetzung ist aber ein eindeutig identifizierbarer CalPointEntryIndex
    /// </summary>
    /// <param name="tempCal"></param>
    /// <param name="calPar"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax DoClrCal(bool tempCal, DataTypes.NovaxTypes.CalPar calPar)
    {
      // Clearing a stored calibration uses the same extended answer timeout as storing.
      TimeoutSetAnswertimeoutOverride(Timeout.ToAnswerTimeout + 2000); // generell 4 Sekunden auf Answer warten 
      return SetBinStruct(new NovaxProt.NovaxCommand(tempCal ? 0x251 : 0x201, 2, calPar.ToByteBuff()));
    }

    /// <summary>
    /// Profile orientierter Passwortwechsel<br>
    /// mit der Init Closeisson
    /// </summary>
    /// <param name="pswChng"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax DoChangePsw(DataTypes.NovaxTypes.tPswChng pswChng)
    {
      // Sets a fixed 2000 ms answer timeout for the password change request.
      TimeoutSetAnswertimeoutOverride(2000);
      return SetBinStruct(new NovaxProt.NovaxCommand(0x0202, 4, pswChng.ToByteBuff()));
    }

    /// <summary>
    /// Überprüfst ob das angegebene Passwort zum Container passt, eigentlich ein DoChangePsw<br>
    /// P1=P2 aber oldP != newPsw
    /// </summary>
    /// <param name="psw">zu prüfendes Passwort</param>
    /// <param name="pswStat">Statusausgabe</param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax CheckPsw(string psw, out TPswStat pswStat)
    {
      // Maps the two flags onto one status. NotProtected is chosen whenever no password is set,
      // regardless of pswOk.
      pswStat = TPswStat.Unknown;
      bool pswOk, pswIsSet;
      var err = CheckPsw(psw, out pswOk, out pswIsSet);
      if (err.IsOk)
      {
        if (!pswIsSet) pswStat = TPswStat.NotProtected;
        else
        {
          if (pswOk) pswStat = TPswStat.ProtectedOk;
          else pswStat = TPswStat.ProtectedWrong;
        }
      }
      return err;
    }

    /// <summary>
    /// Überprüft ob das angegebene Passwort zum Container passt, eigentlich ein DoChangePsw<br>
    /// P1=P2 aber oldP != newPsw
    /// </summary>
    /// <param name="psw">zu prüfendes Passwort</param>
    /// <param name="pswOk">ist das Passwort ok</param>
    /// <param name="pswIsSet">ist überhaupt ein Passwort gesetzt</param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax CheckPsw(string psw, out bool pswOk, out bool pswIsSet)
    {
      pswOk = false;
      // Checking is done by a password change from psw to psw, so the stored password stays the
      // same when it matches.
      var err = IsPasswordSet(out pswIsSet);
      if (err.IsOk)
      {
        if (pswIsSet)
        {
          DataTypes.NovaxTypes.tPswChng pswChng = new DataTypes.NovaxTypes.tPswChng();
          pswChng.OldPsw = psw;
          pswChng.NewPsw = psw;
          err = DoChangePsw(pswChng);
          
          // A Psw error only means the password is wrong. It is reset to success so that pswOk =
          // false carries the result, and other errors are passed on.
          if (err.IsOk) pswOk = true;
          else if (err.ErrorCodeAsInt == (int)ErrorsProf.ErrProfile.Psw)
          {
            err = new ErrorsNovax();
          }
        }
        else pswOk = psw == string.Empty;
      }
      return err;
    }

    /// <summary>
    /// Check of there is a Psw set
    /// </summary>
    /// <param name="pswIsSet"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax IsPasswordSet(out bool pswIsSet)
    {
      pswIsSet = false;
      sbyte isPsw;
      // Any non-zero signed byte read from group 0x202, index 4 means a password is set.
      var err = base.GetNumeric<sbyte>(0x202, 4, out isPsw);
      if (err.IsOk)
      {
        pswIsSet = isPsw != 0;
      }
      return err;
    }


    /// <summary>
    /// Compensation Values from the Reference
    /// </summary>
    public NovaxProt.ErrorsNovax GetCalRefCompHumAll(double temperature, out DataTypes.NovaxTypes.tCalRefDataArray calRefDataArray)
    {
      BinStructHelperStandard.Numeric<Int16> temp = new BinStructHelperStandard.Numeric<Int16>();
      // The temperature is sent as hundredths of a degree in an Int16. For example, 25.0 °C is
      // sent as 2500.
      temp.Value = UtilsStandard.Conv.DoubleToInt16(temperature * 100);

      DataTypes.NovaxTypes.tCalRefData calRefData = new DataTypes.NovaxTypes.tCalRefData();
      calRefDataArray = new DataTypes.NovaxTypes.tCalRefDataArray(MaxHumRefEntriesCnt);
      NovaxProt.FromSlave fromSlave;
      // Index 0xff requests all entries. The negative length allows a reply of up to 15 entries,
      // and the array is resized to the number of whole entries actually received.
      var err = SendReqCmd(new NovaxProt.NovaxCommand(0x501, 0xff, temp.ToByteBuff()), false, out fromSlave, -calRefDataArray.ByteBuffSize);

      if (err.IsOk)
      {
        calRefDataArray = new DataTypes.NovaxTypes.tCalRefDataArray((int)fromSlave.dd.Length / calRefData.ByteBuffSize);
        err = NovaxProt.ErrorsNovax.ConvResultToErrorsNovax(calRefDataArray.FromByteBuff(fromSlave.dd.ToArray(), 0));
      }

      // Null on any failure, including a failure while parsing the received bytes.
      if (!err.IsOk) calRefDataArray = null;
      return err;
    }


    /// <summary>
    /// Compensation Values from the Reference
    /// </summary>
    public NovaxProt.ErrorsNovax GetCalRefCompHum(int refEntry, double temperature, out DataTypes.NovaxTypes.tCalRefData calRefData)
    {
      BinStructHelperStandard.Numeric<Int16>  temp = new BinStructHelperStandard.Numeric<Int16>();
      temp.Value = UtilsStandard.Conv.DoubleToInt16(temperature * 100);
      // Same temperature encoding as GetCalRefCompHumAll, but a single reference entry is selected
      // by index.
      return GetBinStruct(new NovaxProt.NovaxCommand(0x501, refEntry, temp.ToByteBuff()), out calRefData);
    }

    /// <summary>
    /// ReferenceTable
    /// </summary>
    public NovaxProt.ErrorsNovax GetCalRefIndexes(out byte[] indexe)
    {
      NovaxProt.FromSlave fsl;
      // Reference indices for at most MaxHumRefEntriesCnt entries, one byte each. A negative
      // length here allows a shorter reply.
      var err = base.SendReqCmd(new NovaxProt.NovaxCommand(0x500, 0x07), false, out fsl, -MaxHumRefEntriesCnt);
      if (err.IsOk)
      {
        indexe = fsl?.dd.ToArray();
        return err;
      }
      indexe = null;
      return err;
    }

    /// <summary>
    /// ReferenceTable enum
    /// </summary>
    public NovaxProt.ErrorsNovax GetCalRefIndexes(out RefIndexes[] indexe)
    {
      // The result is an empty array on failure, never null.
      indexe = new RefIndexes[0];
      byte[] tmp;
      var err = GetCalRefIndexes(out tmp);
      if (err.IsOk)
      {
        indexe = new RefIndexes[tmp.Length];
        for (int i = 0; i < tmp.Length; i++)
        {
          // Bytes are cast without checking, so a value that is not defined in RefIndexes passes
          // through unchanged.
          indexe[i] = (RefIndexes)tmp[i];
        }
      }
      return err;
    }


    /// <summary>
    /// Reads the cal point entry assigned to each reference entry, one byte each, from group 0x202,
    /// index 1.
    /// </summary>
    public NovaxProt.ErrorsNovax GetCalPointEntryForRefEntries(out byte[] calPointEntries)
    {
      NovaxProt.FromSlave fromSlave;
      var err = SendReqCmd(new NovaxProt.NovaxCommand(0x202, 1), false, out fromSlave, MaxHumRefEntriesCnt);
      if (err.IsOk)
      {
        calPointEntries = fromSlave.dd.ToArray();
        return err;
      }
      calPointEntries = null;
      return err;
    }

    /// <summary>
    /// Get the grouped refentries
    /// </summary>
    /// <param name="refEntries"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetRefEntriesForCalPointEntries(out T_SpezRefEntryIndex[] refEntries)
    {
      refEntries = new T_SpezRefEntryIndex[0];
      NovaxProt.FromSlave fromSlave;
      // Reads one byte per cal point entry, for up to 13 entries. The bytes are cast to
      // T_SpezRefEntryIndex, where values 253 to 255 have special meanings.
      var err = SendReqCmd(new NovaxProt.NovaxCommand(0x202, 0), false, out fromSlave, MaxHumCalPointsEntriesCnt);
      if (err.IsOk)
      {
        byte[] e= fromSlave.dd.ToArray();
        refEntries = new T_SpezRefEntryIndex[e.Length];
        for (int i = 0; i < e.Length; i++)
    {
          refEntries[i] = (T_SpezRefEntryIndex)e[i];
        }
      }
      return err;
    }

    /// <summary>
    /// liefert die Indexe aller gespeicherten Abgleichigen aus dem Abgleichspeiher<br>
    /// die Nr in Array entspricht dem bereits gespeicherten Index, Wenn es einen 0 gibt,<br>
    /// dann ist der Index nicht gesetzt<br>
    /// Die Abgleichinfo enthält auch einen CalValid Entry, damit kann man auch später unter undlichen<br>
    /// Bedingungen hinkommen<br>
    /// </summary>
    /// <param name="usedEntries"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetUsedCalPointEntries(bool tempCal, out byte[] usedEntries)
    {

      byte[] data;
      // Temperature uses group 0x252 and RH uses 0x202. Int32.MinValue is passed as the expected
      // length, and the result is an empty array on failure.
      var err = SendRequest(tempCal ? 0x252 : 0x202, 2, null, out data, Int32.MinValue);
      if (err.IsOk)
      {
        usedEntries = data;
        return err;
      }
      usedEntries = new byte[] { };
      return err;
    }

    /// <summary>
    ///  qried die Abgleichinfos eines gespeicherten Abgleichs für RH oder Temp
    ///  <see cref="DataTypes.NovaxTypes.CalPointEntryInf"></see> <see cref="GetUsedCalPointEntries"></see>
    /// </summary>
    /// <param name="tempCal"></param>
    /// <param name="calPointEntryIndex"></param>
    /// <param name="info"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetCalPointEntryInf(bool tempCal, byte calPointEntryIndex, out DataTypes.NovaxTypes.CalPointEntryInf info)
    {
      // Temperature uses group 0x250 and RH uses 0x200. The entry index is used as the command
      // index.
      return GetBinStruct(new NovaxProt.NovaxCommand(tempCal ? 0x250 : 0x200, calPointEntryIndex), out info);
    }


    /// <summary>
    /// setzt das Messsystem auf Init zurück
    /// </summary>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax SetToInitState()
    {
      // Writing false to command 0x04 returns the system to init. A false flag in GetInitState
      // means the same thing.
      BinStructHelperStandard.BOOLEAN flag = new BinStructHelperStandard.BOOLEAN();
      flag.Value = false;
      return SetBinStruct(new NovaxProt.NovaxCommand(0x04, 0x00, flag.ToByteBuff()));
    }

    /// <summary>
    /// wenn true dann ist es im init
    /// </summary>
    /// <param name="isInit"></param>
    /// <returns></returns>
    public NovaxProt.ErrorsNovax GetInitState(out bool isInit)
    {
      BinStructHelperStandard.BOOLEAN flag;
      var err = GetBinStruct(new NovaxProt.NovaxCommand(0x04, 0x00), out flag);
      if (err.IsOk)
      {
        // The flag is inverted: false on the device means the system is in init.
        isInit = !flag.Value;
        return err;
      }
      isInit = false;
      return err;
    }

    public static readonly SensorKind[] HumSensors = { SensorKind.HT_Exx, SensorKind.HT_Cxx };

    /// <summary>
    /// AI =0 oder AI =1 (Humsensor)
    /// </summary>
    /// <param name="sensorKind"></param>
    /// <returns></returns>
    public static bool? IsTempOnly(SensorKind sensorKind)
    {
      // Returns null for Unknown or any unlisted kind, so callers must handle three outcomes.
      bool? isTempOnly = null;
      if ((sensorKind == SensorKind.HT_Exx) || (sensorKind == SensorKind.HT_Cxx)) isTempOnly = false;
      else if (sensorKind == SensorKind.T_Nxx) isTempOnly = true;
      return isTempOnly;
    }

    public static readonly System.Guid DEVICEGUID_HT_Exx = new System.Guid("99808AD5-C51E-472A-B866-9BE8D7078346");
    public static readonly System.Guid DEVICEGUID_HT_Cxx = new System.Guid("48A07838-7503-465E-88A4-177795F66DB2");
    public static readonly System.Guid DEVICEGUID_T_Nxx = new System.Guid("B4277F70-33D7-4601-8F14-D23E88687EFC");

    /// <summary>
    /// SensorVersion übersetzen
    /// </summary>
    /// <param name="guid"></param>
    /// <returns></returns>
    public static SensorKind SensorKindFromGuid(System.Guid guid)
    {
      SensorKind ret = SensorKind.Unknown;
      if (guid.Equals(DEVICEGUID_HT_Exx)) ret = SensorKind.HT_Exx;
      else if (guid.Equals(DEVICEGUID_HT_Cxx)) ret = SensorKind.HT_Cxx;
      else if (guid.Equals(DEVICEGUID_T_Nxx)) ret = SensorKind.T_Nxx;
      return ret;
    }
    /// <summary>
    /// Überprüfung des Sensors anhand des gelesenene Typcodes
    /// </summary>
    public virtual NovaxProt.ErrorsNovax CheckGUID(out SensorKind kind)
    {
      // Unknown is kept when the GUID read fails or the GUID is not one of the three known device
      // GUIDs.
      kind = SensorKind.Unknown;
      
      // GUID Lesen
      _005545.XX_MetaBlDll.T_GUID tmp;
      var err = base.GetDevGuid(out tmp);
      if (err.IsOk)
      {
        kind = SensorKindFromGuid(tmp.GUID);
      }
      return err;
    }

    /// <summary>
    /// Überprüfung des Sensors anhand des gelesenene Typcodes
    /// </summary>
    public virtual NovaxProt.ErrorsNovax CheckGUID(out bool ok)
    {
      ok = false;
      SensorKind kind;
      var err = CheckGUID(out kind);
      // ok is true only if the read succeeded and the GUID matched a known sensor kind.
      if (err.IsOk) ok = kind != SensorKind.Unknown;
      return err;
    }

    #endregion Profile Functions

    /// <summary>
    /// Profil, das seinen Adapter selbst öffnet (OpenComD2XX, OpenComEx).
    /// </summary>
    public iSensProfile() : this(null)
    {
    }

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="ioStream"></param>
    public iSensProfile(System.IO.Stream ioStream)
      : base(ioStream, 1024, Encoding, false, NovaxCom.TNovaxMode.Slave)
    {
      // Makes the base class interpret error codes as ErrProfile values. The inter-character
      // timeout is set to 200.
      ErrorProfileEnumType = typeof(ErrorsProf.ErrProfile);
      InterCharTimeout = 200;
    }


    /// <summary>
    /// überprüft die Eingabe nach gültigen Zeichen (A-Z,1-9
    /// </summary>
    /// <param name="psw"></param>
    /// <returns></returns>
    public static bool CheckPswChars(string psw)
    {
      bool ret = true;
      // Upper-casing first makes lowercase letters count as A-Z. Any character that is neither a
      // letter nor numeric fails, and an empty string passes.
      string tmp = psw.ToUpper();
      
      for (int i = 0; i < tmp.Length; i++)
      {
        Char c = tmp[i];
        if ((c < 'A') || (c > 'Z'))
        {
          if (!UtilsStandard.Conv.IsNumeric(c)) ret = false;
        }
      }
      return ret;
    }


    /// <summary>
    /// Accepts only exactly four numeric characters that parse to a value of at least 1, so "0000"
    /// is rejected while "0001" is accepted.
    /// </summary>
    public static bool CheckPswCompatibilityNumOnly(string psw)
    {
      int res = 0;
      bool ret = true;

      // only 4 signs
      if (psw.Length != 4) ret = false;
      // only digits
      if (ret)
      {
        string tmp = psw;

        for (int i = 0; i < tmp.Length; i++)
        {
          if (!UtilsStandard.Conv.IsNumeric(tmp[i]))
          {
            ret = false;
          }
        }
      }
      if ((ret) && !int.TryParse(psw, out res))
      {
        ret = false;
      }

      // res stays 0 when an earlier check failed, so this test only matters for an all-zero input.
      if (res < 1)
      {
        ret = false;
      }

      return ret;
    }
  }
}
