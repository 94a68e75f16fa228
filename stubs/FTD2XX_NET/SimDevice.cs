// Stand-in for the device behind a simulated adapter (the probe's firmware and its bootloader).
// It answers the protocol's frames ('<' kind [address] group(2) index len(2) data '>', answer
// '<' status len(2) data '>', little endian) from a register map keyed by group/index whose values
// come from the test's own calls and from set requests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FTD2XX_NET
{
    public class SimDevice
    {
        public const byte StOk = 0, StOpcodeInvalid = 2, StIndexInvalid = 3, StCtrlCharInvalid = 4, StPsw = 0x16,
            StRanCorr = 0x80, StWrongDevice = 0xE0, StWrongFile = 0xE3;
        const int GroupDevInfo = 0x01, GroupPsw = 0x202, IdxPsw = 4, GroupBl = 0xE000, PswLen = 20;

        public Dictionary<(int group, int index), byte[]> Registers { get; } = new Dictionary<(int, int), byte[]>();
        /// <summary>Limits of Int16 registers: a set beyond them is stored clipped and answered with StRanCorr.</summary>
        /// <summary>What the device answers to a set of these objects (for example a calibration's result).</summary>
        public Dictionary<(int group, int index), byte[]> SetAnswers { get; } = new Dictionary<(int, int), byte[]>();
        public Dictionary<(int group, int index), (short min, short max)> Limits { get; } = new Dictionary<(int, int), (short, short)>();

        public Guid Guid { get; set; }
        public int ProfileCap { get; set; }
        public int ReqMasterCap { get; set; }
        public int FirmwareMajor { get; set; }
        public int FirmwareMinor { get; set; }
        public string Name { get; set; } = "";
        /// <summary>Empty: not protected.</summary>
        public string Password { get; set; } = "";
        /// <summary>Bus address; a frame for another address is not answered.</summary>
        public byte Address { get; set; } = 0x7D;
        public bool Answering { get; set; } = true;
        /// <summary>Groups whose set requests are refused (StPsw) while a password is set and has not been given.</summary>
        public HashSet<int> ProtectedGroups { get; } = new HashSet<int>();
        bool pswGiven;

        /// <summary>Id the bootloader is activated with; null: no bootloader.</summary>
        public string BootloaderId { get; set; }
        public bool BootloaderActive { get; private set; }
        public int PageSize { get; set; } = 256;
        public int ErasedFrom { get; private set; } = -1;
        public int ErasedTo { get; private set; } = -1;
        public Dictionary<int, byte[]> Pages { get; } = new Dictionary<int, byte[]>();
        public List<string> Log { get; } = new List<string>();

        readonly List<byte> rx = new List<byte>();

        public void SetString(int group, int index, string value, int len)
        {
            byte[] b = new byte[len];
            byte[] txt = Encoding.GetEncoding(1252).GetBytes(value);
            Array.Copy(txt, b, Math.Min(len, txt.Length));
            Registers[(group, index)] = b;
        }

        /// <summary>Takes what was written to the adapter; gives the answer frames of the complete requests.</summary>
        public byte[] Receive(byte[] written)
        {
            rx.AddRange(written);
            var answer = new List<byte>();
            while (true)
            {
                int start = rx.IndexOf((byte)'<');
                if (start < 0) { rx.Clear(); break; }
                rx.RemoveRange(0, start);
                if (rx.Count < 2) break;
                bool bus = (rx[1] & 0x80) != 0;
                int h = bus ? 3 : 2;
                if (rx.Count < h + 5) break;
                int group = rx[h] | (rx[h + 1] << 8), index = rx[h + 2], len = rx[h + 3] | (rx[h + 4] << 8);
                int total = h + 5 + len + 1;
                if (rx.Count < total) break;
                byte[] data = rx.Skip(h + 5).Take(len).ToArray();
                bool ctrlOk = rx[total - 1] == (byte)'>';
                bool set = (rx[1] & 1) != 0, forMe = !bus || rx[2] == Address;
                rx.RemoveRange(0, total);
                if (!Answering || !forMe)
                    continue;
                byte[] payload = null;
                byte status = ctrlOk ? Handle(group, index, set, data, out payload) : StCtrlCharInvalid;
                Log.Add(string.Format("{0} {1:X4}/{2:X2} {3} -> {4:X2}", set ? "set" : "get", group, index, BitConverter.ToString(data), status));
                answer.Add((byte)'<');
                answer.Add(status);
                answer.Add((byte)(payload?.Length ?? 0));
                answer.Add((byte)((payload?.Length ?? 0) >> 8));
                if (payload != null) answer.AddRange(payload);
                answer.Add((byte)'>');
            }
            return answer.Count > 0 ? answer.ToArray() : null;
        }

        byte Handle(int group, int index, bool set, byte[] data, out byte[] payload)
        {
            payload = null;
            if (BootloaderId != null && (group & 0xFFF0) == GroupBl)
                return Bootloader(group, index, set, data, out payload);
            if (group == GroupDevInfo && !set)
                return DevInfo(index, out payload);
            if (group == GroupPsw && index == IdxPsw)
            {
                if (!set) { payload = new byte[] { (byte)(Password != "" ? 1 : 0) }; return StOk; }
                string oldPsw = Str(data, 0, PswLen), newPsw = Str(data, PswLen, PswLen);
                if (oldPsw != Password) return StPsw;
                Password = newPsw;
                pswGiven = true;
                return StOk;
            }
            if (set && ProtectedGroups.Contains(group) && Password != "" && !pswGiven)
                return StPsw;
            if (set)
            {
                byte status = StOk;
                if (Limits.TryGetValue((group, index), out var lim) && data.Length == 2)
                {
                    short v = BitConverter.ToInt16(data, 0), c = Math.Max(lim.min, Math.Min(lim.max, v));
                    if (c != v) { status = StRanCorr; data = BitConverter.GetBytes(c); }
                    payload = data;
                }
                Registers[(group, index)] = data;
                if (SetAnswers.TryGetValue((group, index), out byte[] answer)) payload = answer;
                return status;
            }
            if (Registers.TryGetValue((group, index), out byte[] value)) { payload = value; return StOk; }
            return Registers.Keys.Any(k => k.group == group) ? StIndexInvalid : StOpcodeInvalid;
        }

        byte DevInfo(int index, out byte[] payload)
        {
            switch (index)
            {
                case 0:
                    string n = Guid.ToString("N");
                    payload = Enumerable.Range(0, 16).Select(i => Convert.ToByte(n.Substring(2 * i, 2), 16)).ToArray();
                    break;
                case 1: payload = BitConverter.GetBytes((ushort)ProfileCap); break;
                case 2: payload = BitConverter.GetBytes((ushort)ReqMasterCap); break;
                case 3: payload = new byte[] { (byte)FirmwareMajor, (byte)(FirmwareMajor >> 8), (byte)FirmwareMinor }; break;
                case 4:
                    payload = new byte[20];
                    byte[] txt = Encoding.GetEncoding(1252).GetBytes(Name);
                    Array.Copy(txt, payload, Math.Min(20, txt.Length));
                    break;
                default: payload = null; return StIndexInvalid;
            }
            return StOk;
        }

        byte Bootloader(int group, int index, bool set, byte[] data, out byte[] payload)
        {
            payload = null;
            if (group == GroupBl && index == 0)
            {
                BootloaderActive = Str(data, 0, data.Length) == BootloaderId;
                return BootloaderActive ? StOk : StWrongDevice;
            }
            if (!BootloaderActive)
                return StOpcodeInvalid;
            if (group == GroupBl && index == 1) { BootloaderActive = false; return StOk; }
            if (group == GroupBl && index == 3)
            {
                ErasedFrom = BitConverter.ToUInt16(data, 0);
                ErasedTo = BitConverter.ToUInt16(data, 2);
                for (int p = ErasedFrom; p <= ErasedTo; p++)
                    Pages[p] = Enumerable.Repeat((byte)0xFF, PageSize).ToArray();
                return StOk;
            }
            if (group == 0xE003) return StOk;
            if (group == 0xE001 || group == 0xE002)
            {
                int page = group == 0xE002 ? 0x100 | index : index;
                if (set)
                {
                    if (page < ErasedFrom || page > ErasedTo || data.Length != PageSize) return StWrongFile;
                    Pages[page] = data;
                    return StOk;
                }
                if (!Pages.TryGetValue(page, out payload)) return StIndexInvalid;
                return StOk;
            }
            return StOpcodeInvalid;
        }

        static string Str(byte[] b, int start, int len)
        {
            len = Math.Max(0, Math.Min(len, b.Length - start));
            int end = Array.IndexOf(b, (byte)0, start, len);
            return Encoding.GetEncoding(1252).GetString(b, start, (end < 0 ? start + len : end) - start);
        }
    }
}
