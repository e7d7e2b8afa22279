using System.Collections;
using System.Collections.Generic;
using global::CloudStorage;

namespace nsoftware.async.CloudStorage
{
    /// <summary>
    /// A public view of one of the engine's lists, built as new XList(engineList, readOnly): reads
    /// go through to the engine list; a list that is not read-only (Metadata, QueryParams, the
    /// objects GoogleStorage composes) also takes Add/Clear/RemoveAt.
    /// </summary>
    public abstract class EngineListView<T> : IEnumerable<T>
    {
        /// <summary>
        /// The engine's own list, not a copy: changes made here show in the engine and engine
        /// changes show here, so Count and reads are always current.
        /// </summary>
        internal readonly ArrayList list;
        readonly bool readOnly;

        internal EngineListView(ArrayList list, bool readOnly) { this.list = list; this.readOnly = readOnly; }

        internal abstract T Wrap(object entry);
        internal abstract object Unwrap(T item);

        public int Count => list.Count;
        /// <summary>
        /// Each read builds a new wrapper over the stored entry, so two reads of one index give
        /// different objects with the same data; compare by value, not by reference.
        /// </summary>
        public T this[int index] => Wrap(list[index]);
        /// <summary>
        /// The read-only check runs before the list is touched, so a refused call leaves it
        /// unchanged. Unwrap stores the item's own entry, which the caller's object then shares. A
        /// null item throws NullReferenceException in Unwrap.
        /// </summary>
        public void Add(T item) { Writable(); list.Add(Unwrap(item)); }
        public void RemoveAt(int index) { Writable(); list.RemoveAt(index); }
        public void Clear() { Writable(); list.Clear(); }
        void Writable() { if (readOnly) throw new System.NotSupportedException("The list is read-only."); }

        /// <summary>
        /// Indexes the live list on each step instead of using ArrayList's enumerator, so changing
        /// the list mid-loop throws nothing. A RemoveAt during the loop can make it skip the next
        /// item.
        /// </summary>
        public IEnumerator<T> GetEnumerator() { for (int i = 0; i < list.Count; i++) yield return Wrap(list[i]); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class S3Bucket
    {
        internal readonly S3BucketEntry entry;
        internal S3Bucket(S3BucketEntry entry) { this.entry = entry; }
        public string Name => entry.name;
        public string CreationDate => entry.creationDate;
    }

    public class S3Object
    {
        internal readonly S3ObjectEntry entry;
        internal S3Object(S3ObjectEntry entry) { this.entry = entry; }
        /// <summary>An object named for a request that takes a list of objects (GoogleStorage's ComposeObjects).</summary>
        public S3Object(string name) { entry = new S3ObjectEntry { name = name ?? "" }; }
        public string Name => entry.name;
        public long Size => entry.size;
        public string LastModified => entry.lastModified;
        public string ETag => entry.eTag;
        public string OwnerId => entry.ownerId;
        public string OwnerName => entry.ownerName;
        public string UploadId => entry.uploadId;
        public string VersionId => entry.versionId;
        public bool LatestVersion => entry.latestVersion;
        public bool Deleted => entry.deleted;
    }

    public class S3Part
    {
        internal readonly S3PartEntry entry;
        internal S3Part(S3PartEntry entry) { this.entry = entry; }
        public int PartNumber => entry.partNumber;
        public long Size => entry.size;
        public string LastModified => entry.lastModified;
        public string ETag => entry.eTag;
    }

    /// <summary>A name and a value (metadata item, query parameter, header).</summary>
    public class S3Metadata
    {
        internal readonly NameValuePair pair;
        internal S3Metadata(NameValuePair pair) { this.pair = pair; }
        public S3Metadata(string name, string value) { pair = new NameValuePair(name, value); }
        public string Name => pair.F();
        public string Value => pair.E();
    }

    public class QueryParam
    {
        internal readonly NameValuePair pair;
        internal QueryParam(NameValuePair pair) { this.pair = pair; }
        public QueryParam(string name, string value) { pair = new NameValuePair(name, value); }
        public string Name => pair.F();
        public string Value => pair.E();
    }

    public class Header
    {
        internal readonly NameValuePair pair;
        internal Header(NameValuePair pair) { this.pair = pair; }
        public string Field => pair.F();
        public string Value => pair.E();
    }

    public class S3BucketList : EngineListView<S3Bucket>
    {
        internal S3BucketList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        /// <summary>
        /// Every element of the engine list must be an S3BucketEntry; anything else throws
        /// InvalidCastException here on read.
        /// </summary>
        internal override S3Bucket Wrap(object entry) => new S3Bucket((S3BucketEntry)entry);
        internal override object Unwrap(S3Bucket item) => item.entry;
    }

    public class S3ObjectList : EngineListView<S3Object>
    {
        internal S3ObjectList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override S3Object Wrap(object entry) => new S3Object((S3ObjectEntry)entry);
        internal override object Unwrap(S3Object item) => item.entry;
    }

    public class S3PartList : EngineListView<S3Part>
    {
        internal S3PartList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override S3Part Wrap(object entry) => new S3Part((S3PartEntry)entry);
        internal override object Unwrap(S3Part item) => item.entry;
    }

    public class S3MetadataList : EngineListView<S3Metadata>
    {
        internal S3MetadataList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override S3Metadata Wrap(object entry) => new S3Metadata((NameValuePair)entry);
        internal override object Unwrap(S3Metadata item) => item.pair;
    }

    public class S3QueryParamList : EngineListView<QueryParam>
    {
        internal S3QueryParamList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override QueryParam Wrap(object entry) => new QueryParam((NameValuePair)entry);
        internal override object Unwrap(QueryParam item) => item.pair;
    }

    public class QueryParamList : EngineListView<QueryParam>
    {
        internal QueryParamList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override QueryParam Wrap(object entry) => new QueryParam((NameValuePair)entry);
        internal override object Unwrap(QueryParam item) => item.pair;
    }

    public class HeaderList : EngineListView<Header>
    {
        internal HeaderList(ArrayList list, bool readOnly) : base(list, readOnly) { }
        internal override Header Wrap(object entry) => new Header((NameValuePair)entry);
        internal override object Unwrap(Header item) => item.pair;
    }
}
