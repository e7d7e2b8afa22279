using CloudStorage;
namespace nsoftware.async.CloudStorage {
    /// <summary>A certificate as the components' SSL properties take and give it.</summary>
    public class Certificate {
        private readonly CertificateHandle handle;

        internal Certificate(CertificateHandle handle) {
            this.handle = handle;
        }
        internal CertificateHandle Unwrap() {
            return handle;
        }
    }
}
