using System;
using System.Text;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Threading;
using CloudStorage;

namespace nsoftware.@async.CloudStorage {
    public partial class GoogleDrive : Component, ICloudStorage, IEventSource, IStorageClient {

        /// <summary>
        /// Additional query parameters to be included in the request.
        /// </summary>
        /// <remarks>
        /// Additional query parameters to be included in the request.
        /// </remarks>
        [Browsable(true)]
        [Category("GoogleDrive")]
        [Description("Additional query parameters to be included in the request.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public QueryParamList QueryParams {
            get {
                try {
                        // Each get builds a new list wrapper over the current query parameters, so
                        // a reference kept by the caller may not reflect later calls.
                        return new QueryParamList(obj.getQueryParams(), false);
                }
                catch(ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
        }

        /// <summary>
        /// The data that was downloaded, or that should be uploaded.
        /// </summary>
        /// <remarks>
        /// Call this property to get the data of the last downloaded resource. 
        /// Additionally, set this property to provide the data to upload. 
        /// </remarks>
        [BrowsableAttribute(false)]
        [Category("GoogleDrive")]
        [Description("The data that was downloaded, or that should be uploaded.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public byte[] ResourceDataB {
            get {
                try {
                        // The array comes straight from the getter with no copy made here, unlike
                        // the setter.
                        return obj.getResourceDataB();
                }
                catch(ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
            set {
                try {
                    // The array is cloned so that later changes by the caller to their own array
                    // do not change the stored upload data. A null value is passed through as
                    // null.
                    obj.setResourceDataB((value == null) ? null : ((byte[])value.Clone()));
                }
                catch(ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
        }

        [Browsable(false)]
        [Category("GoogleDrive")]
        [DefaultValue("")]
        [Description("The data that was downloaded, or that should be uploaded.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ResourceData {
            get {
                try {
                        // The bytes are decoded with the current Encoding. If Encoding changes
                        // between set and get, the same bytes give a different string.
                        return TextCodec.GetString(obj.getResourceDataB(), ((ComponentCore)obj).k());
                }
                catch(ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
            set {
                try {
                    // The string is stored as bytes, so ResourceData and ResourceDataB share one
                    // value and setting either replaces the other.
                    obj.setResourceDataB(TextCodec.GetBytes(value, ((ComponentCore)obj).k()));
                }
                catch(ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
        }

        /// <summary>
        /// Sets the resource data to the new value.
        /// </summary>
        public void SetResourceData(byte[] value, int offset, int length) {
            try {
                    // Only the given slice is stored. For example, offset 2 and length 3 on a
                    // 10-byte array store bytes 2 to 4.
                    obj.setResourceDataB(ByteSegmentFactory.Copy(value, offset, length));
            }
            catch(ApiException e) {
                throw new CloudStorageException(e, "GoogleDrive");
            }
        }

        /// <summary>
        /// A marker indicating what page of resources to return next.
        /// </summary>
        [BrowsableAttribute(false)]
        [Category("GoogleDrive")]
        [DefaultValue("")]
        [Description("A marker indicating what page of resources to return next.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ResourceMarker {
            get {
                try {
                        return obj.getResourceMarker();
                }
                catch(ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
            set {
                try {
                        obj.setResourceMarker(value);
                }
                catch(ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
        }

        [Browsable(false)]
        [Category("GoogleDrive")]
        [Description("A collection of resources.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GDriveResourceList Resources {
            get {
                try {
                        // A new wrapper is built on every read. Cache it in a local when looping
                        // rather than reading the property each time.
                        return new GDriveResourceList(obj.getResources(), false);
                }
                catch(ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
        }

        /// <summary>
        /// The resumable upload URL.
        /// </summary>
       [Browsable(false)]
       [Category("GoogleDrive")]
       [DefaultValue("")]
       [Description("The resumable upload URL.")]
       [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
       public string ResumeURL {
           get {
               try {
                       return obj.getResumeURL();
               }
               catch(ApiException e) {
                   throw new CloudStorageException(e, "GoogleDrive");
               }
           }
           set {
               try {
                       // ResumeURL holds the resumable upload URL. Keep its value to continue an
                       // upload later with the same URL.
                       obj.setResumeURL(value);
               }
               catch(ApiException e) {
                   throw new CloudStorageException(e, "GoogleDrive");
               }
           }
       }

        /// <summary>
        /// The shared drive to list file and folder resources for.
        /// </summary>
       [Browsable(false)]
       [Category("GoogleDrive")]
       [DefaultValue("")]
       [Description("The shared drive to list file and folder resources for.")]
       [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
       public string SharedDrive {
           get {
               try {
                       return obj.getSharedDrive();
               }
               catch(ApiException e) {
                   throw new CloudStorageException(e, "GoogleDrive");
               }
           }
           set {
               try {
                       obj.setSharedDrive(value);
               }
               catch(ApiException e) {
                   throw new CloudStorageException(e, "GoogleDrive");
               }
           }
       }

        /// <summary>
        /// A marker when shared drives are paged.
        /// </summary>
       [Browsable(false)]
       [Category("GoogleDrive")]
       [DefaultValue("")]
       [Description("A marker when shared drives are paged.")]
       [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
       public string SharedDriveMarker {
           get {
               try {
                       return obj.getSharedDriveMarker();
               }
               catch(ApiException e) {
                   throw new CloudStorageException(e, "GoogleDrive");
               }
           }
           set {
               try {
                       obj.setSharedDriveMarker(value);
               }
               catch(ApiException e) {
                   throw new CloudStorageException(e, "GoogleDrive");
               }
           }
       }

        /// <summary>
        /// A collection of shared drives.
        /// </summary>
       [Browsable(false)]
       [Category("GoogleDrive")]
       [Description("A collection of shared drives.")]
       [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
       public GDriveSharedDriveList SharedDrives {
           get {
               try {
                       // This wrapper is built with true, while the Resources and QueryParams
                       // wrappers use false.
                       return new GDriveSharedDriveList(obj.getSharedDrives(), true);
               }
               catch(ApiException e) {
                   throw new CloudStorageException(e, "GoogleDrive");
               }
           }
       }

        /// <summary>
        /// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
        /// </summary>
        [Browsable(true)]
        [Category("GoogleDrive")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
        [Editor(typeof(nsoftware.@async.CloudStorage.CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public Certificate SSLAcceptServerCert {
            get {
                try {
                        CertificateHandle c_retVal = obj.wk();
                        // A null handle maps to null, so an unset certificate reads as null rather
                        // than as an empty Certificate.
                        return (c_retVal != null) ? new Certificate(c_retVal) : null;
                }
                catch(ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
            set {
                try {
                        // Setting null clears the accepted certificate.
                        obj.JJ((value != null) ? value.Unwrap() : null);
                }
                catch (ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLAcceptServerCert() {
            // The designer writes this property only when a certificate is set, so an unset
            // certificate leaves no entry in generated code.
            return SSLAcceptServerCert != null;
        }


        /// <summary>
        /// The certificate to be used during Secure Sockets Layer (SSL) negotiation.
        /// </summary>
        [Browsable(true)]
        [Category("GoogleDrive")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Description("The certificate to be used during Secure Sockets Layer (SSL) negotiation.")]
        [Editor(typeof(nsoftware.@async.CloudStorage.CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public Certificate SSLCert {
            get {
                try {
                        CertificateHandle c_retVal = obj.ww();
                        return (c_retVal != null) ? new Certificate(c_retVal) : null;
                }
                catch(ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
            set {
                try {
                        obj.JD((value != null) ? value.Unwrap() : null);
                }
                catch (ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLCert() {
            // The getter builds a new Certificate each time, so this check costs one native read
            // per serialization.
            return SSLCert != null;
        }

        /// <summary>
        /// The Secure Sockets Layer/Transport Layer Security (SSL/TLS) implementation to use.
        /// </summary>
        [Browsable(true)]
        [Category("GoogleDrive")]
        [DefaultValue(GoogleDriveSSLProviders.sslpAutomatic)]
        [Description("The Secure Sockets Layer/Transport Layer Security (SSL/TLS) implementation to use.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public GoogleDriveSSLProviders SSLProvider {
            get {
                try {
                        // The integer is cast without a range check, so a value outside the enum
                        // comes back as an undefined GoogleDriveSSLProviders member.
                        return (GoogleDriveSSLProviders) obj.wt();
                }
                catch(ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
            set {
                try {
                        // The enum is passed as its underlying integer, so enum member values must
                        // match what setSSLProvider expects.
                        obj.JF((int) value);
                }
                catch(ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
        }


        /// <summary>
        /// The server certificate for the last established connection.
        /// </summary>
        /// <remarks>
        /// When this property is queried after a connection has been established, it will return the server's Certificate.
        /// </remarks>
        [Browsable(true)]
        [Category("GoogleDrive")]
        [Description("The server certificate for the last established connection.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [ReadOnly(true)]
        public Certificate SSLServerCert {
            get {
                try {
                        CertificateHandle c_retVal = ((HttpProxyTunnel)obj).wi();
                        return (c_retVal != null) ? new Certificate(c_retVal) : null;
                }
                catch(ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLServerCert() {
            // Always false because the server certificate exists only at run time after a
            // connection and the property is read-only.
            return false;
        }

        /// <summary>
        /// The byte offset from which to start the upload or download.
        /// </summary>
       [Browsable(false)]
       [Category("GoogleDrive")]
       [DefaultValue(0L)]
       [Description("The byte offset from which to start the upload or download.")]
       [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
       public long StartByte {
           get {
               try {
                       return obj.StartByte;
               }
               catch(ApiException e) {
                   throw new CloudStorageException(e, "GoogleDrive");
               }
           }
           set {
               try {
                       // The offset is passed through unchecked. Any validation, such as rejecting
                       // negative values, happens in setStartByte.
                       obj.StartByte = value;
               }
               catch(ApiException e) {
                   throw new CloudStorageException(e, "GoogleDrive");
               }
           }
       }

        /// <summary>
        /// The timeout for the component.
        /// </summary>
        [Browsable(true)]
        [Category("GoogleDrive")]
        [DefaultValue(60)]
        [Description("The timeout for the component.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int Timeout {
            get {
                try {
                        return obj.jV();
                }
                catch(ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
            set {
                try {
                        // The value is passed through unchanged. The designer default is 60.
                        obj.hY(value);
                }
                catch(ApiException e) {
                    throw new CloudStorageException(e, "GoogleDrive");
                }
            }
        }

        /// <summary>
        /// Whether to use resumable uploads.
        /// </summary>
       [Browsable(false)]
       [Category("GoogleDrive")]
       [DefaultValue(false)]
       [Description("Whether to use resumable uploads.")]
       [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
       public bool UseResumableUpload {
           get {
               try {
                       return obj.R;
               }
               catch(ApiException e) {
                   throw new CloudStorageException(e, "GoogleDrive");
               }
           }
           set {
               try {
                       // This is designer-hidden, so it has to be set in code before an upload
                       // starts.
                       obj.R = value;
               }
               catch(ApiException e) {
                   throw new CloudStorageException(e, "GoogleDrive");
               }
           }
       }
        ///<summary>
        ///   Adds the given parent identifiers to the given resource's list of parents.
        ///</summary>
        /// <param name="resourceId"> Id of the resource.</param>
        /// <param name="parentIds"> Comma separated list of parent Ids to be added.</param>
        public Task AddParents(string resourceId, string parentIds) {
            // This overload passes CancellationToken.None, so the call can only be stopped through
            // Interrupt.
            return AddParents(resourceId, parentIds, CancellationToken.None);
        }

        ///<summary>
        ///   Adds a query parameter to the service call.
        ///</summary>
        /// <param name="name"> The name of the query parameter.</param>
        /// <param name="value"> The value of the query parameter.</param>
        public Task AddQueryParam(string name, string value) {
            return AddQueryParam(name, value, CancellationToken.None);
        }

        ///<summary>
        ///   Add a member to a shared drive.
        ///</summary>
        /// <param name="sharedDriveId"> The shared drive to add the member to.</param>
        /// <param name="role"> The role for the new member.</param>
        /// <param name="permissionType"> The permission type of the shared drive member.</param>
        /// <param name="email"> The email address of the new member.</param>
        public Task<string> AddSharedDriveMember(string sharedDriveId, int role, int permissionType, string email) {
            return AddSharedDriveMember(sharedDriveId, role, permissionType, email, CancellationToken.None);
        }

        ///<summary>
        ///   Authorizes access to the Google Drive service.
        ///</summary>
        public Task Authorize() {
            return Authorize(CancellationToken.None);
        }

        ///<summary>
        ///   Calculates a URL to request consent to access from the appropriate OAuth 2.0 end-point.
        ///</summary>
        public Task CalcAuthorization() {
            return CalcAuthorization(CancellationToken.None);
        }

        public Task<string> Config(string configurationString) {
            return Config(configurationString, CancellationToken.None);
        }

        ///<summary>
        ///   Copies the given resource in Google Drive.
        ///</summary>
        /// <param name="resourceId"> Id of the resource to be copied.</param>
        /// <param name="newName"> The new name for the file being copied.</param>
        /// <param name="parentIds"> Comma separated list of parent Ids for the new file.</param>
        public Task<string> CopyResource(string resourceId, string newName, string parentIds) {
            return CopyResource(resourceId, newName, parentIds, CancellationToken.None);
        }

        ///<summary>
        ///   Create a folder with the given name.
        ///</summary>
        /// <param name="name"> The name to give the created folder.</param>
        /// <param name="parentIds"> Comma separated list of parent Ids to which the folder should be added.</param>
        public Task<string> CreateFolder(string name, string parentIds) {
            return CreateFolder(name, parentIds, CancellationToken.None);
        }

        ///<summary>
        ///   Create a shared drive.
        ///</summary>
        /// <param name="name"> The name of the shared drive to be created.</param>
        /// <param name="requestId"> The request id for the creation of the shared drive.</param>
        public Task<string> CreateSharedDrive(string name, string requestId) {
            return CreateSharedDrive(name, requestId, CancellationToken.None);
        }

        ///<summary>
        ///   Deletes the given resource from Google Drive.
        ///</summary>
        /// <param name="resourceId"> The Id of resource to delete.</param>
        public Task DeleteResource(string resourceId) {
            return DeleteResource(resourceId, CancellationToken.None);
        }

        ///<summary>
        ///   Deletes a shared drive.
        ///</summary>
        /// <param name="sharedDriveId"> The shared drive.</param>
        public Task DeleteSharedDrive(string sharedDriveId) {
            return DeleteSharedDrive(sharedDriveId, CancellationToken.None);
        }

        ///<summary>
        ///   Downloads the contents of a resource from Google Drive.
        ///</summary>
        /// <param name="resourceId"> The id of the resource to download.</param>
        /// <param name="mimeType"> The MIME type of the downloaded resource.</param>
        public Task DownloadFile(string resourceId, string mimeType) {
            return DownloadFile(resourceId, mimeType, CancellationToken.None);
        }

        ///<summary>
        ///   Permanently deletes all trashed resources in the user account.
        ///</summary>
        public Task EmptyTrash() {
            return EmptyTrash(CancellationToken.None);
        }

        ///<summary>
        ///   Retrieves the account information for the current user.
        ///</summary>
        public Task GetAccountInfo() {
            return GetAccountInfo(CancellationToken.None);
        }

        ///<summary>
        ///   Retrieve the current change marker.
        ///</summary>
        public Task GetCurrentChangeMarker() {
            return GetCurrentChangeMarker(CancellationToken.None);
        }

        ///<summary>
        ///   Retrieves information about the given permission set.
        ///</summary>
        /// <param name="resourceId"> The Id of the resource whose permissions are to be retrieved.</param>
        /// <param name="permissionId"> The Id of the permission record to retrieve.</param>
        public Task GetPermissionInfo(string resourceId, string permissionId) {
            return GetPermissionInfo(resourceId, permissionId, CancellationToken.None);
        }

        ///<summary>
        ///   Retrieves information for a specified resource.
        ///</summary>
        /// <param name="resourceIds"> Comma separated list of resources to be retrieved.</param>
        public Task GetResourceInfo(string resourceIds) {
            return GetResourceInfo(resourceIds, CancellationToken.None);
        }

        ///<summary>
        ///   Retrieves information for a specified shared drive.
        ///</summary>
        /// <param name="sharedDriveId"> The shared drive id.</param>
        public Task GetSharedDriveInfo(string sharedDriveId) {
            return GetSharedDriveInfo(sharedDriveId, CancellationToken.None);
        }

        ///<summary>
        ///   Retrieve the upload status of a resource uploaded to Google Drive.
        ///</summary>
        public Task GetUploadStatus() {
            return GetUploadStatus(CancellationToken.None);
        }

        ///<summary>
        ///   This method interrupts the current action.
        ///</summary>
        public Task Interrupt() {
            return Interrupt(CancellationToken.None);
        }

        ///<summary>
        ///   Get all of the changes for an account.
        ///</summary>
        public Task ListChanges() {
            return ListChanges(CancellationToken.None);
        }

        ///<summary>
        ///   Get all of the children resources of a folder resource.
        ///</summary>
        /// <param name="folderIds"> The Ids of folders to be listed.</param>
        public Task ListChildren(string folderIds) {
            return ListChildren(folderIds, CancellationToken.None);
        }

        ///<summary>
        ///   Get the parents of a resource.
        ///</summary>
        /// <param name="resourceId"> The Id of the resource.</param>
        public Task ListParents(string resourceId) {
            return ListParents(resourceId, CancellationToken.None);
        }

        ///<summary>
        ///   Get the permission sets for a resource.
        ///</summary>
        /// <param name="resourceId"> The Id of the resource to get permissions for.</param>
        public Task ListPermissions(string resourceId) {
            return ListPermissions(resourceId, CancellationToken.None);
        }

        ///<summary>
        ///   Get all the resources (files and folders) that exist in the account.
        ///</summary>
        public Task ListResources() {
            return ListResources(CancellationToken.None);
        }
    }
}
