namespace CloudStorage
{
    /// <summary>
    /// The connection events a component shows through its own Fire methods (AzureBlob, BackblazeB2,
    /// ShareFile), raised by the engine it owns when its transport raises them: the server
    /// certificate (the handler's Accept decides), TLS status, and the start and pieces of a transfer.
    /// </summary>
    public interface ITransportEvents
    {
        void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void FireSSLStatus(string message);
        void FireStartTransfer(int direction);
        void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
    }
}
