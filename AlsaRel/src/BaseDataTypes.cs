/*
 * Converts values to and from the device's little-endian byte layout. Each class implements
 * ISelreroConverter with a fixed ByteBuffSize: ToByteBuff produces exactly that many bytes, and
 * FromByteBuff reads that many from startIndex, sets Value and returns the object itself.
 * Numeric<T> sign-extends signed types, BOOLEAN uses one byte, and STRf stores zero-padded text.
 */
namespace AlsaRel
{
    using System;
    using System.Text;

    /// <summary>
    /// Zahl des Typs T (byte .. Int64, little endian) als Binärstruktur.
    /// </summary>
    public class Numeric<T> : ISelreroConverter
        where T : struct, IConvertible
    {
        /// <summary>
        /// Marshal.SizeOf gives the field width: 1 for byte, 2 for Int16, 4 for Int32, 8 for Int64.
        /// </summary>
        static readonly int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
        static readonly TypeCode code = Type.GetTypeCode(typeof(T));
        static readonly bool signed = code == TypeCode.SByte || code == TypeCode.Int16 || code == TypeCode.Int32 || code == TypeCode.Int64;

        public T Value { get; set; }

        public int ByteBuffSize => size;

        public byte[] ToByteBuff()
        {
            // A signed value is first widened to Int64 and its bits are reused, so Int16 -2
            // becomes 0xFFFFFFFFFFFFFFFE and is sent as FE FF.
            ulong raw = signed ? unchecked((ulong)Convert.ToInt64(Value)) : Convert.ToUInt64(Value);
            byte[] b = new byte[size];
            for (int i = 0; i < size; i++)
                b[i] = (byte)(raw >> (8 * i));
            return b;
        }

        public object FromByteBuff(byte[] buff, int startIndex)
        {
            ulong raw = 0;
            for (int i = 0; i < size; i++)
                raw |= (ulong)buff[startIndex + i] << (8 * i);
            // Sign extension, for example Int16 FE FF: raw 0xFFFE has bit 15 set and becomes all
            // ones above it, so it is -2 as a long. Without this step ChangeType(65534, Int16)
            // would throw. For size 8 no extension is needed, and the guard also keeps the shift
            // below 64.
            if (signed && size < 8 && (raw & (1UL << (8 * size - 1))) != 0)
                raw |= ulong.MaxValue << (8 * size);
            // The value is only assigned after all bytes are read, so a too-short buffer throws
            // and leaves Value unchanged.
            Value = (T)(signed ? Convert.ChangeType(unchecked((long)raw), typeof(T)) : Convert.ChangeType(raw, typeof(T)));
            return this;
        }

        public static Numeric<T> FromByteBuffS(byte[] buff, int startIndex)
        {
            var n = new Numeric<T>();
            n.FromByteBuff(buff, startIndex);
            return n;
        }
    }

    /// <summary>
    /// Wahrheitswert, ein Byte (0 = false).
    /// </summary>
    public class BOOLEAN : ISelreroConverter
    {
        public bool Value { get; set; }
        public int ByteBuffSize => 1;
        public byte[] ToByteBuff() => new byte[] { (byte)(Value ? 1 : 0) };
        public object FromByteBuff(byte[] buff, int startIndex)
        {
            Value = buff[startIndex] != 0;
            return this;
        }
    }

    /// <summary>
    /// Text fester Länge (Codepage 1252), mit 0 aufgefüllt.
    /// </summary>
    public class STRf : ISelreroConverter
    {
        public static readonly Encoding Cp1252 = Encoding.GetEncoding(1252);

        public Encoding Encoding { get; set; } = Cp1252;

        public STRf(int length)
        {
            ByteBuffSize = length;
        }

        public string Value { get; set; } = "";
        public int ByteBuffSize { get; private set; }

        public byte[] ToByteBuff()
        {
            byte[] b = new byte[ByteBuffSize];
            byte[] txt = Encoding.GetBytes(Value ?? "");
            // Longer text is cut at the field length, and shorter text keeps zero bytes after it.
            // Text that fills the field exactly has no terminating zero.
            Array.Copy(txt, b, Math.Min(txt.Length, b.Length));
            return b;
        }

        public object FromByteBuff(byte[] buff, int startIndex)
        {
            // The search only covers this field, and end is an absolute index. For a 20-byte field
            // holding "Sensor" and then zeros, end is startIndex+6, so 6 bytes are decoded.
            int end = Array.IndexOf(buff, (byte)0, startIndex, ByteBuffSize);
            Value = Encoding.GetString(buff, startIndex, (end < 0 ? startIndex + ByteBuffSize : end) - startIndex);
            return this;
        }
    }
}
