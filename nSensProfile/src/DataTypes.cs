/*
 * Fixed-size binary records exchanged with the sensor profile, each converting itself through
 * ISelreroConverter. ByteBuffSize gives a record's length, ToByteBuff writes its fields in a set
 * order, and FromByteBuff reads the same offsets into the existing object and returns it. The Bin
 * helpers share the Int16 × 100 scaling, the length check and the BinaryWriter buffering.
 * Composite records such as PreCalPar, CalPar and MAStr embed other records at hard-coded offsets,
 * so each size must match what the writer produces.
 */
using System;
using System.IO;
using AlsaRel;

namespace nSensProfile.DataTypes.NovaxTypes
{
  /// <summary>
  /// Binärform der Profildaten: Zahlen little endian, Messwerte als Int16 * 100.
  /// </summary>
  internal static class Bin
  {
    /// <summary>
    /// Rounds to hundredths and clamps to the Int16 range. For example, 23.456 becomes 2346 (read
    /// back as 23.46), and 400.0 becomes 32767 (read back as 327.67). Math.Round sends midpoints to
    /// the even neighbour.
    /// </summary>
    public static short ToX100(double v) => UtilsStandard.Conv.DoubleToInt16(Math.Round(v * 100));
    /// <summary>
    /// Reads the two bytes at i as Int16 and divides by 100, so 2346 gives 23.46.
    /// </summary>
    public static double FromX100(byte[] b, int i) => BitConverter.ToInt16(b, i) / 100.0;
    public static void PutX100(BinaryWriter w, double v) => w.Write(ToX100(v));
    public static void Need(byte[] b, int start, int size)
    {
      // Throws ArgumentException when fewer than size bytes remain after start. The single-byte
      // readers and MAStr skip this check, so a buffer that is too short fails there with
      // IndexOutOfRangeException instead.
      if (b.Length - start < size) throw new ArgumentException("Buffer too short", nameof(b));
    }
    public static byte[] Write(Action<BinaryWriter> write)
    {
      var ms = new MemoryStream();
      // Disposing the writer closes the MemoryStream, but ToArray still works on a closed
      // MemoryStream, so the written bytes remain available.
      using (var w = new BinaryWriter(ms)) write(w);
      return ms.ToArray();
    }
  }

  public class TDummyKind
  {
    /// <summary>
    /// This type has no converter. Its byte values 0..3 follow declaration order, and DummyTempHum
    /// (3) counts as a humidity dummy along with DummyHum.
    /// </summary>
    public enum T_DummyKind : byte
    {
      NoDummy,
      DummyTemp,
      DummyHum,
      DummyTempHum
    }

    /// <summary>
    /// true, wenn die Art einen Feuchte-Dummy enthält.
    /// </summary>
    public static bool IsHumDummyKind(T_DummyKind kind) => kind == T_DummyKind.DummyHum || kind == T_DummyKind.DummyTempHum;
  }

  [Serializable]
  public class TSimKind : ISelreroConverter
  {
    public enum T_SimKind : byte
    {
      Off,
      SimInput
    }
    public T_SimKind SimKind { get; set; }
    public int ByteBuffSize => 1;
    public byte[] ToByteBuff() => new byte[] { (byte)SimKind };
    public object FromByteBuff(byte[] buff, int startIndex)
    {
      // Any byte is cast without a range check, so values other than 0 and 1 give unnamed
      // T_SimKind values.
      SimKind = (T_SimKind)buff[startIndex];
      return this;
    }
  }

  [Serializable]
  public class T_SimInput : ISelreroConverter
  {
    public byte SimInputKind { get; set; }
    public double SimVal { get; set; }
    public int ByteBuffSize => 3;
    /// <summary>
    /// Three bytes: the kind, then SimVal as Int16 × 100, so 25.5 gives 2550.
    /// </summary>
    public byte[] ToByteBuff() => Bin.Write(w => { w.Write(SimInputKind); Bin.PutX100(w, SimVal); });
    public object FromByteBuff(byte[] buff, int startIndex)
    {
      Bin.Need(buff, startIndex, ByteBuffSize);
      SimInputKind = buff[startIndex];
      SimVal = Bin.FromX100(buff, startIndex + 1);
      return this;
    }
  }

