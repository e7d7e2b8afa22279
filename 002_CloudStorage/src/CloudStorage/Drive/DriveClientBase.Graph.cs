namespace CloudStorage
{
    /// <summary>DriveClientBase members the Graph engine (DriveClient2) calls.</summary>
    internal abstract partial class DriveClientBase
    {
        /// <summary>
        /// Called with a URL an OAuth provider hands over (flags[0] cancels); the base has nothing to
        /// add, engines whose URLs carry their own credential override it.
        /// </summary>
        public virtual void ApplyTempAuth(string url, bool[] flags) { }
    }
}
