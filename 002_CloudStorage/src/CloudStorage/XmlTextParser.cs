/*
 * Handles end-tag, comment, declaration, CDATA and other markup events for a partial parser class,
 * passing the extracted text to async callbacks and, when isg is set, adding nodes under the
 * current node ird. The handlers share cursor fields such as irl, irm, irq, irk and iro, and most
 * finish by moving them forward past the consumed text. EndElementAsync also keeps the open-tag
 * list iqw in step when iqt is set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CloudStorage
{
	internal sealed partial class XmlTextParser : ComponentCore
	{
		internal async Task EndElementAsync(bool isInline)
		{
			await xG(0);
			string name = isInline ? iqr : N.k(i, irq, irr);
			// Q is cleared only when the closing tag is SCRIPT.
			if (Q && ByteSegmentFactory.cp(name, "SCRIPT"))
			{
				Q = false;
			}
			if (iqu || iqt)
			{
				QualifiedName qualifiedName;
				if (iqt)
				{
					qualifiedName = T(name, false);
				}
				else
				{
					qualifiedName = new QualifiedName(C ? name : xb(name));
				}
				if (iqu && ird != null)
				{
					ird.Depth = irk;
					if (isInline)
					{
						ird.Offset = ird.LinePosition;
					}
					else
					{
						ird.Offset = irw;
					}
					// When u is set and the node has no text, the span from LinePosition to Offset
					// is kept only if every character's entry in iqp has bit 1 set; for
					// LinePosition 10 and Offset 13, characters 10 to 12 are checked.
					if (u && ird.GetText().Length == 0)
					{
						if (ird.Offset > ird.LinePosition)
						{
							bool whitespaceOnly = true;
							for (int position = ird.LinePosition; whitespaceOnly && position < ird.Offset; position++)
							{
								if ((iqp[(int)i[position]] & 1) == 0) whitespaceOnly = false;
							}
							string text = x(ird.LinePosition, ird.Offset);
							if (whitespaceOnly) ird.SetText(text);
						}
					}
				}
				// The parent is read before the callback so that ird can be moved back to it
				// afterwards; at the root with isg set, ird becomes null.
				DocumentNode parent = ird == null ? null : ird.GetParent();
				await I(qualifiedName.W, qualifiedName.u, name, isInline);
				if (iqu && parent != null) ird = parent;
				if (iqu && isg && parent == null) ird = null;
				if (iqt)
				{
					// An empty list or a name that differs from the last entry throws code 201
					// before anything is removed, so iqw is left unchanged.
					if (iqw.Count == 0 || !name.Equals(NameHelper.O(iqw)))
					{
						throw new ApiException(201, "Unbalanced element tag: " + name);
					}
					iqw.RemoveAt(iqw.Count - 1);
					// Each attribute value held in iqx goes to OO, and then iqx.I() is called.
					IList<NodeAttribute> attributes = iqx.U();
					if (attributes != null)
					{
						for (int index = 0; index < attributes.Count; index++)
						{
							NodeAttribute attribute = attributes[index];
							await OO(attribute.GetValue());
						}
					}
					iqx.I();
				}
			}
			else
			{
				await I("", C ? name : xb(name), name, isInline);
			}
			irq = irk;
			irl = irm;
			ish = 2;
		}

		internal async Task CommentAsync()
		{
			await xG(0);
			string comment = eD();
			await OG(comment);
			if (isg)
			{
				xE(new CommentNode(ird, comment, irw, irk));
			}
			irl = irm;
		}

		internal async Task DeclarationAsync()
		{
			await xG(0);
			string text;
			if (irq < irr) text = J(irq, irr); else text = "";
			// Pairs are read only from the text after the first space; an "encoding" pair also
			// sets e.
			int space = text.IndexOf(" ", StringComparison.Ordinal);
			if (space > -1)
			{
				string attributeText = ByteSegmentFactory.cN(text, space + 1);
				AttributeEnumerator match = s.D(attributeText);
				if (match.k())
				{
					do
					{
						string name = match.E(1);
						string value = match.E(3);
						if (ByteSegmentFactory.cp(name, "encoding"))
						{
							e = value;
						}
						if (isb)
						{
							A(name, value);
						}
						else
						{
							o.Add(new NamespaceDeclaration(name, "", "", value));
						}
					} while (match.B());
				}
			}
			await OY(text);
			if (isg)
			{
				xE(new TextNode(ird, text, irw, irk));
			}
			// When isb is false, pairs gathered in o last only until OY has run.
			if (!isb)
			{
				o.Clear();
			}
			irl = irm;
			irq = irk;
		}

		internal async Task AdvanceAsync()
		{
			await xG(0);
			await Oa(eD());
			irl = irm;
		}

		internal async Task CdataAsync()
		{
			string name = eD();
			string content = "";
			// Content stays empty unless irp is greater than iro.
			if (irp > iro) content = eb();
			await n(name.Trim(), content);
			if (iqu && name.Equals("CDATA") && ird != null)
			{
				ird.AppendText(content);
			}
			irl = irm;
			iro = irk;
			irq = irk;
		}

		internal async Task FinishAsync(int level)
		{
			await xz(level);
			// V runs after xz only when j is set.
			if (j)
			{
				V();
			}
		}
	}
}