  /// <summary>
  /// Datum und Uhrzeit: Jahr (UInt16), Monat, Tag, Stunde, Minute, Sekunde.
  /// </summary>
  [Serializable]
  public class T_DATIM : ISelreroConverter
  {
    public DateTime Value { get; set; } = new DateTime(2000, 1, 1);
    public DateTime GetDateTime() => Value;
    public void FromDateTime(DateTime dateTime) => Value = dateTime;
    public int ByteBuffSize => 7;
    public byte[] ToByteBuff() => Bin.Write(w =>
    {
      w.Write((UInt16)Value.Year);
      // Five single bytes after the two-byte year make up the 7. Seconds are the finest unit, so
      // milliseconds are lost on a round trip.
      w.Write(new[] { (byte)Value.Month, (byte)Value.Day, (byte)Value.Hour, (byte)Value.Minute, (byte)Value.Second });
    });
    public object FromByteBuff(byte[] buff, int startIndex)
    {
      Bin.Need(buff, startIndex, ByteBuffSize);
      int i = startIndex;
      // The DateTime constructor throws ArgumentOutOfRangeException when a field is out of range,
      // for example a month byte above 12.
      Value = new DateTime(BitConverter.ToUInt16(buff, i), buff[i + 2], buff[i + 3], buff[i + 4], buff[i + 5], buff[i + 6]);
      return this;
    }
  }

  [Serializable]
  public class T_Calstruct : ISelreroConverter
  {
    public int CalibratedCalPointEntries { get; set; }
    public int ByteBuffSize => 1;
    public byte[] ToByteBuff() => new byte[] { (byte)CalibratedCalPointEntries };
    public object FromByteBuff(byte[] buff, int startIndex)
    {
      CalibratedCalPointEntries = buff[startIndex];
      return this;
    }
  }

  /// <summary>
  /// Zugriff auf die Werksdatenbank: Adresse und Anzahl Bytes.
  /// </summary>
  public class MAStr : ISelreroConverter
  {
    public Numeric<UInt16> Address { get; set; } = new Numeric<UInt16>();
    public Numeric<UInt16> DataCount { get; set; } = new Numeric<UInt16>();
    public int ByteBuffSize => 4;
    public byte[] ToByteBuff() => Bin.Write(w => { w.Write(Address.ToByteBuff()); w.Write(DataCount.ToByteBuff()); });
    public object FromByteBuff(byte[] buff, int startIndex)
    {
      Address.FromByteBuff(buff, startIndex);
      // DataCount is read from offset 2 and the size is 4, so each part is taken as two bytes.
      DataCount.FromByteBuff(buff, startIndex + 2);
      return this;
    }
  }

  /// <summary>
  /// Messwerte mit Status: StatFlags (UInt16), kalibriert Hum/Temperature, unkalibriert Hum/Temperature, DxxVal.
  /// </summary>
  [Serializable]
  public class MvalFull : ISelreroConverter
  {
    [Serializable]
    public class TStatFlags
    {
      public int Value { get; set; }
      /// <summary>
      /// Tests bit n of Value. For example, 0x0401 sets bits 0 and 10, so B0_overFlowTemp and
      /// BA_DummyVals are true and the other flags false.
      /// </summary>
      bool Bit(int n) => (Value & (1 << n)) != 0;
      public bool B0_overFlowTemp => Bit(0);
      public bool B1_underFlowTemp => Bit(1);
      public bool B6_errorTemp => Bit(6);
      public bool B7_errorHum => Bit(7);
      public bool B8_noInit => Bit(8);
      public bool BA_DummyVals => Bit(10);
    }

