/*
 * Models DER-style structures for RSA, DSA and EC keys, encrypted private keys and PKCS#12-style
 * bags and attribute sets, plus a linked XML element tree with a small path language. Most
 * sequence classes encode their fields in declaration order into a fresh Asn1Writer, call p with
 * the tag value held in i, then hand the result of hn to the caller's writer. Decode reads the
 * same fields in the same order and stops early at the first field whose m flag is false. Optional
 * trailing parts are detected by peeking at the next byte once and remembering that result in a
 * per-instance flag. The XML half keeps parent, sibling and child links in step on every insert,
 * and caches child lists until the next insert.
 */
using System;
using System.Text;

namespace CloudStorage {
    /// <summary>
    /// RSA private key record holding nine integer fields and an optional OtherPrimes list. Field
    /// order in Encode and Decode must match, because Decode relies on each field's ji call
    /// advancing the offset for the next one.
    /// </summary>
    sealed class RsaPrivateKeyStructure : Asn1Sequence {
        internal Asn1SmallInteger Version = new Asn1SmallInteger();
        internal Asn1Integer Modulus = new Asn1Integer();
        internal Asn1Integer PublicExponent = new Asn1Integer();
        internal Asn1Integer PrivateExponent = new Asn1Integer();
        internal Asn1Integer Prime1 = new Asn1Integer();
        internal Asn1Integer Prime2 = new Asn1Integer();
        internal Asn1Integer Exponent1 = new Asn1Integer();
        internal Asn1Integer Exponent2 = new Asn1Integer();
        internal Asn1Integer Coefficient = new Asn1Integer();
        internal OtherPrimeInfos OtherPrimes = new OtherPrimeInfos();

        public RsaPrivateKeyStructure() {
            this.i = 48;
        }

        public override void Encode(Asn1Writer writer) {
            Asn1Writer builder = new Asn1Writer();
            this.Version.Encode(builder);
            this.Modulus.Encode(builder);
            this.PublicExponent.Encode(builder);
            this.PrivateExponent.Encode(builder);
            this.Prime1.Encode(builder);
            this.Prime2.Encode(builder);
            this.Exponent1.Encode(builder);
            this.Exponent2.Encode(builder);
            this.Coefficient.Encode(builder);
            // OtherPrimes is written only when its A() call returns true, and r(160) is applied to
            // it just before encoding. A key without extra primes therefore ends its sequence at
            // Coefficient.
            if (this.OtherPrimes.A()) {
                this.OtherPrimes.r(160);
                this.OtherPrimes.Encode(builder);
            }
            // p is called with i only after every field is in the inner builder, so it runs over
            // the complete field content.
            builder.p(this.i);
            writer.z(builder.hn());
        }

        /// <summary>
        /// Each field's ji call takes the current offset and returns the next one. If a field's m
        /// flag is false afterwards, the method returns that offset at once and leaves the later
        /// fields unread.
        /// </summary>
        protected internal override int Decode(byte[] data, int offset) {
            offset = this.Version.ji(data, offset);
            if (!this.Version.m) {
                return (offset);
            }

            offset = this.Modulus.ji(data, offset);
            if (!this.Modulus.m) {
                return (offset);
            }

            offset = this.PublicExponent.ji(data, offset);
            if (!this.PublicExponent.m) {
                return (offset);
            }

            offset = this.PrivateExponent.ji(data, offset);
            if (!this.PrivateExponent.m) {
                return (offset);
            }
            offset = this.Prime1.ji(data, offset);
            if (!this.Prime1.m) {
                return (offset);
            }

            offset = this.Prime2.ji(data, offset);
            if (!this.Prime2.m) {
                return (offset);
            }

            offset = this.Exponent1.ji(data, offset);
            if (!this.Exponent1.m) {
                return (offset);
            }

            offset = this.Exponent2.ji(data, offset);
            if (!this.Exponent2.m) {
                return (offset);
            }

            offset = this.Coefficient.ji(data, offset);
            if (!this.Coefficient.m) {
                return (offset);
            }

            // The peek for OtherPrimes runs at most once per instance, because CheckOtherPrimes
            // sets otherPrimesChecked. If the offset is already past the data, v is applied and
            // returned before any peek, and the flag stays unset.
            if (!otherPrimesChecked) {
                if (offset >= data.Length) {
                    return v(data, offset);
                }
                CheckOtherPrimes(data, offset);
            }
            // A() reflects whatever L was given earlier, either by CheckOtherPrimes or by a
            // caller, so a reused instance keeps its earlier decision.
            if (this.OtherPrimes.A()) {
                offset = this.OtherPrimes.ji(data, offset);
            }

            offset = this.v(data, offset);
            return (offset);
        }
        bool otherPrimesChecked = false;

        /// <summary>
        /// Peeks at the byte at offset through B. Only the value 48 leads to L(true). Any other
        /// value leaves OtherPrimes' state as it was, but still marks the check as done.
        /// </summary>
        void CheckOtherPrimes(byte[] data, int offset) {
            if (B(data, offset) == 48) {
                this.OtherPrimes.L(true);
            }
            this.otherPrimesChecked = true;
        }

    }

    /// <summary>
    /// List of OtherPrimeInfo entries. Encode walks k in list order and throws ApiException2 with
    /// code 222 if any entry is of another type, so one bad entry aborts the whole encoding.
    /// </summary>
    sealed class OtherPrimeInfos : Asn1SequenceOf {
        public OtherPrimeInfos() {
            this.i = 48;
        }

        public override void Encode(Asn1Writer writer) {
            Asn1Writer builder = new Asn1Writer();
            for (int index = 0; index < this.k.Count; index++) {
                if (!(this.k[index] is OtherPrimeInfo)) throw new ApiException2(222, "Type validation error in OtherPrimeInfos.");
                ((OtherPrimeInfo)this.k[index]).Encode(builder);
            }
            builder.p(this.i);
            writer.z(builder.hn());
        }

        /// <summary>
        /// Supplies the element type that the list creates for each entry it reads.
        /// </summary>
        protected internal override Asn1Sequence NewElement() {
            return (new OtherPrimeInfo());
        }
    }

    /// <summary>
    /// Entry with three generic elements, encoded and decoded in the order Prime, Exponent,
    /// Coefficient, with the same early-return rule on m as the RSA record.
    /// </summary>
    sealed class OtherPrimeInfo : Asn1Sequence {
        internal Asn1Element Prime = new Asn1Element();
        internal Asn1Element Exponent = new Asn1Element();
        internal Asn1Element Coefficient = new Asn1Element();

