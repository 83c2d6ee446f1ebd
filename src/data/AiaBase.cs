/*
 * Base of the netCDF (AIA) readers and writers: 4-byte alignment, and big-endian values in reverseRW.
 */
using System;
using System.IO;

namespace U2000.data
{
    public class AiaBase
    {
        // 跳到下一个 4 的倍数
        protected void read_mod4(BinaryReader br)
        {
            Stream s = br.BaseStream;
            // Rounds up to a multiple of 4: position 5 goes to 8, and 8 stays 8.
            s.Position = (s.Position + 3) / 4 * 4;
        }

        // 补 0 到 4 的倍数
        protected void write_mod4(BinaryWriter bw)
        {
            // Flushes first so the base stream's position counts everything already written.
            bw.Flush();
            // Pads with zero bytes, e.g. two when the position is 6.
            for (long i = bw.BaseStream.Position; i % 4 != 0; i++) bw.Write((byte)0);
        }
    }

    /// <summary>
    /// 网络字节序 (big-endian) 读写
    /// </summary>
    public static class reverseRW
    {
        static byte[] rd(BinaryReader br, int n)
        {
            // At end of stream ReadBytes returns fewer bytes, and the BitConverter call that
            // follows then throws.
            byte[] b = br.ReadBytes(n);
            // netCDF values are big-endian, so bytes are reversed only on little-endian hosts.
            if (BitConverter.IsLittleEndian) Array.Reverse(b);
            return b;
        }

        static void wr(BinaryWriter bw, byte[] b)
        {
            // Reverses in place; GetBytes hands over a new array each time.
            if (BitConverter.IsLittleEndian) Array.Reverse(b);
            bw.Write(b);
        }

        public static short ReadShort(BinaryReader br) { return BitConverter.ToInt16(rd(br, 2), 0); }
        public static int ReadInt(BinaryReader br) { return BitConverter.ToInt32(rd(br, 4), 0); }
        public static float ReadFloat(BinaryReader br) { return BitConverter.ToSingle(rd(br, 4), 0); }
        public static double ReadDouble(BinaryReader br) { return BitConverter.ToDouble(rd(br, 8), 0); }

        public static void WriteShort(BinaryWriter bw, short v) { wr(bw, BitConverter.GetBytes(v)); }
        public static void WriteInt(BinaryWriter bw, int v) { wr(bw, BitConverter.GetBytes(v)); }
        public static void WriteFloat(BinaryWriter bw, float v) { wr(bw, BitConverter.GetBytes(v)); }
        public static void WriteDouble(BinaryWriter bw, double v) { wr(bw, BitConverter.GetBytes(v)); }
    }
}
