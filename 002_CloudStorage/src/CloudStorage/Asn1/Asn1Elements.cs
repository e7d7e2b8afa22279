using System;

namespace CloudStorage
{
    /// <summary>
    /// One DER element of the PKCS#12/PKCS#8 structures. ji reads the element at an offset and
    /// returns the offset after it; m tells whether it was there. i is the tag read and written
    /// (0: any tag). A/L hold whether an optional element is present.
    /// </summary>
    internal abstract class Asn1Object
    {
        internal int i;
        internal bool m;
        private bool present;
        /// <summary>Tag and content octets of the element last read (or set).</summary>
        internal int tagRead;
        internal byte[] value;

        public bool A() => present;
        public void L(bool isPresent) => present = isPresent;

        /// <summary>The tag octet at offset, -1 past the end.</summary>
        protected internal static int B(byte[] data, int offset) => offset >= 0 && offset < data.Length ? data[offset] : -1;

        /// <summary>
        /// Reads tag and length at offset. Returns the offset of the content and its length, or -1
        /// when the element is cut short or uses a length form DER does not allow.
        /// </summary>
        internal static int ReadHeader(byte[] data, int offset, out int tag, out int length)
        {
            tag = B(data, offset);
            length = 0;
            if (tag < 0 || offset + 1 >= data.Length) return -1;
            int position = offset + 1;
            int first = data[position++];
            if (first < 0x80)
            {
                length = first;
            }
            else
            {
                int count = first & 0x7F;
                if (count == 0 || count > 4 || position + count > data.Length) return -1;
                long longLength = 0;
                for (int index = 0; index < count; index++) longLength = (longLength << 8) | data[position++];
                if (longLength > int.MaxValue) return -1;
                length = (int)longLength;
            }
            return position + length > data.Length ? -1 : position;
        }

        /// <summary>Reads one element whose tag is i (any tag when i is 0) and keeps its content.</summary>
        public virtual int ji(byte[] data, int offset)
        {
            m = false;
            int start = ReadHeader(data, offset, out int tag, out int length);
            if (start < 0 || (i != 0 && tag != i)) return offset;
            tagRead = tag;
            value = new byte[length];
            Array.Copy(data, start, value, 0, length);
            m = true;
            return start + length;
        }

        /// <summary>Writes the element back with the content it holds; nothing when it holds none.</summary>
        public virtual void Encode(Asn1Writer writer)
        {
            if (value != null) writer.F(value, i != 0 ? i : tagRead);
        }
    }

    /// <summary>INTEGER kept as its big-endian two's complement octets (0 until set or read).</summary>
    internal class Asn1Integer : Asn1Object
    {
        public Asn1Integer()
        {
            i = 2;
            value = new byte[] { 0 };
        }
    }

    internal class Asn1SmallInteger : Asn1Integer { }

    internal class Asn1Element : Asn1Integer { }

    internal class Asn1OctetString : Asn1Object
    {
        public Asn1OctetString()
        {
            i = 4;
        }
    }

    internal class Asn1ObjectIdentifier : Asn1Object
    {
        public Asn1ObjectIdentifier()
        {
            i = 6;
        }

        /// <summary>The identifier in dotted form ("" until read).</summary>
        internal string w => value == null ? "" : Asn1Writer.OidString(value, 0, value.Length);
    }

    // Elements kept as read, whatever their tag.
    internal class Asn1Any : Asn1Object { }
    internal class Asn1ContentType : Asn1Object { }
    internal class Asn1AlgorithmIdentifier : Asn1Object { }
    internal class Asn1Parameters : Asn1Object { }
    internal class Asn1AttributeSet : Asn1Object { }
    internal class Asn1TaggedObject : Asn1Object { }

    /// <summary>
    /// A constructed element (SEQUENCE unless i says otherwise). ji reads the header and hands the
    /// content to Decode, which reads the fields and ends with v; a structure with no fields of its
    /// own keeps its content as read.
    /// </summary>
    internal abstract class Asn1Sequence : Asn1Object
    {
        private int end;