        public OtherPrimeInfo() {
            this.i = 48;
        }

        public override void Encode(Asn1Writer writer) {
            Asn1Writer builder = new Asn1Writer();
            this.Prime.Encode(builder);
            this.Exponent.Encode(builder);
            this.Coefficient.Encode(builder);
            builder.p(this.i);
            writer.z(builder.hn());
        }

        protected internal override int Decode(byte[] data, int offset) {
            offset = this.Prime.ji(data, offset);
            if (!this.Prime.m) {
                return (offset);
            }

            offset = this.Exponent.ji(data, offset);
            if (!this.Exponent.m) {
                return (offset);
            }

            offset = this.Coefficient.ji(data, offset);
            if (!this.Coefficient.m) {
                return (offset);
            }

            offset = this.v(data, offset);
            return (offset);
        }
    }

    sealed class ZeroInteger : Asn1Integer {
        public ZeroInteger() {
        }
    }

    /// <summary>
    /// Three-integer parameter set for DSA, read and written in the order Prime, SubPrime,
    /// Generator. Decode stops at the first field whose m is false.
    /// </summary>
    sealed class DsaParameters : Asn1Sequence {
        internal Asn1Integer Prime = new Asn1Integer();
        internal Asn1Integer SubPrime = new Asn1Integer();
        internal Asn1Integer Generator = new Asn1Integer();

        public DsaParameters() {
            this.i = 48;
        }

        public override void Encode(Asn1Writer writer) {
            Asn1Writer builder = new Asn1Writer();
            this.Prime.Encode(builder);
            this.SubPrime.Encode(builder);
            this.Generator.Encode(builder);
            builder.p(this.i);
            writer.z(builder.hn());
        }

        protected internal override int Decode(byte[] data, int offset) {
            offset = this.Prime.ji(data, offset);
            if (!this.Prime.m) {
                return (offset);
            }

            offset = this.SubPrime.ji(data, offset);
            if (!this.SubPrime.m) {
                return (offset);
            }

            offset = this.Generator.ji(data, offset);
            if (!this.Generator.m) {
                return (offset);
            }

            offset = this.v(data, offset);
            return (offset);
        }
    }

    /// <summary>
    /// Builds an EC public key block from Key. There is no Decode override here, so only encoding
    /// is defined in this class.
    /// </summary>
    sealed class EcPublicKeyInfo : Asn1Sequence {
        internal AsymmetricKeyParameter Key;

        public EcPublicKeyInfo() {
            this.i = 48;
        }

        public override void Encode(Asn1Writer writer) {
            // builder1 holds two jv values in this order: the fixed algorithm OID string, then
            // whatever Key.M() returns.
            Asn1Writer builder1 = new Asn1Writer();
            builder1.hI();
            builder1.jv("1.2.840.10045.2.1");
            builder1.jv(this.Key.M());
            // builder2 holds the integer 1 and Key.pea written with 4. When Key.D() is true it
            // also holds a nested writer: RD(161) opens it, c(false) is written inside it with 3,
            // and hF follows before jB appends it to builder2.
            Asn1Writer builder2 = new Asn1Writer();
            builder2.hI();
            builder2.jD(1);
            builder2.F(this.Key.pea, 4);
            if (this.Key.D()) {
                byte[] value_but_no_tag = this.Key.c(false);
                Asn1Writer taggedBuilder = new Asn1Writer();
                taggedBuilder.RD(161);
                taggedBuilder.E(value_but_no_tag, 3);
                taggedBuilder.hF();
                builder2.jB(taggedBuilder);
            }
            // The outer builder holds the integer 0, then builder1's hn output, then builder2's hq
            // output written with 4, so builder2 must be complete before this step.
            Asn1Writer builder = new Asn1Writer();
            builder.hI();
            builder.jD(0);
            builder.z(builder1.hn());
            builder.F(builder2.hq(), 4);
            writer.z(builder.hn());
        }
    }

    /// <summary>
    /// Writes Name, Salt and an optional Iv; there is no Decode override. The leading integer is 1
    /// when Iv is non-empty and 0 when Iv is null or empty, so that integer tells readers whether
    /// the trailing Iv follows.
    /// </summary>
    sealed class PbeParameters : Asn1Sequence {
        internal string Name;
        internal byte[] Salt;
        internal byte[] Iv;

        public PbeParameters() {
            this.i = 48;
        }

        public override void Encode(Asn1Writer writer) {
            bool ivPresent = this.Iv != null && this.Iv.Length != 0;
            int n = (ivPresent ? 1 : 0);
            // Two hz calls are matched by two ok calls: Name sits between the inner pair, and Salt
            // and Iv come after the inner ok. The RD(4)/hF pair wraps the Salt written with 4.
            Asn1Writer builder = new Asn1Writer();
            builder.hz();
            builder.jD(n);
            builder.hz();
            builder.jv(this.Name);
            builder.ok();
            builder.RD(4);
            builder.F(this.Salt, 4);
            builder.hF();
            // Iv is written with 129 only when present, matching the 1 written above; a
            // zero-length Iv is treated the same as null.
            if (ivPresent) {
                builder.F(this.Iv, 129);
            }
            builder.ok();
            writer.z(builder.hn());
        }
    }

    /// <summary>
    /// Encrypted private key record made of Header, Attributes and EncryptedData, in that fixed
    /// order for both directions. Decode returns early at the first field whose m flag is false.
    /// </summary>
    sealed class EncryptedPrivateKeyInfo : Asn1Sequence {
        internal PrivateKeyHeader Header = new PrivateKeyHeader();
        internal Asn1AttributeSet Attributes = new Asn1AttributeSet();
        internal Asn1Any EncryptedData = new Asn1Any();

        public EncryptedPrivateKeyInfo() {
            this.i = 48;
        }

        public override void Encode(Asn1Writer writer) {
            Asn1Writer builder = new Asn1Writer();
            this.Header.Encode(builder);
            this.Attributes.Encode(builder);
            this.EncryptedData.Encode(builder);
            builder.p(this.i);
            writer.z(builder.hn());
        }

