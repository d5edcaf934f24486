// Stand-in for the outside BridaVia library: the DER helpers BridaVia.Pointer, BridaVia.Ddec (template reader)
// and BridaVia.DerEncoder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Org.BouncyCastle.Asn1;

namespace BridaVia
{
    /// <summary>A position in a byte buffer.</summary>
    public class Pointer
    {
        internal readonly byte[] data;
        internal int offset;

        public Pointer(byte[] data) : this(data, 0) { }

        public Pointer(byte[] data, int offset)
        {
            this.data = data;
            this.offset = offset;
        }

        public void Next(int count) { offset += count; }

        public int Get(int index) { return data[offset + index]; }
    }

    /// <summary>
    /// Reads one element out of DER by a template: a path of steps, one a letter per element.
    /// Letters: S SEQUENCE, T SET, I INTEGER, D OBJECT IDENTIFIER, Q OCTET STRING, G BIT STRING, N NULL, B BOOLEAN,
    /// C any character string, U UTCTime, Z GeneralizedTime, X any element, E&lt;n&gt; context tag [n] constructed,
    /// P&lt;n&gt; context tag [n] primitive. Inside the path an upper-case letter enters the element (its contents are
    /// read as the next elements; a BIT STRING or OCTET STRING is entered as DER) and a lower-case letter skips it.
    /// The last step selects the element: upper-case gives its contents (a BIT STRING without the unused-bits byte),
    /// lower-case the whole element. A step after 'o' is optional: it applies only when the next element has that tag.
    /// F&lt;dotted oid&gt; finds, anywhere below, the SEQUENCE that starts with that OID and goes on to the element after it
    /// (the value of a name attribute). Functions give 0 on success, or an error code with null/0 results.
    /// </summary>
    public static class Ddec
    {
        private struct Tlv
        {
            public int tag, start, hdr, len;
            public int End { get { return start + hdr + len; } }
        }

        private static bool ReadTlv(byte[] d, int pos, int end, out Tlv t)
        {
            t = new Tlv();
            t.start = pos;
            if (pos + 2 > end) return false;
            t.tag = d[pos];
            if ((t.tag & 0x1F) == 0x1F) return false;
            int l = d[pos + 1], h = 2;
            if (l == 0x80) return false;
            if (l > 0x80)
            {
                int n = l & 0x7F;
                if (n > 4 || pos + 2 + n > end) return false;
                l = 0;
                for (int i = 0; i < n; i++) l = (l << 8) | d[pos + 2 + i];
                h += n;
                if (l < 0) return false;
            }
            t.hdr = h;
            t.len = l;
            return t.End <= end;
        }

        private static bool Matches(char c, int num, int tag)
        {
            switch (char.ToUpperInvariant(c))
            {
                case 'S': return tag == 0x30;
                case 'T': return tag == 0x31;
                case 'I': return tag == 0x02;
                case 'D': return tag == 0x06;
                case 'Q': return tag == 0x04;
                case 'G': return tag == 0x03;
                case 'N': return tag == 0x05;
                case 'B': return tag == 0x01;
                case 'U': return tag == 0x17;
                case 'Z': return tag == 0x18;
                case 'X': return true;
                case 'E': return tag == (0xA0 | num);
                case 'P': return tag == (0x80 | num);
                case 'C': return tag == 0x0C || tag == 0x12 || tag == 0x13 || tag == 0x14 || tag == 0x16 || tag == 0x1A || tag == 0x1C || tag == 0x1E;
                default: return false;
            }
        }

        private static bool FindOid(byte[] d, int pos, int end, byte[] oid, out int after, out int afterEnd)
        {
            after = afterEnd = 0;
            while (pos < end)
            {
                Tlv t;
                if (!ReadTlv(d, pos, end, out t)) return false;
                if ((t.tag & 0x20) != 0)
                {
                    int cs = t.start + t.hdr;
                    Tlv first;
                    if (t.tag == 0x30 && ReadTlv(d, cs, t.End, out first) && first.tag == 0x06 && first.len == oid.Length)
                    {
                        bool eq = true;
                        for (int i = 0; i < oid.Length && eq; i++) eq = d[first.start + first.hdr + i] == oid[i];
                        if (eq)
                        {
                            after = first.End;
                            afterEnd = t.End;
                            return true;
                        }
                    }
                    if (FindOid(d, cs, t.End, oid, out after, out afterEnd)) return true;
                }
                pos = t.End;
            }
            return false;
        }

