/*
 * Holds a version made of a major number in 0..65535 and a minor number in 0..255, with parsing
 * from text, equality and ordering by major then minor. In bytes it takes three: the major as a
 * UInt16 in BitConverter's machine byte order, then the minor as one byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UtilsStandard;
using System.Text.RegularExpressions;


namespace _005545.XX_MetaBlDll
{
    /// <summary>
	/// Class TVersion
	/// </summary>
    [Serializable]
    public class TVersion : IByteBuffOperations, IComparable
    {

        public int ByteBuffSize { get { return TVersion.byteBuffSize; } }

        /// <summary>
        /// Величина буфера для сериализации.
        /// </summary>
        public const int byteBuffSize = 3;

        public TVersion()
		{
		}
        public TVersion(int VersionMajor, int VersionMinor)
            : this()
        {
            this.VersionMajor = VersionMajor;
            this.VersionMinor = VersionMinor;
        }

        public static TVersion FromString(string str)
        {
            // Splits on every non-digit and drops empty pieces, so "V1.05" gives "1" and "05",
            // which parse to 1 and 5. ToString output therefore reads back to the same version.
            string[] parts =
                (from s in System.Text.RegularExpressions.Regex.Split(str, "[^0-9]") where !string.IsNullOrEmpty(s) select s).ToArray<string>();
            
            int? ret1 = null;
            int? ret2 = null;

            foreach (string s in parts)
            {
                int i;
                // Pieces too long for an int fail TryParse and are skipped. Only the first two
                // numbers that parse are kept, and later ones are ignored.
                if (int.TryParse(s, out i))
                    if (!ret1.HasValue)
                        ret1 = i;
                    else if (!ret2.HasValue)
                        ret2 = i;
            }

            // Fewer than two numbers, as in "release 2", is an error.
            if (!(ret1.HasValue && ret2.HasValue))
                throw new ArgumentException("Wrong input string!", "str");

            return new TVersion(ret1.Value, ret2.Value);
        }

        private int _VersionMajor;
        public int VersionMajor
        {
            get
            {
                return _VersionMajor;
            }
            set
            {
                // Conv.Begrenzen is given the bounds 65535 and 0. Whenever it reports true, the
                // setter throws ArgumentException and the field keeps its old value.
                if (Conv.Begrenzen(ref value, 65535, 0))
                    throw new ArgumentException();
                _VersionMajor = value;

            }
        }
        private int _VersionMinor;
        public int VersionMinor
        {
            get
            {
                return _VersionMinor;
            }
            set
            {
                if (Conv.Begrenzen(ref value, 255, 0))
                    throw new ArgumentException();
                _VersionMinor = value;
            }
        }

        /// <summary>
        /// <see cref="Object.Equals"/>
        /// </summary>
        public override bool Equals(object obj)
        {
            TVersion V = obj as TVersion;
            // base.Equals is reference equality, so the same instance is equal at once. Otherwise
            // a null or non-TVersion object is unequal, and both numbers must match.
            if (!base.Equals(obj))
            {
                if (V == null) return false;
                if (!(V.VersionMajor.Equals(VersionMajor))) return false;
                if (!(V.VersionMinor.Equals(VersionMinor))) return false;
            }
            return true;
        }
        /// <summary>
        /// <see cref="Object.GetHashCode"/>
        /// </summary>
        public override int GetHashCode()
        {
            // Equal versions have equal sums, so this agrees with Equals.
            return VersionMajor.GetHashCode()+VersionMinor.GetHashCode();
        }
        /// <summary>
        /// <see cref="IByteBuffOperations.FromByteBuff"/>
        /// </summary>
        public void FromByteBuff(byte[] buff, int startIndex)
        {
            int sI;
            sI = startIndex;
       		VersionMajor = BitConverter.ToUInt16(buff, sI);
				sI+= sizeof(UInt16);
			// The minor is one byte, so a read always gives 0..255.
			VersionMinor = buff[sI];
				sI+= sizeof(byte);
        }
        /// <summary>
        /// <see cref="IByteBuffOperations.ToByteBuff"/>
        /// </summary>
        public byte[] ToByteBuff(byte[] buff, int startIndex)
        {
            int eI;
            eI=0;
            byte[] b = new byte[byteBuffSize];
            BitConverter.GetBytes(Conv.IntToUint16(VersionMajor)).CopyTo(b, eI); eI += sizeof(UInt16);
            b[eI] = Conv.IntToByte(VersionMinor); eI += sizeof(byte);
            if (buff != null)
                b.CopyTo(buff, startIndex);
            return b;
        }

        /// <summary>
        /// <see cref="Object.ToString"/>
        /// </summary>
        public override string ToString()
        {
            return String.Format("V{0}.{1:00}", VersionMajor, VersionMinor);
        }


        #region IComparable Members

        public int CompareTo(object obj)
        {
            TVersion other = obj as TVersion;
            // Null and objects of other types throw instead of being ordered.
            if (other == null)
                throw new ArgumentException();
            if (Equals(other))
                return 0;
            // Only when the majors tie does the minor decide, so V1.10 is below V2.00.
            if(VersionMajor == other.VersionMajor)
                return VersionMinor.CompareTo(other.VersionMinor);
            return VersionMajor.CompareTo(other.VersionMajor);
        }

        #endregion
    }
}
