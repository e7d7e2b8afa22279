using System;

namespace CloudStorage
{
    /// <summary>Root of OAuth2Config and of the StringHelper engines' XML tree nodes (XmlTreeNode, XmlAttribute, NamespaceNode): a cloneable object.</summary>
    public abstract class OAuthConfigBase : ICloneable
    {
        public virtual object Clone() => MemberwiseClone();
    }
}