        /// <summary>Runs the template; on success the element's bounds, its tag and whether its contents were asked for.</summary>
        private static bool Find(byte[] d, int pos, int end, string tpl, out Tlv found, out bool contents)
        {
            found = new Tlv();
            contents = false;
            if (d == null || tpl == null) return false;
            int i = 0;
            bool have = false;
            while (i < tpl.Length)
            {
                bool optional = false;
                if (tpl[i] == 'o') { optional = true; i++; }
                if (i >= tpl.Length) return false;
                char c = tpl[i++];
                if (c == 'F')
                {
                    int s = i;
                    while (i < tpl.Length && (char.IsDigit(tpl[i]) || tpl[i] == '.')) i++;
                    byte[] oid;
                    try { oid = new DerObjectIdentifier(tpl.Substring(s, i - s)).GetEncoded(); }
                    catch { return false; }
                    byte[] oidBody = new byte[oid.Length - 2];
                    Array.Copy(oid, 2, oidBody, 0, oidBody.Length);
                    int a, ae;
                    if (!FindOid(d, pos, end, oidBody, out a, out ae)) return false;
                    pos = a;
                    end = ae;
                    continue;
                }
                int num = 0;
                if (char.ToUpperInvariant(c) == 'E' || char.ToUpperInvariant(c) == 'P')
                    while (i < tpl.Length && char.IsDigit(tpl[i])) num = num * 10 + (tpl[i++] - '0');
                Tlv t;
                if (!ReadTlv(d, pos, end, out t) || !Matches(c, num, t.tag))
                {
                    if (optional) continue;
                    return false;
                }
                bool last = i >= tpl.Length;
                if (last)
                {
                    found = t;
                    contents = char.IsUpper(c);
                    have = true;
                    break;
                }
                if (char.IsUpper(c))
                {
                    pos = t.start + t.hdr;
                    if (t.tag == 0x03) pos++;
                    end = t.End;
                }
                else pos = t.End;
            }
            return have;
        }

        private static bool Slice(byte[] d, int pos, int end, string tpl, out int start, out int len)
        {
            Tlv t;
            bool contents;
            start = len = 0;
            if (!Find(d, pos, end, tpl, out t, out contents)) return false;
            if (contents)
            {
                start = t.start + t.hdr;
                len = t.len;
                if (t.tag == 0x03 && len > 0) { start++; len--; }
            }
            else
            {
                start = t.start;
                len = t.End - t.start;
            }
            return true;
        }

        private static byte[] Buf(byte[] d, int pos, string tpl)
        {
            int s, l;
            if (d == null || !Slice(d, pos, d.Length, tpl, out s, out l)) return null;
            byte[] r = new byte[l];
            Array.Copy(d, s, r, 0, l);
            return r;
        }

        public static void DerGetElementBuf(Pointer der, string tpl, out byte[] element)
        {
            element = der == null ? null : Buf(der.data, der.offset, tpl);
        }

        public static void DerGetElementBuf(byte[] der, string tpl, out byte[] element)
        {
            element = Buf(der, 0, tpl);
        }

        public static int DerGetElementOid(Pointer der, string tpl, out string oid)
        {
            oid = null;
            byte[] b = der == null ? null : Buf(der.data, der.offset, tpl);
            if (b == null) return (int)PkcsErr.DataNotFound;
            try
            {
                if (b.Length > 0 && b[0] == 0x06) oid = DerObjectIdentifier.GetInstance(Asn1Object.FromByteArray(b)).Id;
                else
                {
                    byte[] full = new byte[b.Length + 2];
                    full[0] = 0x06;
                    full[1] = (byte)b.Length;
                    Array.Copy(b, 0, full, 2, b.Length);
                    oid = DerObjectIdentifier.GetInstance(Asn1Object.FromByteArray(full)).Id;
                }
            }
            catch { return (int)PkcsErr.DataCorrupted; }
            return 0;
        }