        protected internal override int Decode(byte[] data, int offset) {

            offset = this.Header.ji(data, offset);
            if (!this.Header.m) {
                return (offset);
            }

            offset = this.Attributes.ji(data, offset);
            if (!this.Attributes.m) {
                return (offset);
            }

            offset = this.EncryptedData.ji(data, offset);
            if (!this.EncryptedData.m) {
                return (offset);
            }

            offset = this.v(data, offset);
            return (offset);
        }
    }

    /// <summary>
    /// Header with Version, Algorithm, Parameters and TaggedData. The constructor also sets
    /// TaggedData's i to 160, which is passed to p when TaggedData encodes itself.
    /// </summary>
    sealed class PrivateKeyHeader : Asn1Sequence {
        internal Asn1SmallInteger Version = new Asn1SmallInteger();
        internal Asn1AlgorithmIdentifier Algorithm = new Asn1AlgorithmIdentifier();
        internal Asn1Parameters Parameters = new Asn1Parameters();
        internal Asn1TaggedObject TaggedData = new Asn1TaggedObject();

        public PrivateKeyHeader() {
            this.i = 48;
            this.TaggedData.i = 160;
        }

        public override void Encode(Asn1Writer writer) {
            Asn1Writer builder = new Asn1Writer();
            this.Version.Encode(builder);
            this.Algorithm.Encode(builder);
            this.Parameters.Encode(builder);
            this.TaggedData.Encode(builder);
            builder.p(this.i);
            writer.z(builder.hn());
        }

        /// <summary>
        /// Reads all four header fields in encoding order. A false m on any of them returns the
        /// offset reached so far, and v is applied only after all four succeed.
        /// </summary>
        protected internal override int Decode(byte[] data, int offset) {
            offset = this.Version.ji(data, offset);
            if (!this.Version.m) {
                return (offset);
            }

            offset = this.Algorithm.ji(data, offset);
            if (!this.Algorithm.m) {
                return (offset);
            }

            offset = this.Parameters.ji(data, offset);
            if (!this.Parameters.m) {
                return (offset);
            }
            offset = this.TaggedData.ji(data, offset);
            if (!this.TaggedData.m) {
                return (offset);
            }

            offset = this.v(data, offset);
            return (offset);
        }
    }

    /// <summary>
    /// Versioned record with a content info and an optional trailing Extras block, which is encoded
    /// only when Extras.A() is true.
    /// </summary>
    sealed class AuthenticatedSafe : Asn1Sequence {
        internal Asn1SmallInteger Version = new Asn1SmallInteger();
        internal Asn1ContentInfo Content = new Asn1ContentInfo();
        internal ExplicitContent Extras = new ExplicitContent();

        private bool extrasChecked = false;

        public AuthenticatedSafe() {
            base.i = 48;
        }

        public override void Encode(Asn1Writer writer) {
            Asn1Writer builder = new Asn1Writer();
            this.Version.Encode(builder);
            this.Content.Encode(builder);
            if (this.Extras.A()) {
                this.Extras.Encode(builder);
            }
            builder.p(base.i);
            writer.z(builder.hn());
        }

        protected internal override int Decode(byte[] data, int offset) {

            offset = this.Version.ji(data, offset);
            if (!this.Version.m) {
                return (offset);
            }

            offset = this.Content.ji(data, offset);
            if (!this.Content.m) {
                return (offset);
            }

            // When no bytes remain, Extras gets L(false) without setting extrasChecked, so a later
            // call can still peek. Otherwise CheckExtras decides once per instance.
            if (!extrasChecked) {
                if (offset >= data.Length) {
                    this.Extras.L(false);
                } else {
                    CheckExtras(data, offset);
                }
            }
            if (this.Extras.A()) {
                offset = this.Extras.ji(data, offset);
            }

            offset = this.v(data, offset);
            return (offset);
        }

        /// <summary>
        /// Only a peeked byte of 48 leads to L(true). Other values leave Extras' earlier state
        /// untouched and still mark the check as done.
        /// </summary>
        void CheckExtras(byte[] data, int offset) {
            if (B(data, offset) == 48) {
                this.Extras.L(true);
            }
            this.extrasChecked = true;
        }
    }

    /// <summary>
    /// Content type plus data, followed by an optional element. Decode reads ContentType and Data
    /// first and returns at the first false m.
    /// </summary>
    sealed class ExplicitContent : Asn1Sequence {
        internal Asn1ContentType ContentType = new Asn1ContentType();
        internal Asn1OctetString Data = new Asn1OctetString();
        internal Asn1Element OptionalTag = new Asn1Element();

        private bool optionalTagChecked = false;

        public ExplicitContent() {
            this.i = 48;
        }

        public override void Encode(Asn1Writer writer) {
            Asn1Writer builder = new Asn1Writer();
            this.ContentType.Encode(builder);
            this.Data.Encode(builder);
            if (this.OptionalTag.A()) {
                this.OptionalTag.Encode(builder);
            }
            builder.p(this.i);
            writer.z(builder.hn());
        }

        protected internal override int Decode(byte[] data, int offset) {
            offset = this.ContentType.ji(data, offset);
            if (!this.ContentType.m) {
                return (offset);
            }
            offset = this.Data.ji(data, offset);
            if (!this.Data.m) {
                return (offset);
            }

            // If the data ends right after Data, the offset is returned as is, skipping both the
            // optional element and the final v call.
            if (!optionalTagChecked) {
                if (offset >= data.Length) {
                    return (offset);
                }
                CheckOptionalTag(data, offset);
            }
            if (this.OptionalTag.A()) {
                offset = this.OptionalTag.ji(data, offset);
            }

            offset = this.v(data, offset);
            return (offset);
        }

        /// <summary>
        /// Unlike the other peeks, this one always calls L, with true only when the byte at offset
        /// is 2, so a reused instance with a different byte is not reconsidered because
        /// optionalTagChecked stays set.
        /// </summary>
        void CheckOptionalTag(byte[] data, int offset) {
            this.OptionalTag.L(B(data, offset) == 2);
            this.optionalTagChecked = true;
        }
    }

    /// <summary>
    /// List of Asn1ContentInfo entries. Encoding throws ApiException2 with code 222 on any entry of
    /// another type, and writes entries in list order.
    /// </summary>
    sealed class ContentInfos : Asn1SequenceOf {
        public ContentInfos() {
            this.i = 48;
        }

