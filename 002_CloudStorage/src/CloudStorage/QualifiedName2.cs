/*
 * Holds a name with an optional prefix and namespace plus an attribute list, formats it as
 * "prefix:local", and adds or finds attributes by prefix.
 */
namespace CloudStorage {
	sealed class QualifiedName2{ public string LocalName, Prefix, NamespaceUri; public bool IsEmpty;
		/// <summary>
		/// Empty strings, not nulls, let ToQualifiedString read Prefix.Length without failing.
		/// </summary>
		public QualifiedName2() : this("","","") {}
		public NameValueList Attributes = new NameValueList();
		public QualifiedName2(string prefix, string localName, string namespaceUri) { LocalName=localName; NamespaceUri=namespaceUri; Prefix=prefix; }
		public string ToQualifiedString() { if(Prefix.Length>0) { return Prefix +":"+ LocalName; } else return LocalName; }
		public NodeAttribute AddAttribute(string prefix, string value) { NodeAttribute attribute = new NodeAttribute(value,prefix); Attributes.Add(attribute); return attribute; }
		/// <summary>
		/// Scans from the end, so the most recently added attribute with that prefix wins, and it
		/// returns null when none matches.
		/// </summary>
		public NodeAttribute FindAttribute(string prefix) { for(int index = Attributes.Count-1;!(index < 0);index--) { NodeAttribute attribute = (NodeAttribute)Attributes[index];if(attribute.GetPrefix().Equals(prefix)) { return attribute; } } return null; }
	}
}