    [Serializable]
    public class TVals
    {
      public double Hum { get; set; }
      public double Temperature { get; set; }
    }

    public TStatFlags StatFlags { get; set; } = new TStatFlags();
    public TVals CalibratedValues { get; set; } = new TVals();
    public TVals UnCalibratedValues { get; set; } = new TVals();
    public double DxxVal { get; set; }

    /// <summary>
    /// Two bytes of flags plus five Int16 × 100 values: 2 + 5 × 2 = 12.
    /// </summary>
    public int ByteBuffSize => 12;
    public byte[] ToByteBuff() => Bin.Write(w =>
    {
      w.Write((UInt16)StatFlags.Value);
      Bin.PutX100(w, CalibratedValues.Hum);
      Bin.PutX100(w, CalibratedValues.Temperature);
      Bin.PutX100(w, UnCalibratedValues.Hum);
      Bin.PutX100(w, UnCalibratedValues.Temperature);
      Bin.PutX100(w, DxxVal);
    });
    public object FromByteBuff(byte[] buff, int startIndex)
    {
      Bin.Need(buff, startIndex, ByteBuffSize);
      int i = startIndex;
      // Offsets follow the order in ToByteBuff: flags at 0, calibrated humidity and temperature at
      // 2 and 4, uncalibrated at 6 and 8, and DxxVal at 10.
      StatFlags.Value = BitConverter.ToUInt16(buff, i);
      CalibratedValues.Hum = Bin.FromX100(buff, i + 2);
      CalibratedValues.Temperature = Bin.FromX100(buff, i + 4);
      UnCalibratedValues.Hum = Bin.FromX100(buff, i + 6);
      UnCalibratedValues.Temperature = Bin.FromX100(buff, i + 8);
      DxxVal = Bin.FromX100(buff, i + 10);
      return this;
    }
  }

  /// <summary>
  /// Vorabgleich: Warnschwelle des Abstands zur Referenz (UInt16 * 100) und Zeitpunkt.
  /// </summary>
  [Serializable]
  public class PreCalPar : ISelreroConverter
  {
    public double URefDistWarnLevel { get; set; } = iSensProfile.DefURefDistWarnLevelHum;
    public T_DATIM DatTim { get; set; } = new T_DATIM();
    /// <summary>
    /// Two bytes of warning level plus the 7-byte T_DATIM, 9 in all.
    /// </summary>
    public int ByteBuffSize => 2 + DatTim.ByteBuffSize;
    /// <summary>
    /// The level is written as unsigned hundredths rather than through ToX100, so 2.5 becomes 250
    /// and reads back as 2.5.
    /// </summary>
    public byte[] ToByteBuff() => Bin.Write(w => { w.Write((UInt16)Math.Round(URefDistWarnLevel * 100)); w.Write(DatTim.ToByteBuff()); });
    public object FromByteBuff(byte[] buff, int startIndex)
    {
      Bin.Need(buff, startIndex, ByteBuffSize);
      URefDistWarnLevel = BitConverter.ToUInt16(buff, startIndex) / 100.0;
      DatTim.FromByteBuff(buff, startIndex + 2);
      return this;
    }
  }

  /// <summary>
  /// Antwort auf den Vorabgleich.
  /// </summary>
  [Serializable]
  public class PreCalInfo : ISelreroConverter
  {
    public byte Info { get; set; }
    public int ByteBuffSize => 1;
    public byte[] ToByteBuff() => new byte[] { Info };
    public object FromByteBuff(byte[] buff, int startIndex)
    {
      Info = buff[startIndex];
      return this;
    }
  }