        public override void Encode(Asn1Writer writer) {
            Asn1Writer builder = new Asn1Writer();
            for (int index = 0; index < this.k.Count; index++) {
                if (!(this.k[index] is Asn1ContentInfo)) throw new ApiException2(222, "Type validation error in ContentInfos.");
                ((Asn1ContentInfo)this.k[index]).Encode(builder);
            }
            builder.p(this.i);
            writer.z(builder.hn());
        }

        protected internal override Asn1Sequence NewElement() {
            return (new Asn1ContentInfo());
        }
    }

    /// <summary>
    /// List of SafeBag entries, with the same type check and error code as the other lists.
    /// NewElement makes a SafeBag for each entry read.
    /// </summary>
    sealed class SafeContents : Asn1SequenceOf {

        public SafeContents() {
            this.i = 48;
        }

        public override void Encode(Asn1Writer writer) {
            Asn1Writer builder = new Asn1Writer();
            for (int index = 0; index < this.k.Count; index++) {
                if (!(this.k[index] is SafeBag)) throw new ApiException2(222, "Type validation error in SafeContents.");
                ((SafeBag)this.k[index]).Encode(builder);
            }
            builder.p(this.i);
            writer.z(builder.hn());
        }

        protected internal override Asn1Sequence NewElement() {
            return (new SafeBag());
        }
    }

    /// <summary>
    /// Bag made of a type OID, a value wrapped by Asn1ExplicitTagged(160), and an optional
    /// attribute set. The OID read first chooses how the value is decoded.
    /// </summary>
    sealed class SafeBag : Asn1Sequence {
        internal BagId ContentType = new BagId();
        internal Asn1ExplicitTagged Content = new Asn1ExplicitTagged(160);
        internal Pkcs12AttributeSet Attributes = new Pkcs12AttributeSet();

        private bool attributesChecked = false;

        public SafeBag() {
            this.i = 48;
        }

        public override void Encode(Asn1Writer writer) {
            Asn1Writer builder = new Asn1Writer();
            this.ContentType.Encode(builder);
            this.Content.Encode(builder);
            // r(49) is applied to Attributes before encoding, and the set is written only when A()
            // is true.
            if (this.Attributes.A()) {
                this.Attributes.r(49);
                this.Attributes.Encode(builder);
            }
            builder.p(this.i);
            writer.z(builder.hn());
        }

        protected internal override int Decode(byte[] data, int offset) {
            offset = this.ContentType.ji(data, offset);
            if (!this.ContentType.m) {
                return (offset);
            }

            // The OID string in ContentType.w picks the object passed to Content.E: shrouded key
            // bag, certificate bag or key bag. For any other OID, Content is not read and decoding
            // goes straight to the attribute check.
            if (this.ContentType.w.Equals("1.2.840.113549.1.12.10.1.2")) {
                offset = this.Content.E(data, offset, new Pkcs8ShroudedKeyBag());
                if (!this.ContentType.m) {
                    return (offset);
                }
            } else if (this.ContentType.w.Equals("1.2.840.113549.1.12.10.1.3")) {
                offset = this.Content.E(data, offset, new CertBag());
                if (!this.ContentType.m) {
                    return (offset);
                }
            } else if (this.ContentType.w.Equals("1.2.840.113549.1.12.10.1.1")) {
                offset = this.Content.E(data, offset, new KeyBag());
                if (!this.ContentType.m) {
                    return (offset);
                }
            }

            // Attributes are looked for only while bytes remain after the value. The one-time peek
            // in CheckAttributes decides whether Attributes' ji is called.
            if (offset < data.Length) {
                if (!attributesChecked) {
                    this.CheckAttributes(data, offset);
                }
                if (this.Attributes.A()) {
                    offset = this.Attributes.ji(data, offset);
                }
            }

            offset = this.v(data, offset);
            return (offset);
        }

        /// <summary>
        /// Calls L(true) when the peeked byte is 49 and L(false) otherwise, then sets
        /// attributesChecked so later Decode calls on this instance reuse the result.
        /// </summary>
        void CheckAttributes(byte[] data, int offset) {
            if (B(data, offset) == 49) {
                this.Attributes.L(true);
            } else {
                this.Attributes.L(false);
            }
            this.attributesChecked = true;
        }

    }

    sealed class BagId : Asn1ObjectIdentifier {
    }

    sealed class Pkcs12Attribute : Asn1Attribute {
    }

    /// <summary>
    /// Attribute set whose own i is 49, unlike the lists above that use 48. Entries must all be
    /// Pkcs12Attribute, otherwise encoding throws ApiException2 with code 222.
    /// </summary>
    sealed class Pkcs12AttributeSet : Asn1SequenceOf {
        public Pkcs12AttributeSet() {
            this.i = 49;
        }

        public override void Encode(Asn1Writer writer) {
            Asn1Writer builder = new Asn1Writer();
            for (int index = 0; index < this.k.Count; index++) {
                if (!(this.k[index] is Pkcs12Attribute)) throw new ApiException2(222, "Type validation error in PKCS12AttrSet.");
                ((Pkcs12Attribute)this.k[index]).Encode(builder);
            }
            builder.p(this.i);
            writer.z(builder.hn());
        }

        protected internal override Asn1Sequence NewElement() {
            return (new Pkcs12Attribute());
        }
    }

    sealed class KeyBag : Asn1PrivateKeyInfo {
    }

    sealed class Pkcs8ShroudedKeyBag : Asn1EncryptedPrivateKeyInfo {
    }

    /// <summary>
    /// Pair of an octet string and a generic element. Both directions handle them in the order
    /// Version, then Payload, with the usual early return on a false m.
    /// </summary>
    sealed class VersionedOctets : Asn1Sequence {
        internal Asn1OctetString Version = new Asn1OctetString();
        internal Asn1Element Payload = new Asn1Element();

        public VersionedOctets() {
            this.i = 48;
        }

        public override void Encode(Asn1Writer writer) {
            Asn1Writer builder = new Asn1Writer();
            this.Version.Encode(builder);
            this.Payload.Encode(builder);
            builder.p(this.i);
            writer.z(builder.hn());
        }

        protected internal override int Decode(byte[] data, int offset) {

            offset = this.Version.ji(data, offset);
            if (!this.Version.m) {
                return (offset);
            }

            offset = this.Payload.ji(data, offset);
            if (!this.Payload.m) {
                return (offset);
            }

            offset = this.v(data, offset);
            return (offset);
        }
    }

