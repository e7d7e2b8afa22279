// Part of the crypt32 stand-in (see Crypt32.cs): a minimal DER reader/writer and the X.500 Name
// string forms of CertNameToStr (CERT_SIMPLE_NAME_STR 1, CERT_OID_NAME_STR 2, CERT_X500_NAME_STR 3,
// with CERT_NAME_STR_NO_PLUS_FLAG) and the parsing of CertStrToName. RDNs keep their encoding order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace Crypt32Stub
{
	internal static class Der
	{
		internal struct Tlv
		{
			internal int Tag, Start, Len;
			internal int End => Start + Len;
		}

		/// <summary>Reads one element at pos (low tag numbers, definite lengths); expectTag -1 takes any tag.</summary>
		internal static Tlv Read(byte[] d, ref int pos, int expectTag) {
			if (pos < 0 || pos + 2 > d.Length)
				throw new FormatException("truncated DER");
			int tag = d[pos++];
			if ((tag & 0x1F) == 0x1F || expectTag >= 0 && tag != expectTag)
				throw new FormatException("unexpected DER tag");
			int len = d[pos++];
			if (len == 0x80)
				throw new FormatException("indefinite length");
			if (len > 0x80) {
				int n = len & 0x7F;
				if (n > 3 || pos + n > d.Length)
					throw new FormatException("bad DER length");
				for (len = 0; n > 0; n--)
					len = len << 8 | d[pos++];
			}
			if (len > d.Length - pos)
				throw new FormatException("truncated DER");
			var t = new Tlv { Tag = tag, Start = pos, Len = len };
			pos += len;
			return t;
		}

		internal static string Oid(byte[] d, Tlv t) {
			var parts = new List<string>();
			long v = 0;
			for (int i = t.Start; i < t.End; i++) {
				v = v << 7 | (uint) (d[i] & 0x7F);
				if ((d[i] & 0x80) != 0)
					continue;
				if (parts.Count == 0) {
					long first = Math.Min(v / 40, 2);
					parts.Add(first.ToString());
					v -= first * 40;
				}
				parts.Add(v.ToString());
				v = 0;
			}
			return string.Join(".", parts);
		}

		internal static byte[] Encode(int tag, byte[] content) {
			var b = new List<byte> { (byte) tag };
			int len = content.Length;
			if (len < 0x80)
				b.Add((byte) len);
			else {
				var l = new List<byte>();
				for (; len > 0; len >>= 8)
					l.Insert(0, (byte) len);
				b.Add((byte) (0x80 | l.Count));
				b.AddRange(l);
			}
			b.AddRange(content);
			return b.ToArray();
		}

		internal static byte[] EncodeOid(string oid) {
			long[] n = oid.Split('.').Select(long.Parse).ToArray();
			if (n.Length < 2)
				throw new FormatException("bad OID");
			var b = new List<byte>();
			for (int i = 1; i < n.Length; i++) {
				long v = i == 1 ? n[0] * 40 + n[1] : n[i];
				var groups = new List<byte> { (byte) (v & 0x7F) };
				for (v >>= 7; v > 0; v >>= 7)
					groups.Insert(0, (byte) (0x80 | v & 0x7F));
				b.AddRange(groups);
			}
			return Encode(0x06, b.ToArray());
		}
	}

	internal static class NameCodec
	{
		static readonly string[,] keys = {
			{ "CN", "2.5.4.3" }, { "L", "2.5.4.7" }, { "O", "2.5.4.10" }, { "OU", "2.5.4.11" },
			{ "E", "1.2.840.113549.1.9.1" }, { "C", "2.5.4.6" }, { "S", "2.5.4.8" }, { "STREET", "2.5.4.9" },
			{ "T", "2.5.4.12" }, { "G", "2.5.4.42" }, { "I", "2.5.4.43" }, { "SN", "2.5.4.4" },
			{ "DC", "0.9.2342.19200300.100.1.25" }, { "SERIALNUMBER", "2.5.4.5" },
		};

		static string KeyOf(string oid) {
			for (int i = 0; i < keys.GetLength(0); i++)
				if (keys[i, 1] == oid)
					return keys[i, 0];
			return "OID." + oid;
		}

		static string OidOf(string key) {
			for (int i = 0; i < keys.GetLength(0); i++)
				if (string.Equals(keys[i, 0], key, StringComparison.OrdinalIgnoreCase))
					return keys[i, 1];
			if (key.StartsWith("OID.", StringComparison.OrdinalIgnoreCase))
				key = key.Substring(4);
			if (key.Length == 0 || key.Any(ch => ch != '.' && (ch < '0' || ch > '9')))
				throw new FormatException("unknown X500 key");
			return key;
		}

		/// <summary>CertNameToStr: type 1 values only, 2 dotted OIDs, 3 X500 keys; 0x20000000 joins multi-valued RDNs with " ".</summary>
		internal static string Format(byte[] name, uint strType) {
			// Only the string type and 0x20000000 are read here. Other flags such as
			// CERT_NAME_STR_REVERSE_FLAG or CERT_NAME_STR_SEMICOLON_FLAG are ignored, while
			// crypt32 honors them.
			int type = (int) (strType & 0xFF);
			bool noPlus = (strType & 0x20000000) != 0;
			int pos = 0;
			Der.Tlv seq = Der.Read(name, ref pos, 0x30);
			var rdns = new List<string>();
			for (int p = seq.Start; p < seq.End;) {
				Der.Tlv set = Der.Read(name, ref p, 0x31);
				var attrs = new List<string>();
				for (int q = set.Start; q < set.End;) {
					Der.Tlv atv = Der.Read(name, ref q, 0x30);
					int r = atv.Start;
					string oid = Der.Oid(name, Der.Read(name, ref r, 0x06));
					int valueStart = r;
					Der.Tlv value = Der.Read(name, ref r, -1);
					string key = type == 1 ? "" : (type == 2 ? oid : KeyOf(oid)) + "=";
					attrs.Add(key + Value(name, value, valueStart));
				}
				rdns.Add(string.Join(noPlus ? " " : " + ", attrs));
			}
			return string.Join(", ", rdns);
		}

		static string Value(byte[] d, Der.Tlv v, int tlvStart) {
			Encoding enc;
			switch (v.Tag) {
				case 0x0C: enc = Encoding.UTF8; break;                          // UTF8String
				case 0x12: case 0x13: case 0x16: case 0x1A: enc = Encoding.ASCII; break; // Numeric/Printable/IA5/Visible
				case 0x14: enc = Encoding.GetEncoding(28591); break;            // TeletexString as Latin-1
				case 0x1E: enc = Encoding.BigEndianUnicode; break;              // BMPString
				case 0x1C: enc = new UTF32Encoding(true, false); break;         // UniversalString
				default:
					return "#" + BitConverter.ToString(d, tlvStart, v.End - tlvStart).Replace("-", "");
			}
			string s = enc.GetString(d, v.Start, v.Len);
			bool quote = s.Length == 0 || char.IsWhiteSpace(s[0]) || char.IsWhiteSpace(s[s.Length - 1]) || s.IndexOfAny(",+=\"\n<>#;".ToCharArray()) >= 0;
			return quote ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
		}

		/// <summary>
		/// CertStrToName: "KEY=value" pairs separated by ',' or ';', '+' within a multi-valued RDN;
		/// values may be quoted ("" for a quote). Order kept. PrintableString where the characters
		/// allow it (IA5String for E and DC), BMPString otherwise.
		/// </summary>
		internal static byte[] Encode(string s) {
			// There is no dwStrType here, so ',', ';' and '+' are always delimiters, and no flag
			// selects UTF8String. In crypt32, CERT_NAME_STR_COMMA_FLAG and
			// CERT_NAME_STR_ENABLE_UTF8_UNICODE_FLAG change both.
			var rdns = new List<byte>();
			var rdn = new List<byte>();
			int i = 0;
			while (true) {
				while (i < s.Length && char.IsWhiteSpace(s[i]))
					i++;
				if (i == s.Length && rdns.Count == 0 && rdn.Count == 0)
					break;
				int eq = s.IndexOf('=', i);
				if (eq < 0)
					throw new FormatException("missing '='");
				string oid = OidOf(s.Substring(i, eq - i).Trim());
				i = eq + 1;
				while (i < s.Length && s[i] == ' ')
					i++;
				var value = new StringBuilder();
				if (i < s.Length && s[i] == '"') {
					for (i++; ; i++) {
						if (i >= s.Length)
							throw new FormatException("unterminated quote");
						if (s[i] == '"') {
							if (i + 1 < s.Length && s[i + 1] == '"')
								i++;
							else {
								i++;
								break;
							}
						}
						value.Append(s[i]);
					}
					while (i < s.Length && char.IsWhiteSpace(s[i]))
						i++;
				} else {
					int end = s.IndexOfAny(",;+".ToCharArray(), i);
					if (end < 0)
						end = s.Length;
					value.Append(s.Substring(i, end - i).TrimEnd());
					i = end;
				}
				rdn.AddRange(Der.Encode(0x30, Der.EncodeOid(oid).Concat(EncodeValue(oid, value.ToString())).ToArray()));
				if (i < s.Length && s[i] == '+') {
					i++;
					continue;
				}
				rdns.AddRange(Der.Encode(0x31, rdn.ToArray()));
				rdn.Clear();
				if (i == s.Length)
					break;
				if (s[i] != ',' && s[i] != ';')
					throw new FormatException("bad delimiter");
				i++;
				if (s.Substring(i).Trim().Length == 0)
					throw new FormatException("trailing delimiter");
			}
			return Der.Encode(0x30, rdns.ToArray());
		}

		static byte[] EncodeValue(string oid, string v) {
			if ((oid == "1.2.840.113549.1.9.1" || oid == "0.9.2342.19200300.100.1.25") && v.All(ch => ch < 0x80))
				return Der.Encode(0x16, Encoding.ASCII.GetBytes(v));
			if (v.All(ch => ch < 0x80 && (char.IsLetterOrDigit(ch) || " '()+,-./:=?".IndexOf(ch) >= 0)))
				return Der.Encode(0x13, Encoding.ASCII.GetBytes(v));
			return Der.Encode(0x1E, Encoding.BigEndianUnicode.GetBytes(v));
		}
	}
}