  /// <summary>
  /// Abgleichparameter: Eintrag, Referenzeintrag und Sollwert (Int16 * 100).
  /// </summary>
  [Serializable]
  public class CalPar : ISelreroConverter
  {
    public byte calPointEntryIndex { get; set; }
    public RefEntryIndex RefEntryIndex { get; set; } = new RefEntryIndex();
    public double Calsoll { get; set; }
    public int ByteBuffSize => 4;
    /// <summary>
    /// Four bytes: point index, reference index, then Calsoll as Int16 × 100. ViewModelCalContent
    /// sends index 0xFF when it stores a new user reference point.
    /// </summary>
    public byte[] ToByteBuff() => Bin.Write(w => { w.Write(calPointEntryIndex); w.Write((byte)RefEntryIndex.Value); Bin.PutX100(w, Calsoll); });
    public object FromByteBuff(byte[] buff, int startIndex)
    {
      Bin.Need(buff, startIndex, ByteBuffSize);
      calPointEntryIndex = buff[startIndex];
      // Fills the existing RefEntryIndex in place from offset 1 rather than replacing it.
      RefEntryIndex.FromByteBuff(buff, startIndex + 1);
      Calsoll = Bin.FromX100(buff, startIndex + 2);
      return this;
    }
  }

  public enum nsCalStoreInfo : byte
  {
    /// <summary>
    /// Values 0, 1 and 2 in declaration order, carried as the single byte of StoreCalInfo.
    /// </summary>
    eStoreDone,
    sStoreOverridden,
    sStoreDoneOverrideNeeded
  }

  [Serializable]
  public class StoreCalInfo : ISelreroConverter
  {
    public nsCalStoreInfo StoreInfo { get; set; }
    public int ByteBuffSize => 1;
    public byte[] ToByteBuff() => new byte[] { (byte)StoreInfo };
    public object FromByteBuff(byte[] buff, int startIndex)
    {
      StoreInfo = (nsCalStoreInfo)buff[startIndex];
      return this;
    }
  }

  /// <summary>
  /// Passwortwechsel: altes und neues Passwort, je 20 Zeichen.
  /// </summary>
  public class tPswChng : ISelreroConverter
  {
    public const int PswLen = 20;
    public string OldPsw { get; set; } = "";
    public string NewPsw { get; set; } = "";
    /// <summary>
    /// Two fixed fields of PswLen bytes each: the old password at offset 0 and the new one at
    /// offset 20, 40 bytes in all.
    /// </summary>
    public int ByteBuffSize => 2 * PswLen;
    public byte[] ToByteBuff() => Bin.Write(w => { w.Write(new STRf(PswLen) { Value = OldPsw }.ToByteBuff()); w.Write(new STRf(PswLen) { Value = NewPsw }.ToByteBuff()); });
    public object FromByteBuff(byte[] buff, int startIndex)
    {
      Bin.Need(buff, startIndex, ByteBuffSize);
      OldPsw = ((STRf)new STRf(PswLen).FromByteBuff(buff, startIndex)).Value;
      NewPsw = ((STRf)new STRf(PswLen).FromByteBuff(buff, startIndex + PswLen)).Value;
      return this;
    }
  }

  /// <summary>
  /// Referenzfeuchte eines Referenzeintrags bei der angefragten Temperatur (Int16 * 100).
  /// </summary>
  [Serializable]
  public class tCalRefData : ISelreroConverter
  {
    public double RefHum { get; set; }
    public int ByteBuffSize => 2;
    /// <summary>
    /// Two bytes holding RefHum as Int16 × 100, so 75.3 gives 7530.
    /// </summary>
    public byte[] ToByteBuff() => BitConverter.GetBytes(Bin.ToX100(RefHum));
    public object FromByteBuff(byte[] buff, int startIndex)
    {
      Bin.Need(buff, startIndex, ByteBuffSize);
      RefHum = Bin.FromX100(buff, startIndex);
      return this;
    }
  }