        public static int DerGetElementInt(Pointer der, string tpl, out int value)
        {
            value = 0;
            byte[] b = der == null ? null : Buf(der.data, der.offset, tpl);
            if (b == null || b.Length == 0 || b.Length > 4) return (int)PkcsErr.DataNotFound;
            value = (sbyte)b[0];
            for (int i = 1; i < b.Length; i++) value = (value << 8) | b[i];
            return 0;
        }

        public static int DerGetElementStr(byte[] der, string tpl, out string value)
        {
            value = null;
            Tlv t;
            bool contents;
            if (der == null || !Find(der, 0, der.Length, tpl, out t, out contents)) return (int)PkcsErr.DataNotFound;
            byte[] b = new byte[t.len];
            Array.Copy(der, t.start + t.hdr, b, 0, t.len);
            value = t.tag == 0x1E ? Encoding.BigEndianUnicode.GetString(b)
                : t.tag == 0x1C ? Encoding.UTF32.GetString(Dstu.Reverse32(b))
                : t.tag == 0x0C ? Encoding.UTF8.GetString(b) : Encoding.GetEncoding("ISO-8859-1").GetString(b);
            return 0;
        }

        public static int DerGetElementPtr(byte[] der, string tpl, out Pointer ptr, out int len)
        {
            ptr = null;
            int s;
            if (der == null || !Slice(der, 0, der.Length, tpl, out s, out len)) { len = 0; return (int)PkcsErr.DataNotFound; }
            ptr = new Pointer(der, s);
            return 0;
        }

        /// <summary>Length of the first element (header and contents); -1 if it is not well formed.</summary>
        public static int DerGetTotalSize(byte[] der)
        {
            return der == null ? -1 : DerGetTotalSize(new Pointer(der));
        }

        public static int DerGetTotalSize(Pointer der)
        {
            Tlv t;
            if (der == null || der.data == null || !ReadTlv(der.data, der.offset, der.data.Length, out t)) return -1;
            return t.End - t.start;
        }
    }

    /// <summary>Writes DER: nested SEQUENCEs and the elements added between SeqBegin and SeqEnd.</summary>
    public class DerEncoder
    {
        private readonly Stack<MemoryStream> open = new Stack<MemoryStream>();
        private readonly MemoryStream root = new MemoryStream();

        private MemoryStream Current { get { return open.Count > 0 ? open.Peek() : root; } }

        private void Put(byte[] der) { Current.Write(der, 0, der.Length); }

        public void SeqBegin() { open.Push(new MemoryStream()); }

        public void SeqEnd()
        {
            MemoryStream body = open.Pop();
            byte[] b = body.ToArray();
            MemoryStream s = Current;
            s.WriteByte(0x30);
            WriteLength(s, b.Length);
            s.Write(b, 0, b.Length);
        }

        private static void WriteLength(Stream s, int len)
        {
            if (len < 0x80) { s.WriteByte((byte)len); return; }
            int n = len > 0xFFFFFF ? 4 : len > 0xFFFF ? 3 : len > 0xFF ? 2 : 1;
            s.WriteByte((byte)(0x80 | n));
            for (int i = n - 1; i >= 0; i--) s.WriteByte((byte)(len >> (8 * i)));
        }

        public void addOid(string oid) { Put(new DerObjectIdentifier(oid).GetEncoded()); }

        /// <summary>Algorithm parameters as encoded DER (nothing when null).</summary>
        public void addDerParams(byte[] der) { if (der != null) Put(der); }

        public void addOctets(byte[] data) { Put(new DerOctetString(data).GetEncoded()); }

        public void addOctetsReverse(byte[] data) { Put(new DerOctetString(Dstu.Reverse(data)).GetEncoded()); }

        public void addInteger(int value) { Put(new DerInteger(value).GetEncoded()); }

        public void addObject(byte[] der) { Put(der); }

        public byte[] getEncoded()
        {
            while (open.Count > 0) SeqEnd();
            return root.ToArray();
        }
    }
}
