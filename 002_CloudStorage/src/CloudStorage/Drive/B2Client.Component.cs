namespace CloudStorage
{
    /// <summary>
    /// What the BackblazeB2 component reads and sets that no other B2Client member held: the
    /// application key marker, Idle (no transport action running) and the sync root.
    /// </summary>
    internal partial class B2Client
    {
        internal TextBuffer appKeyMarker = new TextBuffer();
        internal bool mR() => fjy == 0;
        internal void X(object value) => syncRoot = value;
    }
}
