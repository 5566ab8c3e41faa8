// Stand-in for the game's server: the wire encodings, as the client's Message class writes and
// reads them (all big-endian): u8, u16, u24, i32, i64; str = u24 byte length + UTF-8;
// bytes = i32 length + raw. Reading past the end throws, so a malformed request is dropped.
using System;
using System.IO;
using System.Text;

namespace GameServer
{
    public class WireReader
    {
        readonly byte[] data;
        int pos;

        public WireReader(byte[] data) { this.data = data; }

        byte[] Take(int n)
        {
            if (n < 0 || pos + n > data.Length)
                throw new EndOfStreamException("request too short");
            byte[] b = new byte[n];
            Array.Copy(data, pos, b, 0, n);
            pos += n;
            return b;
        }

        long Unsigned(int n)
        {
            byte[] b = Take(n);
            long v = 0;
            for (int i = 0; i < n; i++)
                v = (v << 8) | b[i];
            return v;
        }

        public int U8() { return (int)Unsigned(1); }
        public int U16() { return (int)Unsigned(2); }
        public int U24() { return (int)Unsigned(3); }
        public int I32() { return (int)Unsigned(4); }
        public long I64() { return Unsigned(8); }
        public string Str() { return Encoding.UTF8.GetString(Take(U24())); }
        public byte[] Bytes() { return Take(I32()); }
    }

    public class WireWriter
    {
        readonly MemoryStream ms = new MemoryStream();

        void Big(long v, int n)
        {
            for (int i = n - 1; i >= 0; i--)
                ms.WriteByte((byte)((v >> (8 * i)) & 0xFF));
        }

        public WireWriter U8(int v) { Big(v, 1); return this; }
        public WireWriter U16(int v) { Big(v, 2); return this; }
        public WireWriter I32(int v) { Big(v, 4); return this; }
        public WireWriter I64(long v) { Big(v, 8); return this; }

        public WireWriter Str(string s)
        {
            byte[] b = Encoding.UTF8.GetBytes(s ?? "");
            Big(b.Length, 3);
            ms.Write(b, 0, b.Length);
            return this;
        }

        public WireWriter Bytes(byte[] b)
        {
            Big(b.Length, 4);
            ms.Write(b, 0, b.Length);
            return this;
        }

        public byte[] ToArray() { return ms.ToArray(); }
    }
}