    /// <summary>
    /// Certificate bag: a type OID followed by a value wrapped by Asn1ExplicitTagged(160).
    /// </summary>
    sealed class CertBag : Asn1Sequence {
        internal CertBagId CertType = new CertBagId();
        internal Asn1ExplicitTagged Certificate = new Asn1ExplicitTagged(160);

        public CertBag() {
            base.i = 48;
        }

        public override void Encode(Asn1Writer writer) {
            Asn1Writer builder = new Asn1Writer();
            this.CertType.Encode(builder);
            this.Certificate.Encode(builder);
            builder.p(base.i);
            writer.z(builder.hn());
        }

        protected internal override int Decode(byte[] data, int offset) {
            offset = this.CertType.ji(data, offset);
            if (!this.CertType.m) {
                return (offset);
            }

            // The value is decoded into X509CertificateData only when the OID matches this one
            // string. For other OIDs the value is not read, and v runs directly after the OID.
            if (this.CertType.w.Equals("1.2.840.113549.1.9.22.1")) {
                offset = this.Certificate.E(data, offset, new X509CertificateData());
                if (!this.Certificate.m) {
                    return (offset);
                }
            }

            offset = this.v(data, offset);
            return (offset);
        }
    }

    sealed class CertBagId : Asn1ObjectIdentifier {
    }

    sealed class X509CertificateData : Asn1OctetString {
    }

    /// <summary>
    /// Name/value pair with an optional prefix and a separately stored escaped form of the value.
    /// The parameterless constructor sets all four strings to empty, so the getters never return
    /// null in that case.
    /// </summary>
    sealed class XmlAttribute : OAuthConfigBase {
        internal string LocalName;
        internal string Value;
        internal string Prefix;
        internal string EscapedValue;

        /// <summary>
        /// Arguments map in order to LocalName, Value, Prefix and EscapedValue.
        /// </summary>
        public XmlAttribute(string str1, string str2, string str3, string str4) {
            this.LocalName = str1;
            this.Value = str2;
            this.Prefix = str3;
            this.EscapedValue = str4;
        }

        public XmlAttribute() {
            this.LocalName = "";
            this.Value = "";
            this.Prefix = "";
            this.EscapedValue = "";
        }

        public string GetLocalName() {
            return this.LocalName;
        }

        public string GetValue() {
            return this.Value;
        }

        public void SetValue(string str) {
            this.Value = str;
        }

        public string GetPrefix() {
            return this.Prefix;
        }

        public string GetEscapedValue() {
            return this.EscapedValue;
        }

        /// <summary>
        /// A colon after the first character means a qualified name, matched against Prefix + ":" +
        /// LocalName. Otherwise only LocalName is compared and the prefix is ignored. Example:
        /// "x:id" matches Prefix "x" and LocalName "id", while "id" matches that attribute whatever
        /// its prefix.
        /// </summary>
        public bool MatchesName(string str) {
            if (str.IndexOf(":", StringComparison.Ordinal) > 0) {
                return str.Equals(this.Prefix + ":" + this.LocalName);
            }
            return (str.Equals(this.LocalName));
        }

        /// <summary>
        /// A string argument is compared by name via MatchesName. Another XmlAttribute is equal
        /// when Value and LocalName match, ignoring Prefix and EscapedValue. Anything else falls
        /// back to the base comparison.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is string) {
                return (this.MatchesName((string)obj));
            } else if (obj is XmlAttribute) {
                XmlAttribute that = (XmlAttribute)obj;
                return (this.Value.Equals(that.Value) && this.LocalName.Equals(that.LocalName));
            } else {
                return (base.Equals(obj));
            }
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Writes the prefix with a colon when present, then LocalName=quoted EscapedValue. A
        /// single quote is used when EscapedValue contains a double quote after its first
        /// character. Example: Prefix "x", LocalName "id", EscapedValue "a" gives x:id="a".
        /// </summary>
        public override string ToString() {
            StringAccumulator temp = new StringAccumulator();
            if (this.Prefix.Length > 0) {
                temp.aQ(this.Prefix + ":");
            }
            char quote = (this.EscapedValue.IndexOf("\"", StringComparison.Ordinal) > 0 ? '\'' : '\"');
            temp.aQ(this.LocalName + "=" + quote + this.EscapedValue + quote);
            return temp.D();
        }

