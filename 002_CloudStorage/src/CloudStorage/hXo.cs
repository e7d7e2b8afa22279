/*
 * Models a parsed XML-like document as a tree of nodes, plus a small path evaluator that walks it.
 * Each DocumentNode is linked to its parent, to its previous and next siblings, and to its first
 * and last child, and it keeps a count of its children. AppendChild, InsertAfter and RemoveChild
 * keep those links and the count in step, and they drop the cached child list so that it is
 * rebuilt on the next read. SelectNode takes one step at a time from a HeaderReader and recurses
 * into the node it picks until the path runs out. TextNode and CommentNode reuse the tree links
 * but report that they are not elements, and NodeAttribute holds a prefix and value pair.
 */
namespace CloudStorage
{
	using System;

	internal class DocumentNode : NodeBase
	{
		private DocumentNode       parent; // The xml parent element (if any)
		private DocumentNode       previousSibling;   // Prev sibling element.
		private DocumentNode       nextSibling;   // next sibling element.
		private DocumentNode       firstChild; // child element..
		private DocumentNode       lastChild;  // Last child element.
		internal NameValueList      Attributes;
		internal NameValueList      Namespaces;
		/// <summary>
		/// Lazily built list of children handed back by GetChildren; every mutation that changes
		/// the child list sets it back to null.
		/// </summary>
		internal NameValueList      childCache;
		/// <summary>
		/// Records whether childCache holds only element children or all children, so that a
		/// request for the other kind rebuilds the list.
		/// </summary>
		private bool      childCacheElementsOnly; // the kind of list childCache holds
		private System.Text.StringBuilder text;
		internal int      LineNumber;
		internal int      Depth;
		internal int      LinePosition;
		internal int      Offset;
		/// <summary>
		/// Counts every child, including text and comment nodes, and is kept in step by the insert
		/// and remove methods.
		/// </summary>
		private int       childCount;
		private bool      isRoot;      // Indicates that this is the root element..
		private QualifiedName qualifiedName;    // The element type pointer.

		/// <summary>
		/// Builds a root node with empty attribute and namespace lists and no parent.
		/// </summary>
		public DocumentNode()
		{
			Attributes = new NameValueList();
			Namespaces = new NameValueList();
			qualifiedName = new QualifiedName();
			isRoot = true;
		}

		/// <summary>
		/// Only records the parent; the node is not linked into the parent's child list until
		/// AppendChild or InsertAfter is called.
		/// </summary>
		internal DocumentNode(DocumentNode parent, QualifiedName name, NameValueList namespaces, NameValueList attributes, int lineNumber, int linePosition)
		{
			this.parent = parent;
			qualifiedName = name;
			isRoot = false;
			Namespaces = namespaces;
			Attributes = attributes;
			LineNumber = lineNumber;
			LinePosition = linePosition;
		}

		public string GetLocalName()
		{
			return qualifiedName.LocalName;
		}

		public string GetPrefix()
		{
			return qualifiedName.Prefix;
		}

		/// <summary>
		/// Builds the path by recursing up to the root, so a node "b" under a parentless "a" gives
		/// "/a/b".
		/// </summary>
		public string GetPath()
		{
			string path = "";
			if (parent != null)
			{
				path = parent.GetPath();
			}
			return path + "/" + GetLocalName();
		}

		public DocumentNode GetFirstChild()
		{
			return firstChild;
		}

		public DocumentNode GetNextSibling()
		{
			return this.nextSibling;
		}

		public DocumentNode GetParent()
		{
			return parent;
		}

		public int GetChildCount()
		{
			return childCount;
		}

		public NameValueList GetElements()
		{
			return GetChildren(true);
		}

		/// <summary>
		/// Returns the shared cached list, so repeated calls of the same kind return the same
		/// instance until the tree changes.
		/// </summary>
		public NameValueList GetChildren(bool elementsOnly)
		{
			if (childCache == null || childCacheElementsOnly != elementsOnly)
			{
				childCacheElementsOnly = elementsOnly;
				childCache = new NameValueList(childCount);
				for (DocumentNode child = firstChild; child != null; child = child.nextSibling)
				{
					if (elementsOnly)
					{
						if (child.IsElement())
							childCache.Add(child);
					}
					else
						childCache.Add(child);
				}
			}
			return childCache;
		}

