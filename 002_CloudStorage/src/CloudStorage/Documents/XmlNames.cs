using System;
using System.Text.RegularExpressions;

namespace CloudStorage
{
    /// <summary>Root of the XML tree nodes (DocumentNode, NodeAttribute): a cloneable object.</summary>
    public abstract class NodeBase : ICloneable
    {
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>
    /// An element name of the XML tree (DocumentNode): Prefix and LocalName split at the first ':', W the
    /// namespace URI it resolves to (empty when not resolved), u the local name.
    /// </summary>
    public class QualifiedName
    {
        public string Prefix = "", LocalName = "", W = "";

        public QualifiedName() { }
        public QualifiedName(string name)
        {
            name = name ?? "";
            int colon = name.IndexOf(':');
            Prefix = colon > 0 ? name.Substring(0, colon) : "";
            LocalName = colon > 0 ? name.Substring(colon + 1) : name;
        }

        public string u => LocalName;

        /// <summary>A path step matches by local name, or by "prefix:name" when the step has a prefix.</summary>
        public bool Matches(string step)
        {
            if (step == null) return false;
            if (step.IndexOf(':') > 0) return step == (Prefix.Length > 0 ? Prefix + ":" + LocalName : LocalName);
            return step == LocalName;
        }
    }

    /// <summary>The same element name under the StringHelper engines' names: t the local name, w the namespace URI, J the step match.</summary>
    public class XmlQualifiedName : QualifiedName
    {
        public string t => LocalName;
        public string w => W;
        public bool J(string step) => Matches(step);
    }

    /// <summary>An attribute (or pseudo-attribute) read from a tag: name, prefix, namespace URI and value.</summary>
    public class NamespaceDeclaration
    {
        private readonly string name, prefix, namespaceUri, value;

        public NamespaceDeclaration(string name, string prefix, string namespaceUri, string value)
        {
            this.name = name ?? "";
            this.prefix = prefix ?? "";
            this.namespaceUri = namespaceUri ?? "";
            this.value = value ?? "";
        }

        public string GetName() => name;
        public string GetPrefix() => prefix;
        public string GetValue() => value;
    }

    /// <summary>
    /// Walks the matches of a pattern over a text (the name="value" pairs of a declaration):
    /// k() whether there is a match, E(n) the text of group n, B() moves to the next match.
    /// </summary>
    public class AttributeEnumerator
    {
        private Match match;

        public AttributeEnumerator(Match match) { this.match = match; }

        public bool k() => match.Success;
        public string E(int group) => match.Groups[group].Value;
        public bool B()
        {
            match = match.NextMatch();
            return match.Success;
        }
    }
}
