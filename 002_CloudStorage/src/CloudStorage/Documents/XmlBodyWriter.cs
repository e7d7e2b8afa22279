namespace CloudStorage
{
    /// <summary>
    /// Writes a small XML request body into the StringHelper engines' text buffer (TextBuffer2): I(name) opens an element,
    /// J(name) closes it, E(name, text) and B(name, number) write a whole element (text escaped);
    /// D(bool) says whether the body starts with an XML declaration (the default).
    /// A() reads the body and the buffer's own members (ty...) search it.
    /// </summary>
    public class XmlBodyWriter : TextBuffer2
    {
        private bool declaration = true;

        public void D(bool value) => declaration = value;

        public void I(string name)
        {
            if (declaration && g() == 0) U("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            U("<" + name + ">");
        }

        public void J(string name) => U("</" + name + ">");

        public void E(string name, string text)
        {
            I(name);
            U((text ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));
            J(name);
        }

        public void B(string name, int value) => E(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }
}