		/// <summary>
		/// Scans this node's attributes for one whose prefix or value equals the argument and
		/// returns its value; otherwise it asks the parent, and at the root it returns "".
		/// </summary>
		public string LookupNamespace(string prefix)
		{
			for (int i = 0; i < Attributes.Count; i++)
			{
				NodeAttribute attribute = ((NodeAttribute)(Attributes[i]));
				if (attribute.GetPrefix().Equals(prefix) || attribute.GetValue().Equals(prefix))
					return attribute.GetValue();
			}
			return (parent != null) ? parent.LookupNamespace(prefix) : "";
		}

		/// <summary>
		/// Consumes the next step of the path. With matchSelf set, the step and its predicate only
		/// test this node, and a match yields this node. Later steps always run with matchSelf
		/// false, against the chosen node's children.
		/// </summary>
		public DocumentNode SelectNode(HeaderReader path, bool matchSelf, bool resolveNamespaces, bool elementsOnly)
		{
			DocumentNode result = null;
			// When exec path specifies something to be done to this element.

			string step = path.NextStep();
			if (step.Equals("."))
			{
				result = this;
			}
			else if (step.Equals("..") || step.Equals("Parent::") || step.Equals("++"))
			{
				result = parent;
			}
			else if (step.Equals("next()") || step.Equals("following-sibling::*[1]"))
			{
				result = this.nextSibling;
			}
			else if (step.Equals("prev()") || step.Equals("preceding-sibling::*[1]"))
			{
				result = previousSibling;
			}
			else if (step.Equals("last()"))
			{
				result = this;
				while (result.nextSibling != null)
				{
					result = result.nextSibling;
				}
			}
			else if (step.Equals("child::*[1]") || step.Equals("--"))
			{
				result = firstChild;
			}
			else
			{
				int index = 0;
				int endIndex = 0;
				string predicate = "";

				// Splits a step such as "item[2]" into the name "item" and the predicate "2".
				if ((index = step.IndexOf("[", StringComparison.Ordinal)) > -1)
				{
					endIndex = step.IndexOf("]", index, StringComparison.Ordinal);
					predicate = ByteSegmentFactory.SubstringRange(step, index + 1, endIndex).Trim();
					step = ByteSegmentFactory.SubstringRange(step, 0, index).Trim();
				}
				// Replaces the prefix with the namespace URI plus a trailing "/", so "p:item"
				// whose prefix maps to "urn:x" becomes "urn:x/item"; an unknown prefix ends the
				// search with null.
				if (resolveNamespaces && (index = step.IndexOf(":", StringComparison.Ordinal)) > -1)
				{
					string namespaceUri = LookupNamespace(ByteSegmentFactory.SubstringRange(step, 0, index).Trim());
					if (namespaceUri.Length == 0)
					{
						return null;
					}
					if (!namespaceUri.EndsWith("/", StringComparison.Ordinal))
					{
						namespaceUri += "/";
					}
					step = namespaceUri + ByteSegmentFactory.SubstringFrom(step, index + 1).Trim();
				}
				if (matchSelf && step.Length > 0 && !MatchesName(step))
				{
					return null;
				}
				// Predicates are evaluated only when there are children to search or this node is
				// being tested itself.
				if (predicate.Length > 0 && (firstChild != null | matchSelf))
				{
					// [number]
					if (IsNumber(predicate))
					{
						index = ParseNumber(predicate);

						// A childless node tested against itself passes only the predicate [1].
						if (firstChild == null & matchSelf)
						{
							// empty output
							if (index != 1)
								return null;
						}
						else
						{
							// The range check uses the count of all children, including
							// non-elements, before any filtering.
							if (index < 1 || index > childCount)
							{
								return null;
							}
							if (!matchSelf)
							{
								// A bare predicate such as "[3]" indexes the child list directly,
								// and it is one-based, so 3 picks the element at position 2.
								if (step.Length == 0)
								{
									NameValueList children = GetChildren(elementsOnly);
									result = index > children.Count ? null : (DocumentNode)children[index - 1];
								}
								else
								{
									// A named predicate counts matching children: for "item[2]"
									// the index drops to 0 at the second "item" child, and the
									// loop stops there; with no such child, result ends as null.
									result = firstChild;
									while (result != null)
									{
										if (elementsOnly && !result.IsElement())
										{
											result = result.nextSibling;
										}
										else
										{
											if (result.MatchesName(step))
											{
												index--;
											}
											if (index == 0)
											{
												break;
											}
											result = result.nextSibling;
										}
									}
								}
							}
							// presence
							else if (index != 1)
							{
								return null;
							}
						}
					}
					// [@key = 'value']
					else if (predicate.StartsWith("@", StringComparison.Ordinal))
					{
						string attributeName = "";
						string attributeValue = "";
						if ((index = predicate.IndexOf("=", 1, StringComparison.Ordinal)) > 1)
						{
							attributeName = ByteSegmentFactory.SubstringRange(predicate, 1, index).Trim();
							index++;
							endIndex = predicate.Length - 1;
							char quote = predicate[endIndex];
							if (quote == '\"' || quote == '\'')
							{
								while (predicate[index] == quote)
								{
									index++;
								}
							}
							quote = predicate[endIndex];
							if (quote == '\"' || quote == '\'')
							{
								while (predicate[endIndex] == quote)
								{
									endIndex--;
								}
							}
							attributeValue = ByteSegmentFactory.SubstringRange(predicate, index, endIndex + 1).Trim();
						}
						else
						{
							// Without "=", only the name is taken and the value stays "", so
							// HasAttribute is asked to match an empty value.
							attributeName = ByteSegmentFactory.SubstringFrom(predicate, 1).Trim();
						}
						if (!matchSelf)
						{
							result = firstChild;
							for (; result != null; result = result.nextSibling)
							{
								if (result.MatchesName(step) && result.HasAttribute(attributeName, attributeValue))
								{
									break;
								}
							}
						}
						else if (!HasAttribute(attributeName, attributeValue))
						{
							return null;
						}
					}
					// [last()-number]
					else if (predicate.StartsWith("last()", StringComparison.Ordinal))
					{
						endIndex = 0;
						if ((index = predicate.IndexOf("-", StringComparison.Ordinal)) > -1)
						{
							string offsetText = ByteSegmentFactory.SubstringFrom(predicate, index + 1).Trim();
							if (IsNumber(offsetText))
							{
								endIndex = ParseNumber(offsetText);
							}
							else
							{
								return null;
							}
						}
						for (result = this.lastChild; result != null; result = result.previousSibling)
						{
							if (result.MatchesName(step))
							{
								if (endIndex == 0)
								{
									break;
								}
								endIndex--;
							}
						}
					}
					else
					{
						return null;
					}
				}
				else if (!matchSelf)
				{ // No id spec so find first occurance..
					result = firstChild;
					for (; result != null; result = result.nextSibling)
					{
						if (result.MatchesName(step))
						{
							break;
						}
					}
				}
			}
			if (matchSelf)
			{
				result = this;
			}
			if (path.HasMoreSteps() && result != null)
			{
				return result.SelectNode(path, false, resolveNamespaces, elementsOnly);
			}
			else
				return result;
		}

