namespace nsoftware.async.CloudStorage
{
    // The enums of the S3-family components: only the values the code names (their defaults);
    // the engine keeps each as its int.

    public enum S3AccessPolicies { ptPrivate }
    public enum S3CompressionMethods { cmNone }
    public enum S3EncryptionAlgorithms { eaAES }
    public enum S3FollowRedirects { frNever }
    public enum S3SSLProviders { sslpAutomatic }
    public enum S3ServiceProviders { spAmazonS3 }

    public enum AmazonS3AccessPolicies { ptPrivate }
    public enum AmazonS3EncryptionAlgorithms { eaAES }
    public enum AmazonS3FollowRedirects { frNever }

    public enum GoogleStorageAccessPolicies { ptPrivate }
    public enum GoogleStorageEncryptionAlgorithms { eaAES }
    public enum GoogleStorageFollowRedirects { frNever }
    public enum GoogleStorageSSLProviders { sslpAutomatic }
}