  public class tCalRefDataArray : ISelreroConverter
  {
    /// <summary>
    /// The count is fixed here, so a reader must know how many entries the buffer holds before
    /// decoding.
    /// </summary>
    public tCalRefDataArray(int count)
    {
      Items = new tCalRefData[count];
      for (int i = 0; i < count; i++) Items[i] = new tCalRefData();
    }
    public tCalRefData[] Items { get; private set; }
    /// <summary>
    /// Each item takes 2 bytes, so three items need 6.
    /// </summary>
    public int ByteBuffSize => Items.Length * new tCalRefData().ByteBuffSize;
    public byte[] ToByteBuff() => Bin.Write(w => { foreach (var item in Items) w.Write(item.ToByteBuff()); });
    /// <returns>null, wenn der Puffer nicht alle Einträge enthält.</returns>
    public object FromByteBuff(byte[] buff, int startIndex)
    {
      // Unlike the other readers, this one returns null on a short buffer instead of throwing.
      // With count 3, the items are read from startIndex, startIndex + 2 and startIndex + 4.
      if (buff.Length - startIndex < ByteBuffSize) return null;
      for (int i = 0; i < Items.Length; i++) Items[i].FromByteBuff(buff, startIndex + i * Items[i].ByteBuffSize);
      return this;
    }
  }

  [Serializable]
  public class RefEntryIndex : ISelreroConverter
  {
    /// <summary>
    /// Werte wie iSensProfile.T_SpezRefEntryIndex.
    /// </summary>
    public enum SpezRefEntryIndex : byte
    {
      /// <summary>
      /// 0..14 are the numbered entries RefEntry_01..RefEntry_15, while AutoGen, ManCal and NoCal
      /// take 253, 254 and 255.
      /// </summary>
      RefEntry_01 = 0, RefEntry_02, RefEntry_03, RefEntry_04, RefEntry_05, RefEntry_06, RefEntry_07, RefEntry_08,
      RefEntry_09, RefEntry_10, RefEntry_11, RefEntry_12, RefEntry_13, RefEntry_14, RefEntry_15,
      AutoGen = 253,
      ManCal = 254,
      NoCal = 255
    }
    /// <summary>
    /// Defaults to NoCal (255), which a fresh CalPar or CalPointEntryInf therefore sends until the
    /// value is set.
    /// </summary>
    public SpezRefEntryIndex Value { get; set; } = SpezRefEntryIndex.NoCal;
    public int ByteBuffSize => 1;
    public byte[] ToByteBuff() => new byte[] { (byte)Value };
    public object FromByteBuff(byte[] buff, int startIndex)
    {
      // Any byte is cast as it is, so a value such as 20 yields an unnamed enum value rather than
      // an error.
      Value = (SpezRefEntryIndex)buff[startIndex];
      return this;
    }
  }

  /// <summary>
  /// Gespeicherter Abgleichpunkt: Sollwert, Referenzwert bei 25 °C (je Int16 * 100) und Referenzeintrag.
  /// </summary>
  [Serializable]
  public class CalPointEntryInf : ISelreroConverter
  {
    public CalPointEntryInf() { }
    /// <summary>
    /// Gives the set value and the 25 °C reference the same humidity, so 75.3 sets both.
    /// </summary>
    public CalPointEntryInf(double refHum)
    {
      Calsoll = refHum;
      Ref25Val = refHum;
    }
    public double Calsoll { get; set; }
    public double Ref25Val { get; set; }
    public RefEntryIndex RefEntryIndex { get; set; } = new RefEntryIndex();
    /// <summary>
    /// Two Int16 × 100 values and one index byte: 2 + 2 + 1 = 5, with the index last at offset 4.
    /// </summary>
    public int ByteBuffSize => 5;
    public byte[] ToByteBuff() => Bin.Write(w => { Bin.PutX100(w, Calsoll); Bin.PutX100(w, Ref25Val); w.Write((byte)RefEntryIndex.Value); });
    public object FromByteBuff(byte[] buff, int startIndex)
    {
      Bin.Need(buff, startIndex, ByteBuffSize);
      Calsoll = Bin.FromX100(buff, startIndex);
      Ref25Val = Bin.FromX100(buff, startIndex + 2);
      RefEntryIndex.FromByteBuff(buff, startIndex + 4);
      return this;
    }
  }
}
