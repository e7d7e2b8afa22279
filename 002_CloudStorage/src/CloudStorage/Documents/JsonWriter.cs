using System.Collections.Generic;

namespace CloudStorage
{
    /// <summary>
    /// The ComponentCore engines' list of strings (named JsonWriter in the engines): ed/Add/AddSegment add, eh/Item
    /// read, x()/Size() count, O() clears, B(i, s) replaces, eC(i) removes, eG(s) finds (exact match,
    /// -1 when absent), k(s, n) adds the first n characters and eR(i) gives an item's length.
    /// </summary>
    public class JsonWriter : List<string>
    {
        public void ed(string value) => Add(value);
        public void AddSegment(string value) => Add(value);
        public string eh(int index) => this[index];
        public string Item(int index) => this[index];
        public int x() => Count;
        public int Size() => Count;
        public void O() => Clear();
        public void B(int index, string value) => this[index] = value;
        public void eC(int index) => RemoveAt(index);
        public int eG(string value) => IndexOf(value);
        public void k(string value, int length) => Add(value == null ? "" : value.Substring(0, System.Math.Max(0, System.Math.Min(length, value.Length))));
        public int eR(int index) => this[index].Length;
    }
}
