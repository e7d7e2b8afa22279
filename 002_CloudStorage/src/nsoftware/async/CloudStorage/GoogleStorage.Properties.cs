namespace nsoftware.@async.CloudStorage {
using global::CloudStorage;
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Threading.Tasks;
using System.Threading;

#pragma warning disable 1591

    #region GoogleStorage Class
	public partial class GoogleStorage : System.ComponentModel.Component, ICloudStorageClient, ICloudComponentCore, ICloudEventSource, IEventSource, IStorageClient {
		#region Public Properties	

	    #region ObjectData Property
		/// <summary>
		/// The data that was downloaded, or that should be uploaded.
		/// </summary>
		[Description("The data that was downloaded, or that should be uploaded.")]
		[Category("GoogleStorage")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string ObjectData {
			get {
                try {
                    // The bytes are turned into text with the codec that k() returns. The setter
                    // encodes with the same value, so a string can round-trip through upload and
                    // download.
                    return TextCodec.T(obj.B(), ((ComponentCore)obj).k());
				} catch (ApiException e) {
					// Every accessor wraps ApiException in CloudStorageException, tagged with the
					// component name. Callers then only need to catch the library's own exception
					// type.
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
                    // The string is encoded to bytes before it is stored. For binary payloads, use
                    // SetObjectData, which skips the text conversion.
                    obj.H(TextCodec.M(value, ((ComponentCore)obj).k()));
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

		/// <summary>
		/// Sets the data to be uploaded, from the argument.
		/// </summary>
		public void SetObjectData(byte[] value, int offset, int length) {
			try {
				// Only the slice starting at offset and running for length bytes is stored, not
				// the whole array. The factory receives the arguments unchanged, so any range
				// checking happens there.
				obj.H(ByteSegmentFactory.c(value, offset, length));
			} catch(ApiException e) {
				throw new CloudStorageException(e, "GoogleStorage");
			}
		}
	#endregion
	    
	    #region ObjectDelimiter Property
		/// <summary>
		/// The delimiter string to use when listing objects.
		/// </summary>
		[Description("The delimiter string to use when listing objects.")]
		[Category("GoogleStorage")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string ObjectDelimiter {
			get {
				try {
					return obj.Qv();
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
					obj.W(value);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

	#endregion
	    
	    #region ObjectMarker Property
		/// <summary>
		/// A marker indicating what page of objects to return next.
		/// </summary>
		[Description("A marker indicating what page of objects to return next.")]
		[Category("GoogleStorage")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string ObjectMarker {
			get {
				try {
					// The object marker pages object listings, separately from part and version
					// paging.
					return obj.QQ();
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
					obj.r(value);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

	#endregion
	    
	    #region ObjectPrefix Property
		/// <summary>
		/// A prefix used to restrict the results returned when listing objects.
		/// </summary>
		[Description("A prefix used to restrict the results returned when listing objects.")]
		[Category("GoogleStorage")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string ObjectPrefix {
			get {
				try {
					return obj.Qy();
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
					obj.L(value);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

	#endregion
	    
	    #region Objects Property
		/// <summary>
		/// A collection of objects.
		/// </summary>
		[Description("A collection of objects.")]
		[Category("GoogleStorage")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		public S3ObjectList Objects {
			get {
				try {
                    // Each read builds a new list wrapper. Keep a reference to it rather than
                    // reading the property in a loop if the same view is wanted.
                    return new S3ObjectList(obj.k(), false);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}
	#endregion
	    
	    #region OtherHeaders Property
		/// <summary>
		/// Other headers as determined by the user (optional).
		/// </summary>
		[Description("Other headers as determined by the user (optional).")]
		[Category("GoogleStorage")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string OtherHeaders {
			get {
				try {
					return obj.Qa();
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
					obj.c(value);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

	#endregion
	    
	    #region Overwrite Property
		/// <summary>
		/// Determines if local files are overwritten.
		/// </summary>
		[Description("Determines if local files are overwritten.")]
		[Category("GoogleStorage")]
		[DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public bool Overwrite {
			get {
				try {
                    // The getter reads through the ComponentSettings cast, while the setter calls
                    // obj.q directly.
                    return ((ComponentSettings)obj).T();
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
					obj.q(value);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

	#endregion
	    
	    #region ParsedHeaders Property
		/// <summary>
		/// This property includes a collection of headers returned from the last request.
		/// </summary>
		[Description("This property includes a collection of headers returned from the last request.")]
		[Category("GoogleStorage")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		public HeaderList ParsedHeaders {
			get {
				try {
					// This wrapper is built with true, while Objects and QueryParams pass false.
					// That flag distinguishes the collections, so keep it as is when editing.
					return new HeaderList(obj.xT(), true);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}
	#endregion
	    
	    #region PartMarker Property
		/// <summary>
		/// A marker indicating what page of parts to return next.
		/// </summary>
		[Description("A marker indicating what page of parts to return next.")]
		[Category("GoogleStorage")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string PartMarker {
			get {
				try {
					// The part marker pages part listings, separately from the object and version
					// markers.
					return obj.QG();
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
					obj.x(value);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

	#endregion
	    
	    #region Parts Property
		/// <summary>
		/// A collection of multipart upload parts.
		/// </summary>
		[Description("A collection of multipart upload parts.")]
		[Category("GoogleStorage")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		public S3PartList Parts {
			get {
				try {
					// A new wrapper over the parts collection is created on every read.
					return new S3PartList(obj.QL(), true);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}
	#endregion
	    
	    #region ProjectId Property
		/// <summary>
		/// The Id of the project.
		/// </summary>
		[Description("The Id of the project.")]
		[Category("GoogleStorage")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public string ProjectId {
			get {
				try {
                    return obj.QR();
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
                    obj.Fi(value);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

	#endregion

	    #region Proxy Property
		/// <summary>
		/// A set of properties related to proxy access.
		/// </summary>
		[Description("A set of properties related to proxy access.")]
		[Category("GoogleStorage")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		public Proxy Proxy {
			get {
				try {
					// When no proxy settings are held, the getter returns null instead of an empty
					// Proxy.
					NativeProxySettings ret = obj.mG();
					return ret == null ? null : new Proxy(ret);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
                    // Assigning null passes null through. Otherwise the underlying settings object
                    // is handed over, not copied by this code.
                    obj.Js(value == null ? null : value.Unwrap());
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

		/// <summary>
		/// The designer writes Proxy into generated code only when it is non-null. This pairs with
		/// the null mapping in the getter.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
        bool ShouldSerializeProxy() { return this.Proxy != null; }
	#endregion
	    
	    
	    #region QueryParams Property
		/// <summary>
		/// Additional query parameters to be included in the request.
		/// </summary>
		[Description("Additional query parameters to be included in the request.")]
		[Category("GoogleStorage")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		public QueryParamList QueryParams {
			get {
				try {
                    // The list is exposed as content, so callers add parameters to it rather than
                    // replacing the property.
                    return new QueryParamList(obj.QN(), false);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}
	#endregion
	    
	    #region Range Property
		/// <summary>
		/// The range of bytes to request.
		/// </summary>
		[Description("The range of bytes to request.")]
		[Category("GoogleStorage")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string Range {
			get {
				try {
					return obj.QX();
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
					obj.FF(value);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

	#endregion
	    
	    #region Region Property
		/// <summary>
		/// The location the component will create buckets in.
		/// </summary>
		[Description("The location the component will create buckets in.")]
		[Category("GoogleStorage")]
		[DefaultValue("us")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public string Region {
			get {
				try {
                    return obj.QT();
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
                    obj.FY(value);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

	#endregion

		#region SSLAcceptServerCert Property
		/// <summary>
		/// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Category("GoogleStorage")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					// Null from the underlying call becomes a null Certificate. The designer
					// relies on this for the serialization check.
					CertificateHandle ret = obj.wk();
					return ret == null ? null : new Certificate(ret);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
                    // Null clears the value. A non-null certificate is passed as its unwrapped
                    // handle.
                    obj.JJ(value == null ? null : value.Unwrap());
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

		/// <summary>
		/// The certificate is serialized only when one is set, so an unset value adds nothing to
		/// generated code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }
	#endregion
	    
	    #region SSLCert Property
        /// <summary>
        /// The certificate to be used during Secure Sockets Layer (SSL) negotiation.
        /// </summary>
        [Description("The certificate to be used during Secure Sockets Layer (SSL) negotiation.")]
        [Category("GoogleStorage")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Browsable(true)]
        [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		public Certificate SSLCert {
			get {
				try {
                    // The server-certificate and client-certificate getters reach obj through the
                    // HttpProxyTunnel cast. The setters call obj directly.
                    CertificateHandle ret = ((HttpProxyTunnel)obj).ww();
					return ret == null ? null : new Certificate(ret);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
                    obj.JD(value == null ? null : value.Unwrap());
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

		/// <summary>
		/// As with the accepted certificate, the designer emits SSLCert only when it is non-null.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLCert() { return SSLCert != null; }
	#endregion

	    #region SSLProvider Property
		/// <summary>
		/// The Secure Sockets Layer/Transport Layer Security (SSL/TLS) implementation to use.
		/// </summary>
		[Description("The Secure Sockets Layer/Transport Layer Security (SSL/TLS) implementation to use.")]
		[Category("GoogleStorage")]
		[DefaultValue(GoogleStorageSSLProviders.sslpAutomatic)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public GoogleStorageSSLProviders SSLProvider {
			get {
				try {
					// The stored int is cast straight to the enum. A value with no matching member
					// comes back as an unnamed enum value.
					return (GoogleStorageSSLProviders)obj.wt();
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
                    ((HttpProxyTunnel)obj).JF((int)value);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

	#endregion

	    #region SSLServerCert Property
        /// <summary>
        /// The server certificate for the last established connection.
        /// </summary>
        [Description("The server certificate for the last established connection.")]
        [Category("GoogleStorage")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Browsable(true)]
		[ReadOnly(true)]
		public Certificate SSLServerCert {
			get {
				try {
                    // This certificate comes from the last connection, so it is null or stale
                    // until a request has run.
                    CertificateHandle ret = ((HttpProxyTunnel)obj).wi();
					return ret == null ? null : new Certificate(ret);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

		/// <summary>
		/// The server certificate is runtime state and read-only, so it is never persisted by the
		/// designer.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }
	#endregion

	    #region StartByte Property
		/// <summary>
		/// The byte offset from which to resume the download.
		/// </summary>
		[Description("The byte offset from which to resume the download.")]
		[Category("GoogleStorage")]
		[DefaultValue(0L)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public long StartByte {
			get {
				try {
					// StartByte defaults to 0, meaning the download starts from the beginning.
					return obj.wM();
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
					// This is the long overload of W. ObjectDelimiter calls W with a string. If
					// the property type changes, overload resolution picks a different setter.
					obj.W(value);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

	#endregion
	    
	    #region Timeout Property
		/// <summary>
		/// The timeout for the component.
		/// </summary>
		[Description("The timeout for the component.")]
		[Category("GoogleStorage")]
		[DefaultValue(60)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public int Timeout {
			get {
				try {
                    // The default is 60, as declared in DefaultValue.
                    return obj.jV();
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
                    obj.hY(value);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

	#endregion
	    
	    #region UseSSL Property
		/// <summary>
		/// Whether to use SSL/TLS when connecting.
		/// </summary>
		[Description("Whether to use SSL/TLS when connecting.")]
		[Category("GoogleStorage")]
		[DefaultValue(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool UseSSL {
			get {
				try {
					// UseSSL is hidden from the designer and the property grid, so it is only set
					// in code.
					return obj.Qu();
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
					obj.FG(value);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

	#endregion
	    
	    #region UseVirtualHosting Property
		/// <summary>
		/// Determines which style request to use.
		/// </summary>
		[Description("Determines which style request to use.")]
		[Category("GoogleStorage")]
		[DefaultValue(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool UseVirtualHosting {
			get {
				try {
                    // UseVirtualHosting defaults to true and is hidden from the designer, like
                    // UseSSL.
                    return obj.QO();
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
                    obj.FU(value);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

	#endregion
	    
	    #region VersionId Property
		/// <summary>
		/// The object version to make requests against.
		/// </summary>
		[Description("The object version to make requests against.")]
		[Category("GoogleStorage")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string VersionId {
			get {
				try {
					// An empty VersionId is the declared default.
					return obj.QD();
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
					obj.FE(value);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

	#endregion
	    
	    #region VersionMarker Property
		/// <summary>
		/// A marker indicating what page of object versions to return next.
		/// </summary>
		[Description("A marker indicating what page of object versions to return next.")]
		[Category("GoogleStorage")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string VersionMarker {
			get {
				try {
					// The version marker is the paging cursor for version listings, kept separate
					// from ObjectMarker and PartMarker.
					return obj.QF();
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
			set {
				try {
					obj.FS(value);
				} catch (ApiException e) {
					throw new CloudStorageException(e, "GoogleStorage");
				}
			}
		}

	#endregion
	    
	#endregion		// Public Properties
		
	#region Async Methods

		/// <summary>
		/// Used to abort a multipart upload.
		/// </summary>
		/// <param name="objectName">The name of the object the multipart upload is for.</param>
		/// <param name="uploadId">The ID of the upload to abort.</param>
		public Task AbortMultipartUpload(string objectName, string uploadId) { return AbortMultipartUpload(objectName, uploadId, System.Threading.CancellationToken.None); }

		/// <summary>
		/// Adds metadata to a subsequent upload.
		/// </summary>
		/// <param name="name">The name of the metadata field.</param>
		/// <param name="value">The value of the metadata field.</param>
		public Task AddMetadata(string name, string value) { return AddMetadata(name, value, System.Threading.CancellationToken.None); }

		/// <summary>
		/// Adds a query argument to a subsequent request.
		/// </summary>
		/// <param name="name">The name of the field to be added.</param>
		/// <param name="value">The value of the field to be added.</param>
		public Task AddQueryParam(string name, string value) { return AddQueryParam(name, value, System.Threading.CancellationToken.None); }

		/// <summary>
		/// Initiates the authorization process.
		/// </summary>
		public Task Authorize() { return Authorize(System.Threading.CancellationToken.None); }

		/// <summary>
		/// Used to verify if a bucket exists.
		/// </summary>
		public Task<bool> BucketExists() { return BucketExists(System.Threading.CancellationToken.None); }

		/// <summary>
		/// Used to compute the authorization value.
		/// </summary>
		public Task CalcAuthorization() { return CalcAuthorization(System.Threading.CancellationToken.None); }

		/// <summary>
		/// Used to check whether versioning is enabled.
		/// </summary>
		public Task<bool> CheckVersioningEnabled() { return CheckVersioningEnabled(System.Threading.CancellationToken.None); }

		/// <summary>
		/// Used to complete a multipart upload.
		/// </summary>
		/// <param name="objectName">The name of the object the multipart upload is for.</param>
		/// <param name="uploadId">The ID of the upload to complete.</param>
		public Task CompleteMultipartUpload(string objectName, string uploadId) { return CompleteMultipartUpload(objectName, uploadId, System.Threading.CancellationToken.None); }

		/// <summary>
		/// Used to combine smaller objects together.
		/// </summary>
		/// <param name="composedObjectName">The name of the combined object.</param>
		public Task ComposeObjects(string composedObjectName) { return ComposeObjects(composedObjectName, System.Threading.CancellationToken.None); }

		/// <summary>
		/// Used to retrieve and set the current configuration settings.
		/// </summary>
		/// <param name="configurationString">The configuration setting to get or set.</param>
		public Task<string> Config(string configurationString) { return Config(configurationString, System.Threading.CancellationToken.None); }

		/// <summary>
		/// Copies an object from one bucket to another.
		/// </summary>
		/// <param name="srcObjectName">The name of the existing object to copy from.</param>
		/// <param name="destBucket">The name of the bucket to store the new object in.</param>
		/// <param name="destObjectName">The name of the new object.</param>
		public Task CopyObject(string srcObjectName, string destBucket, string destObjectName) { return CopyObject(srcObjectName, destBucket, destObjectName, System.Threading.CancellationToken.None); }

		/// <summary>
		/// Used to create a new bucket.
		/// </summary>
		public Task CreateBucket() { return CreateBucket(System.Threading.CancellationToken.None); }

		/// <summary>
		/// Used to create an object.
		/// </summary>
		/// <param name="objectName">The object to be created.</param>
		public Task CreateObject(string objectName) { return CreateObject(objectName, System.Threading.CancellationToken.None); }

		/// <summary>
		/// Used to delete a bucket.
		/// </summary>
		public Task DeleteBucket() { return DeleteBucket(System.Threading.CancellationToken.None); }

		/// <summary>
		/// Used to delete an object.
		/// </summary>
		/// <param name="objectName">The name of the object to delete.</param>
		public Task DeleteObject(string objectName) { return DeleteObject(objectName, System.Threading.CancellationToken.None); }

		/// <summary>
		/// Used to disable versioning.
		/// </summary>
		public Task DisableVersioning() { return DisableVersioning(System.Threading.CancellationToken.None); }

		/// <summary>
		/// DoEvents follows the same pattern and passes CancellationToken.None.
		/// </summary>
		public Task DoEvents() { return DoEvents(System.Threading.CancellationToken.None); }
		#endregion // Async methods
	} // GoogleStorage
	#endregion
}

#pragma warning restore 1591
