using System.Collections;
namespace CloudStorage {
    /// <summary>Callbacks of the store service: certificates and stores as they are listed.</summary>
    internal interface IStoreEvents {
        void t(byte[] data, string subject, string issuer, string serial, int first, int second);
        /// <summary>One certificate of the listed store.</summary>
        void b(byte[] certificate, string subject, string issuer, string thumbprint, bool hasPrivateKey);
        void K(string text, int first, string value, int second);
        void FireError(int code, string description);
        /// <summary>One store name of the listed location.</summary>
        void J(string storeName);
        void V(int level, string message, string type);
    }

    /// <summary>Key callbacks of the store service (the selector form has nothing to do in them).</summary>
    internal interface IKeyEvents {
        void f(byte[] data, string name, byte[] value, string text, int first, int second);
        void r(byte[] data, string name, byte[] value, int kind, Hashtable properties, ref byte[] result);
        void FireError(int code, string description);
        void w(int first, int second);
        void f(int kind, string first, string second, bool flag, string third, string fourth, string fifth);
    }
}