		/// <summary>
		/// An empty name or "*" matches any node; anything else is decided by the qualified name.
		/// </summary>
		public bool MatchesName(string name)
		{
			if (name.Length == 0 || name.Equals("*"))
			{
				return true;
			}
			else
				// passed expr. and this's expr. is same.
				return qualifiedName.Matches(name);
		}

		/// <summary>
		/// Returns true for the empty string, which ParseNumber then turns into 0.
		/// </summary>
		private static bool IsNumber(string text)
		{
			for (int i = 0; i < text.Length; i++)
			{
				if (!char.IsDigit(text[i]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Accumulates decimal digits by subtracting the code of '0', so "42" becomes 4*10+2.
		/// </summary>
		private static int ParseNumber(string text)
		{
			int value = 0;
			for (int i = 0; i < text.Length; i++)
			{
				value = (value * 10) + (((int)text[i]) - 48);
			}
			return value;
		}

		/// <summary>
		/// Splits an optional "prefix:" from the name, then searches this node's Namespaces list,
		/// not Attributes, for an entry with that name and value; when a prefix is given, the
		/// entry's prefix must match too.
		/// </summary>
		public bool HasAttribute(string name, string value)
		{
			string prefix = "";
			int colon = name.IndexOf(":", StringComparison.Ordinal);
			if (colon >= 0)
			{
				prefix = ByteSegmentFactory.SubstringRange(name, 0, colon);
				name = ByteSegmentFactory.SubstringFrom(name, colon + 1);
			}
			for (int i = 0; i < this.Namespaces.Count; i++)
			{
				NamespaceDeclaration declaration = ((NamespaceDeclaration)(Namespaces[i]));
				if (prefix.Length > 0 && !declaration.GetPrefix().Equals(prefix))
				{
					continue;
				}
				if (declaration.GetName().Equals(name) && declaration.GetValue().Equals(value))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Links the node directly after this one under the same parent, and updates the parent's
		/// count, lastChild and cache. The node is expected to be detached, because its old
		/// neighbours are not unlinked.
		/// </summary>
		public void InsertAfter(DocumentNode node)
		{
			node.parent = this.parent;
			node.nextSibling = this.nextSibling;
			node.previousSibling = this;
			this.nextSibling = node;
			if (node.nextSibling != null)
				node.nextSibling.previousSibling = node;
			if (parent != null)
			{
				parent.childCount++;
				if (parent.lastChild == this)
					parent.lastChild = node;
				parent.childCache = null;
			}
			childCache = null;
		}

		public void AppendChild(DocumentNode node)
		{
			node.parent = this;
			InsertChildAfter(this.lastChild, node);
		}

		/// <summary>
		/// A null previous, or an empty list, makes the node the new first child.
		/// </summary>
		private void InsertChildAfter(DocumentNode previous, DocumentNode node)
		{
			childCount++;
			// No children yet
			if (!(firstChild != null && this.lastChild != null) || previous == null)
			{
				InsertFirstChild(node);
			}
			else
			{
				DocumentNode next = previous.nextSibling;
				previous.nextSibling = node;
				node.previousSibling = previous;
				node.nextSibling = next;
				if (next == null)
				{
					this.lastChild = node;
				}
				childCache = null;
			}
		}

		private void InsertFirstChild(DocumentNode node)
		{
			DocumentNode first = firstChild;
			if (first == null)
			{
				this.lastChild = (firstChild = node);
				node.previousSibling = (node.nextSibling = null);
			}
			else
			{
				node.nextSibling = firstChild;
				firstChild.previousSibling = node;
				firstChild = node;
			}
			childCache = null;
		}

		/// <summary>
		/// Nodes that belong to another parent are ignored. The removed node keeps its own parent
		/// and sibling fields.
		/// </summary>
		public void RemoveChild(DocumentNode node)
		{
			if (!(node.parent == this))
				return;
			childCount--;
			DocumentNode previous = node.previousSibling;
			DocumentNode next = node.nextSibling;
			if (previous == null)
			{
				firstChild = next;
			}
			else
			{
				previous.nextSibling = next;
			}
			if (next == null)
			{
				this.lastChild = previous;
			}
			else
			{
				next.previousSibling = previous;
			}
			childCache = null;
		}

		public DocumentNode FindChild(string name)
		{
			for (DocumentNode child = firstChild; child != null; child = child.nextSibling)
			{
				if (child.MatchesName(name))
					return child;
			}
			return null;
		}

		/// <summary>
		/// Zero-based: index 2 advances twice from firstChild, and an index past the end returns
		/// null.
		/// </summary>
		public DocumentNode GetChildAt(int index)
		{
			DocumentNode child = firstChild;
			for (; ((index--) > 0) && child != null; child = child.nextSibling)
			{
			}
			return child;
		}

		/// <summary>
		/// Clears each child's parent link, but leaves the sibling links between the children as
		/// they are.
		/// </summary>
		public void RemoveAllChildren()
		{
			for (DocumentNode child = firstChild; child != null; child = child.nextSibling)
				child.parent = null;
			firstChild = null;
			this.lastChild = null;
			childCache = null;
			childCount = 0;
		}

		public string GetText()
		{
			return (text == null) ? "" : text.ToString();
		}

		/// <summary>
		/// Null or empty input drops the buffer, so GetText then returns "".
		/// </summary>
		public void SetText(string value)
		{
			if (value == null || value.Length == 0)
			{
				text = null;
			}
			else
			{
				if (text == null)
				{
					text = new System.Text.StringBuilder();
				}
				else
				{
					text.Length = 0;
				}
				text.Append(value);
			}
		}

		public void AppendText(string value)
		{
			if (text == null)
			{
				text = new System.Text.StringBuilder();
			}
			text.Append(value);
		}

		/// <summary>
		/// Shallow copy: the clone shares the parent, sibling and child links, the attribute and
		/// namespace lists, and the text buffer.
		/// </summary>
		public override object Clone()
		{
			return MemberwiseClone();
		}
		
		public virtual bool IsText()
		{
			return false;
		}
		public virtual bool IsComment()
		{
			return false;
		}
		/// <summary>
		/// Base nodes count as elements; the subclasses override these tests, and GetChildren and
		/// SelectNode use them to filter.
		/// </summary>
		public virtual bool IsElement()
		{
			return true;
		}
	};


	/// <summary>
	/// Leaf node for character data; it passes null attribute and namespace lists and keeps its
	/// text in its own field, apart from the inherited text buffer.
	/// </summary>
	internal sealed class TextNode : DocumentNode
	{
		public string Text;

		internal TextNode(DocumentNode parent, string text, int lineNumber, int linePosition) : base(parent, new QualifiedName(), null, null, lineNumber, linePosition)
		{
			Text = text;
		}

		public override bool IsText()
		{
			return true;
		}

		public override bool IsElement()
		{
			return false;
		}
	}


	/// <summary>
	/// Leaf node for comments; it is excluded from element-only child lists in the same way as
	/// TextNode.
	/// </summary>
	internal sealed class CommentNode : DocumentNode
	{
		public string CommentText;

		internal CommentNode(DocumentNode parent, string text, int lineNumber, int linePosition) : base(parent, new QualifiedName(), null, null, lineNumber, linePosition)
		{
			CommentText = text;
		}

		public override bool IsComment()
		{
			return true;
		}

		public override bool IsElement()
		{
			return false;
		}
	}


	internal sealed class NodeAttribute : NodeBase
	{
		private string value;
		private string prefix;
		private bool specified;

		public NodeAttribute() : this("", "")
		{
		}
		public NodeAttribute(string value, string prefix)
		{
			this.value = value;
			this.prefix = prefix;
		}

		public string GetValue()
		{
			return value;
		}

		public string GetPrefix()
		{
			return prefix;
		}

		public bool IsSpecified()
		{
			return specified;
		}

		public void SetSpecified(bool specified)
		{
			this.specified = specified;
		}

		/// <summary>
		/// Compared with a string, both branches amount to comparing that string with the value;
		/// any other argument falls back to the base comparison.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is string)
			{
				string text = (string)obj;
				if (text.IndexOf(":", StringComparison.Ordinal) > 0)
				{
					return (prefix + ":" + text).Equals(prefix + ":" + value);
				}
				else
					return text.Equals(value);
			}
			else
			{
				return base.Equals(obj);
			}
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Writes `:p="v"` for prefix "p" and value "v", and leaves out the prefix part when the
		/// prefix is "xmlns".
		/// </summary>
		public override string ToString()
		{
			ProtocolLog builder = new ProtocolLog();
			builder.Append("");
			if (!prefix.Equals("xmlns"))
			{
				builder.Append(":" + prefix);
			}
			builder.Append("=\"" + value + "\"");
			return builder.GetString();
		}
		
		public override object Clone()
		{
			return MemberwiseClone();
		}

		public bool MatchesValue(string other)
		{
			return ByteSegmentFactory.ValueEquals(value, other);
		}
	}
}