        protected Asn1Sequence()
        {
            i = 48;
        }

        public override int ji(byte[] data, int offset)
        {
            m = false;
            int start = ReadHeader(data, offset, out int tag, out int length);
            if (start < 0 || tag != i) return offset;
            tagRead = tag;
            end = start + length;
            return Decode(data, start);
        }

        protected internal virtual int Decode(byte[] data, int offset)
        {
            value = new byte[end - offset];
            Array.Copy(data, offset, value, 0, value.Length);
            return v(data, offset);
        }

        /// <summary>Ends the decoding: the element is read, and reading goes on after it.</summary>
        protected internal int v(byte[] data, int offset)
        {
            m = true;
            return end;
        }

        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer builder = new Asn1Writer();
            builder.z(value);
            builder.p(i);
            writer.z(builder.hn());
        }
    }

    internal class Asn1ContentInfo : Asn1Sequence { }
    internal class Asn1Attribute : Asn1Sequence { }
    internal class Asn1PrivateKeyInfo : Asn1Sequence { }
    internal class Asn1EncryptedPrivateKeyInfo : Asn1Sequence { }

    /// <summary>SEQUENCE OF / SET OF: the elements NewElement makes, read one after the other, in k.</summary>
    internal abstract class Asn1SequenceOf : Asn1Object
    {
        internal ResultList k = new ResultList();

        protected Asn1SequenceOf()
        {
            i = 48;
        }

        /// <summary>Sets the tag the list is written with.</summary>
        public void r(int tag) => i = tag;

        protected internal abstract Asn1Sequence NewElement();

        public override int ji(byte[] data, int offset)
        {
            m = false;
            int start = ReadHeader(data, offset, out int tag, out int length);
            if (start < 0 || tag != i) return offset;
            tagRead = tag;
            int end = start + length;
            k.Clear();
            for (int position = start; position < end;)
            {
                Asn1Sequence element = NewElement();
                position = element.ji(data, position);
                if (!element.m) return position;
                k.Add(element);
            }
            m = true;
            return end;
        }
    }

    /// <summary>[n] EXPLICIT wrapper of one inner element.</summary>
    internal class Asn1ExplicitTagged : Asn1Object
    {
        private Asn1Object inner;

        public Asn1ExplicitTagged(int tag)
        {
            i = tag;
        }

        /// <summary>Reads the wrapper at offset and its content into inner.</summary>
        public int E(byte[] data, int offset, Asn1Object element)
        {
            m = false;
            int start = ReadHeader(data, offset, out int tag, out int length);
            if (start < 0 || tag != i) return offset;
            inner = element;
            element.ji(data, start);
            if (!element.m) return offset;
            m = true;
            return start + length;
        }

        public override void Encode(Asn1Writer writer)
        {
            if (inner == null) return;
            Asn1Writer builder = new Asn1Writer();
            inner.Encode(builder);
            builder.p(i);
            writer.z(builder.hn());
        }
    }

    /// <summary>An EC key: the curve OID, the private key octets and the public point (0x04 || X || Y).</summary>
    internal class AsymmetricKeyParameter
    {
        private readonly string curve;
        internal readonly byte[] pea;
        private readonly byte[] point;

        public AsymmetricKeyParameter(string curve, byte[] privateKey, byte[] publicPoint)
        {
            this.curve = curve;
            pea = privateKey;
            point = publicPoint;
        }

        public string M() => curve;

        /// <summary>Whether the public point is known.</summary>
        public bool D() => point != null && point.Length > 0;

        /// <summary>The public point, uncompressed as held or compressed (02/03 by the parity of Y, then X).</summary>
        public byte[] c(bool compressed)
        {
            if (!compressed || point[0] != 4) return point;
            int size = (point.Length - 1) / 2;
            byte[] result = new byte[size + 1];
            result[0] = (byte)(2 + (point[point.Length - 1] & 1));
            Array.Copy(point, 1, result, 1, size);
            return result;
        }
    }
}
