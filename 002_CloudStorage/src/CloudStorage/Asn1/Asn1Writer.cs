using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CloudStorage
{
    /// <summary>
    /// DER writer of the PKCS#12/PKCS#8 structures. Elements are appended one after the other;
    /// RD/hz open a constructed element that hF/ok close, and p/hI give the whole output an outer
    /// tag that hn/hq apply. Tags are single identifier octets (48 SEQUENCE, 49 SET, 160 [0]...).
    /// </summary>
    internal sealed class Asn1Writer
    {
        private readonly MemoryStream content = new MemoryStream();
        private readonly Stack<KeyValuePair<int, long>> open = new Stack<KeyValuePair<int, long>>();
        private int outerTag = -1;

        /// <summary>Appends an already encoded element.</summary>
        public void z(byte[] encoded)
        {
            if (encoded != null) content.Write(encoded, 0, encoded.Length);
        }

        /// <summary>Appends what another writer produced.</summary>
        public void jB(Asn1Writer other) => z(other.hn());

        /// <summary>Sets the tag that wraps everything written.</summary>
        public void p(int tag) => outerTag = tag;

        /// <summary>Makes the output one SEQUENCE.</summary>
        public void hI() => p(48);

        /// <summary>Opens a constructed element with the given tag.</summary>
        public void RD(int tag) => open.Push(new KeyValuePair<int, long>(tag, content.Length));

        /// <summary>Closes the element RD opened, writing its tag and length before its content.</summary>
        public void hF()
        {
            KeyValuePair<int, long> element = open.Pop();
            byte[] all = content.ToArray();
            int start = (int)element.Value;
            byte[] inner = new byte[all.Length - start];
            Array.Copy(all, start, inner, 0, inner.Length);
            content.SetLength(start);
            z(Tlv(element.Key, inner));
        }

        /// <summary>Opens a SEQUENCE.</summary>
        public void hz() => RD(48);

        /// <summary>Closes the SEQUENCE hz opened.</summary>
        public void ok() => hF();

        /// <summary>Writes an INTEGER.</summary>
        public void jD(int value) => F(IntegerBytes(value), 2);

        /// <summary>Writes an OBJECT IDENTIFIER given in dotted form.</summary>
        public void jv(string oid) => F(OidBytes(oid), 6);

        /// <summary>Writes a primitive element: the tag, the length and the bytes as they are.</summary>
        public void F(byte[] value, int tag) => z(Tlv(tag, value ?? new byte[0]));

        /// <summary>Writes a BIT STRING style element: the bytes after a zero unused-bits octet.</summary>
        public void E(byte[] value, int tag)
        {
            value = value ?? new byte[0];
            byte[] bits = new byte[value.Length + 1];
            Array.Copy(value, 0, bits, 1, value.Length);
            z(Tlv(tag, bits));
        }

        /// <summary>The encoding: the content, wrapped in the outer tag when one was set.</summary>
        public byte[] hn() => outerTag < 0 ? content.ToArray() : Tlv(outerTag, content.ToArray());

        public byte[] hq() => hn();

        internal static byte[] Tlv(int tag, byte[] value)
        {
            byte[] length = LengthBytes(value.Length);
            byte[] result = new byte[1 + length.Length + value.Length];
            result[0] = (byte)tag;
            Array.Copy(length, 0, result, 1, length.Length);
            Array.Copy(value, 0, result, 1 + length.Length, value.Length);
            return result;
        }

        /// <summary>DER length: one octet below 128, else 0x80 + count followed by the big-endian count.</summary>
        internal static byte[] LengthBytes(int length)
        {
            if (length < 128) return new[] { (byte)length };
            int count = 0;
            for (int rest = length; rest > 0; rest >>= 8) count++;
            byte[] result = new byte[count + 1];
            result[0] = (byte)(0x80 | count);
            for (int index = count; index > 0; index--, length >>= 8) result[index] = (byte)length;
            return result;
        }

        /// <summary>Shortest big-endian two's complement form of a value.</summary>
        internal static byte[] IntegerBytes(long value)
        {
            byte[] raw = BitConverter.GetBytes(value);
            Array.Reverse(raw);
            int start = 0;
            while (start < raw.Length - 1 &&
                   ((raw[start] == 0 && (raw[start + 1] & 0x80) == 0) || (raw[start] == 0xFF && (raw[start + 1] & 0x80) != 0)))
                start++;
            byte[] result = new byte[raw.Length - start];
            Array.Copy(raw, start, result, 0, result.Length);
            return result;
        }

        /// <summary>Content octets of an OID: 40 * first + second, then each arc in base 128.</summary>
        internal static byte[] OidBytes(string oid)
        {
            string[] parts = (oid ?? "").Split('.');
            if (parts.Length < 2) throw new ApiException2(222, "Invalid object identifier \"" + oid + "\".");
            List<ulong> arcs = new List<ulong>();
            foreach (string part in parts)
            {
                if (!ulong.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out ulong arc))
                    throw new ApiException2(222, "Invalid object identifier \"" + oid + "\".");
                arcs.Add(arc);
            }
            MemoryStream result = new MemoryStream();
            WriteArc(result, arcs[0] * 40 + arcs[1]);
            for (int index = 2; index < arcs.Count; index++) WriteArc(result, arcs[index]);
            return result.ToArray();
        }

        private static void WriteArc(MemoryStream target, ulong arc)
        {
            int groups = 1;
            for (ulong rest = arc >> 7; rest > 0; rest >>= 7) groups++;
            for (int group = groups - 1; group >= 0; group--)
                target.WriteByte((byte)(((arc >> (7 * group)) & 0x7F) | (group > 0 ? 0x80UL : 0UL)));
        }

        /// <summary>Dotted form of OID content octets.</summary>
        internal static string OidString(byte[] data, int offset, int length)
        {
            StringBuilder result = new StringBuilder();
            ulong arc = 0;
            bool first = true;
            for (int index = offset; index < offset + length; index++)
            {
                arc = (arc << 7) | (ulong)(data[index] & 0x7F);
                if ((data[index] & 0x80) != 0) continue;
                if (first)
                {
                    ulong top = arc < 40 ? 0UL : arc < 80 ? 1UL : 2UL;
                    result.Append(top).Append('.').Append(arc - top * 40);
                    first = false;
                }
                else
                {
                    result.Append('.').Append(arc);
                }
                arc = 0;
            }
            return result.ToString();
        }
    }
}
