using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CloudStorage
{
	/// <summary>
	/// The XML reader's scanner and tree (the part XmlTextParser.cs leaves out): mR reads a document into
	/// the buffer i and hands each piece of markup to the callbacks of XmlTextParser.cs; with mp(true) the
	/// elements are kept as a DocumentNode tree that xx/xR/DC/DD walk by XPath ("/a/b[2]", "c[@k='v']").
	/// Positions in i: irw where the current markup starts, irq..irr its name or text, iro..irp a CDATA
	/// body, irk/irm just past it, irl where the pending character data starts.
	/// </summary>
	internal sealed partial class XmlTextParser
	{
		/// <summary>Character classes of the scanner: 1 whitespace.</summary>
		private static readonly byte[] iqp = MakeClasses();

		private char[] i = new char[0];
		private string input = "";
		private readonly NameTable N = new NameTable();
		private new readonly PseudoAttributes s = new PseudoAttributes();
		private string iqr = "", e = "";
		private int irq, irr, irk, irl, irm, irw, iro, irp, ish;
		/// <summary>Q: inside a SCRIPT element; iqu/isg: the tree is built; iqt: names are resolved and tags checked;
		/// C: names keep their prefix; u: whitespace-only element text is kept; isb: attributes are reported one by one;
		/// j: the XPath is put back at the root once a document is read.</summary>
		private bool Q, iqu, isg, iqt = true, C = true, u, isb, j = true;
		private DocumentNode ird, root, current;
		private readonly List<string> iqw = new List<string>();
		private readonly NamespaceScopes iqx = new NamespaceScopes();
		private readonly NameValueList o = new NameValueList();

		public XmlTextParser(object owner, object context) : base(owner, context) { }

		private static byte[] MakeClasses()
		{
			byte[] classes = new byte[65536];
			classes[' '] = classes['\t'] = classes['\r'] = classes['\n'] = 1;
			return classes;
		}

		/// <summary>Forgets the document read so far.</summary>
		internal Task ep()
		{
			i = new char[0];
			input = "";
			irq = irr = irk = irl = irm = irw = iro = irp = ish = 0;
			Q = false;
			iqr = e = "";
			ird = root = current = null;
			iqw.Clear();
			iqx.Clear();
			o.Clear();
			return Task.CompletedTask;
		}

		/// <summary>Whether the elements read are kept as a tree for XPath.</summary>
		internal void mp(bool buildTree) { isg = iqu = buildTree; }

		/// <summary>Reads a whole document.</summary>
		internal async Task mR(string text)
		{
			input = text ?? "";
			i = input.ToCharArray();
			irk = irl = irm = 0;
			while (irk < i.Length)
			{
				int start = Array.IndexOf(i, '<', irk);
				if (start < 0) break;
				irw = start;
				if (Q && !At(start, "</script"))
				{
					irk = start + 1;
					continue;
				}
				if (At(start, "<!--"))
				{
					irq = start + 4;
					irr = Find("-->", irq);
					irk = irm = irr + 3;
					await CommentAsync();
				}
				else if (At(start, "<!["))
				{
					await xG(0);
					irq = start + 3;
					irr = Find("[", irq);
					iro = irr + 1;
					irp = Find("]]>", iro);
					irk = irm = irp + 3;
					await CdataAsync();
				}
				else if (At(start, "<!"))
				{
					irq = start + 2;
					int subset = Array.IndexOf(i, '[', irq);
					int end = Find(">", irq);
					if (subset > -1 && subset < end) end = Find(">", Find("]", subset));
					irr = end;
					irk = irm = end + 1;
					await AdvanceAsync();
				}
				else if (At(start, "<?"))
				{
					irq = start + 2;
					irr = Find("?>", irq);
					irk = irm = irr + 2;
					await DeclarationAsync();
				}
				else if (At(start, "</"))
				{
					irq = start + 2;
					irr = NameEnd(irq);
					irk = irm = Find(">", irr) + 1;
					await EndElementAsync(false);
				}
				else
				{
					await StartElementAsync(start);
				}
			}
			await FinishAsync(0);
		}

		/// <summary>A start tag at start: its attributes, namespace declarations and (building the tree) its node.</summary>
		private async Task StartElementAsync(int start)
		{
			await xG(0);
			irq = start + 1;
			irr = NameEnd(irq);
			if (irr == irq) throw new ApiException(202, "Invalid element name at position " + start);
			string name = N.k(i, irq, irr);
			// Quoted values may hold '>': the tag ends at the first '>' outside quotes.
			int end = irr;
			for (char quote = '\0'; end < i.Length && (quote != '\0' || i[end] != '>'); end++)
			{
				if (quote == '\0' && (i[end] == '"' || i[end] == '\'')) quote = i[end];
				else if (i[end] == quote) quote = '\0';
			}
			if (end == i.Length) throw new ApiException(203, "Unterminated markup at position " + irw);
			bool inline = i[end - 1] == '/';
			string attributeText = J(irr, inline ? end - 1 : end);
			irk = irl = irm = end + 1;
			NameValueList declarations = new NameValueList();
			List<NodeAttribute> scope = new List<NodeAttribute>();
			List<string[]> attributes = new List<string[]>();
			AttributeEnumerator match = s.D(attributeText);
			if (match.k())
			{
				do
				{
					string attributeName = match.E(1), value = Decode(match.E(3));
					if (attributeName == "xmlns" || attributeName.StartsWith("xmlns:", StringComparison.Ordinal))
					{
						NodeAttribute declaration = new NodeAttribute(value, attributeName == "xmlns" ? "xmlns" : attributeName.Substring(6));
						declaration.SetSpecified(true);
						declarations.Add(declaration);
						scope.Add(declaration);
					}
					else
					{
						attributes.Add(new[] { attributeName, value });
					}
				} while (match.B());
			}
			if (iqt)
			{
				iqx.Push(scope);
				iqw.Add(name);
			}
			o.Clear();
			foreach (string[] attribute in attributes)
			{
				if (isb) A(attribute[0], attribute[1]);
				else
				{
					QualifiedName attributeName = iqt ? T(attribute[0], true) : new QualifiedName(attribute[0]);
					o.Add(new NamespaceDeclaration(attributeName.LocalName, attributeName.Prefix, attributeName.W, attribute[1]));
				}
			}
			if (ByteSegmentFactory.cp(name, "SCRIPT")) Q = !inline;
			if (iqu)
			{
				QualifiedName qualifiedName = new QualifiedName(C ? name : xb(name));
				NameValueList nodeAttributes = new NameValueList();
				nodeAttributes.AddRange(o);
				DocumentNode node = new DocumentNode(ird, qualifiedName, nodeAttributes, declarations, irw, irm);
				if (ird != null) ird.AppendChild(node);
				else if (root == null) root = node;
				ird = node;
			}
			if (!isb) o.Clear();
			ish = 1;
			if (inline)
			{
				iqr = name;
				await EndElementAsync(true);
			}
		}

		private bool At(int position, string text)
		{
			if (position + text.Length > i.Length) return false;
			for (int index = 0; index < text.Length; index++)
			{
				if (char.ToLowerInvariant(i[position + index]) != text[index]) return false;
			}
			return true;
		}

		/// <summary>Where text next occurs from position; markup left open is an error.</summary>
		private int Find(string text, int position)
		{
			int found = input.IndexOf(text, position, StringComparison.Ordinal);
			if (found < 0) throw new ApiException(203, "Unterminated markup at position " + irw);
			return found;
		}

		private int NameEnd(int position)
		{
			while (position < i.Length && (iqp[i[position]] & 1) == 0 && i[position] != '>' && i[position] != '/' && i[position] != '=') position++;
			return position;
		}

		/// <summary>Raw text of i[start..end).</summary>
		private string J(int start, int end) => end > start ? new string(i, start, end - start) : "";

		/// <summary>Character data of i[start..end) with its entity and character references replaced.</summary>
		private new string x(int start, int end) => Decode(J(start, end));

		private static string Decode(string text)
		{
			if (text.IndexOf('&') < 0) return text;
			StringBuilder result = new StringBuilder(text.Length);
			for (int index = 0; index < text.Length; index++)
			{
				int semicolon = text[index] == '&' ? text.IndexOf(';', index) : -1;
				string entity = semicolon > index ? text.Substring(index + 1, semicolon - index - 1) : null;
				string value = null;
				switch (entity)
				{
					case null: break;
					case "lt": value = "<"; break;
					case "gt": value = ">"; break;
					case "amp": value = "&"; break;
					case "quot": value = "\""; break;
					case "apos": value = "'"; break;
					default:
						int code;
						if (entity.StartsWith("#x", StringComparison.OrdinalIgnoreCase) && int.TryParse(entity.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out code)
							|| entity.StartsWith("#", StringComparison.Ordinal) && int.TryParse(entity.Substring(1), out code))
						{
							value = char.ConvertFromUtf32(code);
						}
						break;
				}
				if (value == null) result.Append(text[index]);
				else
				{
					result.Append(value);
					index = semicolon;
				}
			}
			return result.ToString();
		}

		/// <summary>The text of the current markup (comment, declaration, section keyword).</summary>
		private string eD() => J(irq, irr);

		/// <summary>The body of the current CDATA section.</summary>
		private string eb() => J(iro, irp);

		/// <summary>The name without its prefix.</summary>
		private string xb(string name) => name.Substring(name.IndexOf(':') + 1);

		/// <summary>
		/// The name split at its prefix, with W the namespace URI the innermost declaration gives the prefix
		/// (unprefixed elements take the default namespace, unprefixed attributes none).
		/// </summary>
		private QualifiedName T(string name, bool isAttribute)
		{
			QualifiedName qualifiedName = new QualifiedName(name);
			string prefix = qualifiedName.Prefix.Length > 0 ? qualifiedName.Prefix : isAttribute ? null : "xmlns";
			if (prefix == "xml") qualifiedName.W = "http://www.w3.org/XML/1998/namespace";
			else if (prefix != null) qualifiedName.W = iqx.Lookup(prefix);
			if (!C) qualifiedName.Prefix = "";
			return qualifiedName;
		}

		/// <summary>Reports the character data pending before the current markup (up to end when end > 0);
		/// building the tree, text that is not only whitespace is added to the open element.</summary>
		private Task xG(int end)
		{
			int stop = end > 0 ? end : irw;
			if (stop > irl && ird != null && iqu)
			{
				bool whitespaceOnly = true;
				for (int position = irl; whitespaceOnly && position < stop; position++)
				{
					if ((iqp[i[position]] & 1) == 0) whitespaceOnly = false;
				}
				if (!whitespaceOnly) ird.AppendText(x(irl, stop));
			}
			irl = Math.Max(irl, stop);
			return Task.CompletedTask;
		}

		/// <summary>The end of the input: pending text is reported; more than level open elements is an error.</summary>
		private async Task xz(int level)
		{
			await xG(i.Length);
			if (iqt && iqw.Count > level) throw new ApiException(201, "Missing end tag: " + NameHelper.O(iqw));
		}

		/// <summary>Puts the XPath at the root element.</summary>
		private void V() { current = root; }

		private void xE(DocumentNode node)
		{
			if (ird != null) ird.AppendChild(node);
		}

		// The reader's event points (end element, end of a prefix mapping, comment, processing instruction,
		// other markup, special section, attribute). The engines that own this reader read its tree.
		private Task I(string namespaceUri, string localName, string name, bool isInline) => Task.CompletedTask;
		private Task OO(string prefix) => Task.CompletedTask;
		private Task OG(string comment) => Task.CompletedTask;
		private Task OY(string text) => Task.CompletedTask;
		private Task Oa(string text) => Task.CompletedTask;
		private Task n(string name, string content) => Task.CompletedTask;
		private void A(string name, string value) { }

		/// <summary>The element the path names: from the root when it starts with '/', else from the current one.</summary>
		private DocumentNode Select(string path)
		{
			bool absolute = path.StartsWith("/", StringComparison.Ordinal);
			DocumentNode from = absolute ? root : current;
			if (from == null) return null;
			HeaderReader steps = new HeaderReader();
			steps.Tokenize(path, "/");
			steps.SetSkipEmpty(true);
			if (!steps.HasMoreSteps()) return from;
			return from.SelectNode(steps, absolute, false, true);
		}

		/// <summary>Whether the path names an element.</summary>
		internal bool xx(string path) => Select(path) != null;

		/// <summary>Moves the XPath to the element the path names.</summary>
		internal void xR(string path)
		{
			current = Select(path) ?? throw new ApiException(204, "XPath does not match an element: " + path);
		}

		/// <summary>The text of the element at the XPath.</summary>
		internal string DC() => current == null ? "" : current.GetText();

		/// <summary>How many elements the element at the XPath holds.</summary>
		internal int DD() => current == null ? 0 : current.GetElements().Count;

		/// <summary>Names read from the buffer, each kept once.</summary>
		private sealed class NameTable
		{
			private readonly Dictionary<string, string> names = new Dictionary<string, string>();

			public string k(char[] buffer, int start, int end)
			{
				string name = new string(buffer, start, end - start);
				string known;
				if (names.TryGetValue(name, out known)) return known;
				names[name] = name;
				return name;
			}
		}

		/// <summary>The name="value" pairs of a tag or declaration: group 1 the name, group 3 the value.</summary>
		private sealed class PseudoAttributes
		{
			private static readonly Regex pair = new Regex("([^\\s=\"'<>/]+)\\s*=\\s*([\"'])(.*?)\\2", RegexOptions.Singleline);

			public AttributeEnumerator D(string text) => new AttributeEnumerator(pair.Match(text));
		}

		/// <summary>The namespace declarations of each open element, innermost last.</summary>
		private sealed class NamespaceScopes
		{
			private readonly List<List<NodeAttribute>> scopes = new List<List<NodeAttribute>>();

			public void Push(List<NodeAttribute> scope) => scopes.Add(scope);
			public void Clear() => scopes.Clear();

			/// <summary>The innermost element's declarations (null when none is open).</summary>
			public IList<NodeAttribute> U() => scopes.Count == 0 ? null : scopes[scopes.Count - 1];

			/// <summary>Drops the innermost element's declarations.</summary>
			public void I()
			{
				if (scopes.Count > 0) scopes.RemoveAt(scopes.Count - 1);
			}

			public string Lookup(string prefix)
			{
				for (int level = scopes.Count - 1; level >= 0; level--)
				{
					foreach (NodeAttribute declaration in scopes[level])
					{
						if (declaration.GetPrefix() == prefix) return declaration.GetValue();
					}
				}
				return "";
			}
		}
	}
}