        /// <summary>
        /// MemberwiseClone copies the four string references into a new instance.
        /// </summary>
        public override object Clone() {
            return (this.MemberwiseClone());
        }
    }

    /// <summary>
    /// Node of an XML tree kept as a doubly linked sibling list, with first and last child pointers
    /// and a running child count. Text and comment nodes are subclasses in the same list, so
    /// childCount and GetChildAt count them too.
    /// </summary>
    class XmlTreeNode : OAuthConfigBase {
        private XmlTreeNode parent;
        private XmlTreeNode previousSibling;
        private XmlTreeNode nextSibling;
        private XmlTreeNode firstChild;
        private XmlTreeNode lastChild;
        internal ResultList Attributes;
        internal ResultList Namespaces;
        /// <summary>
        /// Cached result of GetChildList. Every insert sets it back to null so the next read
        /// rebuilds it.
        /// </summary>
        internal ResultList childrenCache;
        private bool childrenCacheCellsOnly; // the kind of list childrenCache holds
        System.Text.StringBuilder text;
        internal int Index;
        internal int Depth;
        internal int Offset;
        internal int Flags;

        private int childCount;

        private bool isRoot;
        private XmlQualifiedName name;

        /// <summary>
        /// Only this constructor sets isRoot, and it gives the node empty attribute and namespace
        /// lists and an empty qualified name.
        /// </summary>
        public XmlTreeNode() {
            this.Attributes = new ResultList();
            this.Namespaces = new ResultList();
            this.name = new XmlQualifiedName();
            this.isRoot = true;
        }

        /// <summary>
        /// The newsetAttr argument goes into Namespaces and newescSetAttr into Attributes. newdepth
        /// is stored in Offset, and Depth is left at zero.
        /// </summary>
        internal XmlTreeNode(XmlTreeNode newParent, XmlQualifiedName newel, ResultList newsetAttr, ResultList newescSetAttr, int newindex, int newdepth) {
            this.parent = newParent;
            this.name = newel;
            this.isRoot = false;
            this.Namespaces = newsetAttr;
            this.Attributes = newescSetAttr;
            this.Index = newindex;
            this.Offset = newdepth;
        }

        public string GetName() {
            return this.name.t;
        }

        public string GetNamespaceUri() {
            return this.name.w;
        }

        /// <summary>
        /// Builds the path recursively from the top ancestor down, adding "/" and the name at each
        /// level. Example: node "b" whose parentless parent is named "a" yields "/a/b".
        /// </summary>
        public string GetPath() {
            string path = "";
            if (this.parent != null) {
                path = this.parent.GetPath();
            }
            return (path + "/" + this.GetName());
        }

        public XmlTreeNode GetNextSibling() {
            return this.nextSibling;
        }

        public XmlTreeNode GetParent() {
            return this.parent;
        }

        public int GetChildCount() {
            return childCount;
        }

        public ResultList GetChildren() {
            return this.GetChildList(true);
        }

        /// <summary>
        /// Returns the cached list while the requested cellsonly matches the cached kind. Otherwise
        /// it rebuilds the list from firstChild, keeping only IsElement nodes when cellsonly is
        /// true. Asking alternately for both kinds rebuilds every time.
        /// </summary>
        public ResultList GetChildList(bool cellsonly) {
            if (this.childrenCache == null || this.childrenCacheCellsOnly != cellsonly) {
                this.childrenCacheCellsOnly = cellsonly;
                this.childrenCache = new ResultList(this.childCount);
                for (XmlTreeNode child = this.firstChild; child != null; child = child.nextSibling) {
                    if (cellsonly) {
                        if (child.IsElement()) this.childrenCache.Add(child);
                    } else this.childrenCache.Add(child);
                }
            }
            return (this.childrenCache);
        }

        /// <summary>
        /// Searches this node's Attributes, cast to NamespaceNode, for an entry whose prefix or URI
        /// equals the argument and returns that entry's URI. Failing that, it repeats the search in
        /// each ancestor in turn and returns "" once the top is reached without a match.
        /// </summary>
        public string GetAttributeValue(string uri) {
            for (int idx = 0; idx < this.Attributes.Count; ++idx) {
                NamespaceNode ns = (NamespaceNode)this.Attributes[idx];
                if (ns.GetPrefix().Equals(uri) || ns.GetUri().Equals(uri)) return ns.GetUri();
            }
            if (this.parent != null) {
                return (this.parent.GetAttributeValue(uri));
            }
            return ("");
        }

        /// <summary>
        /// Resolves one step taken from path.D() and recurses on the result while path.T() is true.
        /// A null result at any step ends the walk with null. The fixed tokens ".", "..", "next()",
        /// "prev()", "last()" and "child::*[1]" and their aliases move along the links directly
        /// without matching names.
        /// </summary>
        public XmlTreeNode SelectStep(LineReader path, bool cellPathonly, bool isxml, bool cellsonly) {
            XmlTreeNode template = null;
            string u = path.D();
            if (u.Equals(".")) {
                template = this;
            } else if (u.Equals("..") || u.Equals("Parent::") || u.Equals("++")) {
                template = this.parent;
            } else if (u.Equals("next()") || u.Equals("following-sibling::*[1]")) {
                template = this.nextSibling;
            } else if (u.Equals("prev()") || u.Equals("preceding-sibling::*[1]")) {
                template = this.previousSibling;
            } else if (u.Equals("last()")) {
                // "last()" as a whole step walks this node's own following siblings to the last
                // one, rather than looking at children.
                template = this;
                while (template.nextSibling != null) {
                    template = template.nextSibling;
                }
            } else if (u.Equals("child::*[1]") || u.Equals("--")) {
                template = this.firstChild;
            } else {
                int start = 0;
                int end = 0;
                string predicate = "";
                // A step with '[' is split into a name part and a predicate. Both pieces come from
                // Base64Utility.cc at the positions of '[' and the following ']', and are trimmed.
                if ((start = u.IndexOf("[", StringComparison.Ordinal)) > -1) {
                    end = u.IndexOf("]", start, StringComparison.Ordinal);
                    predicate = Base64Utility.cc(u, start + 1, end).Trim();
                    u = Base64Utility.cc(u, 0, start).Trim();
                }
                // For XML, a prefixed name has its prefix replaced by the URI found through
                // GetAttributeValue, with a '/' added between. Example: "ns:item" with ns bound to
                // "urn:a" becomes "urn:a/item". An unbound prefix makes the step return null.
                if (isxml && ((start = u.IndexOf(":", StringComparison.Ordinal)) != -1)) {
                    string uri = this.GetAttributeValue(Base64Utility.cc(u, 0, start).Trim());
                    if (uri.Length == 0) {
                        return null;
                    }
                    if (!uri.EndsWith("/", StringComparison.Ordinal)) {
                        uri = uri + "/";
                    }
                    u = uri + Base64Utility.cN(u, (start + 1)).Trim();
                }
                // In cellPathonly mode the step tests this node itself rather than its children,
                // so a name mismatch fails at once.
                if (cellPathonly && u.Length > 0 && !this.MatchesName(u)) {
                    return null;
                }
                // Predicates are evaluated only when this node has children, or in cellPathonly
                // mode. A predicate on a childless node in normal mode falls through with template
                // still null.
                if (predicate.Length > 0 && (this.firstChild != null || cellPathonly)) {
                    if (IsNumeric(predicate)) {
                        start = ParseNumber(predicate);
                        if (this.firstChild == null && cellPathonly) {
                            if (start != 1) {
                                return null;
                            }
                        } else {
                            // The range check uses childCount, which includes text and comment
                            // nodes, so an index can pass here and still exceed the filtered list.
                            // That case is caught by the children.Count test below.
                            if ((start < 1) || (start > this.childCount)) {
                                return null;
                            }
                            if (!cellPathonly) {
                                if (u.Length == 0) {
                                    ResultList children = this.GetChildList(cellsonly);
                                    template = start > children.Count ? null : (XmlTreeNode)children[(start - 1)];
                                } else {
                                    // Counts matches until the count reaches zero. Example:
                                    // "item[2]" over children a, item, b, item drops the count
                                    // from 2 to 1 at the first item and from 1 to 0 at the second,
                                    // which is returned. Non-elements are skipped only when
                                    // cellsonly is set.
                                    template = this.firstChild;
                                    while (template != null) {
                                        if (cellsonly && !template.IsElement()) {
                                            template = template.nextSibling;
                                        } else {
                                            if (template.MatchesName(u)) {
                                                start--;
                                            }
                                            if (start == 0) {
                                                break;
                                            }
                                            template = template.nextSibling;
                                        }
                                    }
                                }
                            } else if (start != 1) {
                                return null;
                            }
                        }
                    } else if (predicate.StartsWith("@", StringComparison.Ordinal)) {
                        string attrName = "";
                        string attrValue = "";
                        // The name runs from after '@' to the first '=', which must sit past index
                        // 1. Repeated quote characters are stripped from both ends of the value
                        // when the last character is a quote. Example: "@id='x'" gives name "id"
                        // and value "x". A bare "@id" gives an empty value.
                        if ((start = predicate.IndexOf("=", 1, StringComparison.Ordinal)) > 1) {
                            attrName = Base64Utility.cc(predicate, 1, start).Trim();
                            start++;
                            end = (predicate.Length - 1);
                            char quote = predicate[end];
                            if (quote == '\"' || quote == '\'') {
                                while (predicate[start] == quote) {
                                    start++;
                                }
                            }
                            quote = predicate[end];
                            if (quote == '\"' || quote == '\'') {
                                while (predicate[end] == quote) {
                                    end--;
                                }
                            }
                            attrValue = Base64Utility.cc(predicate, start, (end + 1)).Trim();
                        } else {
                            attrName = Base64Utility.cN(predicate, 1).Trim();
                        }
                        if (!cellPathonly) {
                            template = this.firstChild;
                            while (template != null) {
                                // Picks the first child that matches the name and has the
                                // attribute with that escaped value. In cellPathonly mode this
                                // node itself must carry the attribute.
                                if (template.MatchesName(u) && template.HasAttributeValue(attrName, attrValue)) {
                                    break;
                                }
                                template = template.nextSibling;
                            }
                        } else {
                            if (!this.HasAttributeValue(attrName, attrValue)) {
                                return null;
                            }
                        }
                    } else if (predicate.StartsWith("last()", StringComparison.Ordinal)) {
                        // Counts back from lastChild over name matches. "last()" takes the last
                        // match, and "last()-1" skips one and takes the one before it. A
                        // non-numeric offset after '-' returns null. This walk does not skip
                        // non-element nodes.
                        end = 0;
                        if ((start = predicate.IndexOf("-", StringComparison.Ordinal)) > -1) {
                            string num = Base64Utility.cN(predicate, (start + 1)).Trim();
                            if (IsNumeric(num)) {
                                end = ParseNumber(num);
                            } else {
                                return null;
                            }
                        }
                        template = this.lastChild;
                        while (template != null) {
                            if (template.MatchesName(u)) {
                                if (end == 0) {
                                    break;
                                }
                                end--;
                            }
                            template = template.previousSibling;
                        }
                    } else {
                        return null;
                    }

                } else if (!cellPathonly) {
                    // With no predicate, the first child whose name matches is taken, or null if
                    // none does.
                    template = this.firstChild;
                    while (template != null) {
                        if (template.MatchesName(u)) {
                            break;
                        }
                        template = template.nextSibling;
                    }
                }
            }

            // After the checks pass, a cellPathonly step always resolves to this node. The
            // recursion then passes false for cellPathonly, so only the first step tests the node
            // itself.
            if (cellPathonly) {
                template = this;
            }
            if (path.T() && template != null) {
                return (template.SelectStep(path, false, isxml, cellsonly));
            }
            return (template);
        }

        /// <summary>
        /// An empty name or "*" matches any node. Other names are compared through the qualified
        /// name's J method.
        /// </summary>
        public bool MatchesName(string tagnameAttribute) {
            if (tagnameAttribute.Length == 0 || tagnameAttribute.Equals("*")) {
                return true;
            }

            return (this.name.J(tagnameAttribute));
        }

        /// <summary>
        /// Returns true for an empty string, since no character fails the check. Callers here only
        /// pass non-empty text.
        /// </summary>
        private static bool IsNumeric(string str) {
            for (int idx = 0; idx < str.Length; ++idx) {
                if (!char.IsDigit(str[idx])) {
                    return (false);
                }
            }
            return (true);
        }

        /// <summary>
        /// Builds the value digit by digit from the left. Example: "12" gives 0*10+1 = 1, then
        /// 1*10+2 = 12. Callers validate with IsNumeric first.
        /// </summary>
        private static int ParseNumber(string str) {
            int result = 0;
            for (int idx = 0; idx < str.Length; ++idx) {
                result = (result * 10) + (str[idx] - '0');
            }
            return (result);
        }

        /// <summary>
        /// An optional "prefix:" in the name limits the search to entries of Namespaces with that
        /// prefix. The value is compared with the entry's escaped value, not the plain value.
        /// </summary>
        public bool HasAttributeValue(string name, string value) {
            string prefix = "";
            int colon = name.IndexOf(":", StringComparison.Ordinal);
            if (colon >= 0) {
                prefix = Base64Utility.cc(name, 0, colon);
                name = Base64Utility.cN(name, colon + 1);
            }
            for (int idx = 0; idx < this.Namespaces.Count; idx++) {
                XmlAttribute attr = (XmlAttribute)this.Namespaces[idx];
                if (prefix.Length > 0 && !attr.GetPrefix().Equals(prefix)) continue;
                if (attr.GetLocalName().Equals(name) && attr.GetEscapedValue().Equals(value)) return true;
            }
            return false;
        }

        /// <summary>
        /// Links newsibling directly after this node and takes on this node's parent. The parent's
        /// count and lastChild are updated, and both caches are cleared. Without a parent, only the
        /// sibling links change.
        /// </summary>
        public void InsertAfter(XmlTreeNode newsibling) {
            newsibling.parent = this.parent;
            newsibling.nextSibling = this.nextSibling;
            newsibling.previousSibling = this;
            this.nextSibling = newsibling;
            if (newsibling.nextSibling != null) {
                newsibling.nextSibling.previousSibling = newsibling;
            }
            if (this.parent != null) {
                parent.childCount += 1;
                if (parent.lastChild == this) {
                    parent.lastChild = newsibling;
                }
                parent.childrenCache = null;
            }
            this.childrenCache = null;
        }

        /// <summary>
        /// Sets the parent first because PrependChild, reached when the list is empty, does not set
        /// it.
        /// </summary>
        public void AppendChild(XmlTreeNode newchild) {
            newchild.parent = (this);
            InsertChildAfter(this.lastChild, newchild);
        }

        /// <summary>
        /// childCount is increased before either branch, so an insert into an empty list is counted
        /// once, in this method rather than in PrependChild. When after is the current last child,
        /// lastChild moves to the new node.
        /// </summary>
        void InsertChildAfter(XmlTreeNode after, XmlTreeNode newchild) {
            childCount += 1;
            if (this.firstChild != null && this.lastChild != null && after != null) {
                XmlTreeNode next = after.nextSibling;
                after.nextSibling = newchild;
                newchild.previousSibling = after;
                newchild.nextSibling = next;
                if (next == null) {
                    this.lastChild = newchild;
                }
                childrenCache = null;
            } else {
                this.PrependChild(newchild);
            }
        }

        /// <summary>
        /// With no children the node becomes both first and last, with both sibling links cleared.
        /// Otherwise it is put in front of the old first child, and lastChild is unchanged.
        /// </summary>
        private void PrependChild(XmlTreeNode newchild) {
            XmlTreeNode first = this.firstChild;
            if (first == null) {
                this.lastChild = this.firstChild = newchild;
                newchild.nextSibling = null;
                newchild.previousSibling = null;
            } else {
                newchild.nextSibling = this.firstChild;
                this.firstChild.previousSibling = newchild;
                this.firstChild = newchild;
            }
            childrenCache = null;
        }

        /// <summary>
        /// Linear scan that returns the first child of any kind accepted by MatchesName, so "" or
        /// "*" returns firstChild.
        /// </summary>
        public XmlTreeNode FindChild(string cellPath) {
            for (XmlTreeNode child = firstChild; child != null; child = child.nextSibling) {
                if (child.MatchesName(cellPath)) return child;
            }
            return null;
        }

        /// <summary>
        /// Steps idx times along the sibling links, counting text and comment nodes. It returns
        /// null when the list runs out, and returns firstChild for zero or negative idx.
        /// </summary>
        public XmlTreeNode GetChildAt(int idx) {
            XmlTreeNode node = this.firstChild;
            while (idx-- > 0 && node != null) {
                node = node.nextSibling;
            }
            return (node);
        }

        public string GetText() {
            return this.text == null ? "" : this.text.ToString();
        }

        /// <summary>
        /// Null or empty input drops the buffer, so GetText then returns "". Otherwise the existing
        /// buffer is cleared and reused rather than replaced.
        /// </summary>
        public void SetText(string newtxt) {
            if (newtxt == null || newtxt.Length == 0) {
                this.text = null;
            } else {
                if (this.text == null) {
                    this.text = new System.Text.StringBuilder();
                } else {
                    this.text.Length = 0;
                }
                this.text.Append(newtxt);
            }
        }

        public void AppendText(string newchars) {
            if (this.text == null) {
                this.text = new System.Text.StringBuilder();
            }
            this.text.Append(newchars);
        }

        /// <summary>
        /// MemberwiseClone copies the link fields and list references, so the clone points at the
        /// same parent, siblings, children and attribute lists.
        /// </summary>
        public override object Clone() {
            return this.MemberwiseClone();
        }

        public virtual bool IsText() {
            return (false);
        }

        public virtual bool IsComment() {
            return (false);
        }

        public virtual bool IsElement() {
            return (true);
        }
    }

    /// <summary>
    /// Leaf holding text in its own Text field rather than in the inherited buffer. It passes an
    /// empty qualified name and null attribute lists to the base. Returning false from IsElement
    /// keeps it out of GetChildren.
    /// </summary>
    sealed class TextNode2 : XmlTreeNode {
        public string Text;

        internal TextNode2(XmlTreeNode prelate, string text, int index, int depth) : base(prelate, new XmlQualifiedName(), null, null, index, depth) {
            this.Text = text;
        }

        public override bool IsText() {
            return (true);
        }

        public override bool IsElement() {
            return (false);
        }
    }

    /// <summary>
    /// Leaf holding comment text, built like TextNode2 with an empty name and null lists. It is
    /// excluded from element-only child lists.
    /// </summary>
    sealed class CommentNode2 : XmlTreeNode {
        public string Comment;

        internal CommentNode2(XmlTreeNode lg, string datastring, int index, int depth) : base(lg, new XmlQualifiedName(), null, null, index, depth) {
            Comment = datastring;
        }

        public override bool IsComment() {
            return (true);
        }

        public override bool IsElement() {
            return (false);
        }
    }

    /// <summary>
    /// URI and prefix pair with a local flag that only SetLocal changes. The parameterless form
    /// uses empty strings for both.
    /// </summary>
    sealed class NamespaceNode : OAuthConfigBase {
        private string uri;
        private string prefix;
        private bool isLocal;

        public NamespaceNode() : this("", "") {
        }

        public NamespaceNode(string uri, string prefix) {
            this.uri = uri;
            this.prefix = prefix;
        }

        public string GetUri() {
            return this.uri;
        }

        public string GetPrefix() {
            return this.prefix;
        }

        public bool IsLocal() {
            return this.isLocal;
        }

        public void SetLocal(bool local) {
            this.isLocal = local;
        }

        /// <summary>
        /// For strings, both branches come down to comparing the string with the URI, because the
        /// same prefix is added to each side. Other objects use the base comparison.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is string) {
                string str = (string)obj;
                if (str.IndexOf(":", StringComparison.Ordinal) > 0) {
                    return ((this.prefix + ":" + str).Equals(this.prefix + ":" + this.uri));
                }
                return (str.Equals(this.uri));
            } else {
                return (base.Equals(obj));
            }
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Writes ":prefix" unless the prefix is "xmlns", then ="uri". Example: prefix "p" with uri
        /// "urn:a" gives :p="urn:a", and prefix "xmlns" gives ="urn:a".
        /// </summary>
        public override string ToString() {
            StringAccumulator temp = new StringAccumulator();
            temp.aQ("");
            if (!this.prefix.Equals("xmlns")) {
                temp.aQ(":" + this.prefix);
            }
            temp.aQ("=\"" + this.uri + "\"");
            return temp.D();
        }

        public override object Clone() {
            return (this.MemberwiseClone());
        }

        /// <summary>
        /// Compares this node's URI with ns through Base64Utility.cp and returns its result.
        /// </summary>
        public bool UriEquals(string ns) {
            return Base64Utility.cp(this.uri, ns);
        }
    }
}
