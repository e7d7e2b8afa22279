/*
 * Holds the state of a OneDrive/SharePoint client built on the Microsoft Graph API, its validated
 * settings and the helpers that turn that state into request URLs and upload bookkeeping. The
 * constructor takes the host as the event listener when it implements IDriveListener, creates an
 * OAuthClient wired to the Microsoft identity platform endpoints and then calls ResetState to give
 * every field its default. The request path is built in two steps: AppendDriveSegment picks the
 * drive from driveId, groupId, siteIdentifier or userPrincipal, and BuildItemPath adds the item by
 * id, path, special folder or root. BuildRequestUrl then prefixes the Graph base and version and
 * rebuilds the query string. Several settings constrain one another: user id and parent id clear
 * each other, and the per-call URL switches are reset by da.
 */
namespace CloudStorage {
using System;
using CloudStorage;


  using System.Drawing.Imaging;

  internal partial class DriveClient2 : DriveClientBase, IDriveListener, IEventSource, IStorageClient {
    //Private fields

    
    private int listDrivesScope; 
    /// <summary>
    /// Reported by IsConnected; it is reset to false by ResetState.
    /// </summary>
    private bool isConnected;      
    private int maxResults;             
    private bool renameOnConflict;       
    private bool uploadPending;          
    protected internal bool sessionActive;      

    /// <summary>
    /// Holds the DriveInfoRecord objects given to AddListener; GetListeners hands out this same
    /// list and ResetState empties it.
    /// </summary>
    private NameValueList listeners = new NameValueList();  
    /// <summary>
    /// Its name/value pairs are passed to oQ at the start of every BuildRequestUrl call that isn't
    /// suppressed.
    /// </summary>
    private NameValueList driveItems = new NameValueList();    
    /// <summary>
    /// Holds the DriveItemRecord objects given to AddDriveEntry, which FindDriveEntry scans in
    /// order.
    /// </summary>
    private NameValueList driveEntries = new NameValueList();    
    private TextBuffer accessToken = new TextBuffer();     
    private TextBuffer userId = new TextBuffer();    
    private TextBuffer tenantId = new TextBuffer();   
    private TextBuffer sdkVersion = new TextBuffer();     
    private TextBuffer redirectUri = new TextBuffer();    
    private TextBuffer refreshToken = new TextBuffer();   
    private TextBuffer errorMessage = new TextBuffer();   
    private TextBuffer linkScope = new TextBuffer();   
    private TextBuffer driveId = new TextBuffer();   
    private TextBuffer driveRoot = new TextBuffer();   
    private TextBuffer graphBaseUrl = new TextBuffer();    
    private TextBuffer groupId = new TextBuffer();   
    private TextBuffer parentId = new TextBuffer();   
    private TextBuffer rootItemId = new TextBuffer();   
    private TextBuffer remoteId = new TextBuffer();   
    private TextBuffer remotePath = new TextBuffer();     
    private ByteBuffer2 contentBytes = new ByteBuffer2();    
    private TextBuffer uploadUrl = new TextBuffer();   
    private TextBuffer mimeType = new TextBuffer();     
    private TextBuffer description = new TextBuffer();     
    private TextBuffer siteIdentifier = new TextBuffer();     
    private TextBuffer createdBy = new TextBuffer();   
    private TextBuffer lastModified = new TextBuffer();   
    private TextBuffer expirationDateTime = new TextBuffer();   
    private TextBuffer userPrincipal = new TextBuffer();   
    private TextBuffer specialFolder = new TextBuffer();    
    private TextBuffer fileName = new TextBuffer();
    private TextBuffer driveType = new TextBuffer();
    private TextBuffer drivePath = new TextBuffer();
    protected internal JsonWriter requestHeaders = new JsonWriter();     
    protected internal JsonWriter responseHeaders = new JsonWriter(); 


    private IDriveListener listener = null; // to refer to class that implements interface
    private TextBuffer conflictBehavior = new TextBuffer();
    // Property
		bool encodeQueryValues;
		bool isResumable;
		bool useCustomBase;
		bool suppressQueryBuild;
    int retryCount;
		OAuthClient authClient;

    // Constructors

    public DriveClient2(Object host, Object context)
      : base(host, context) {
        // If the host doesn't implement IDriveListener, listener stays null and FireDriveList
        // drops events.
        if (host is IDriveListener)
            listener = (IDriveListener)host;

        // The client passes itself as the third argument, so the OAuth helper is tied to this
        // instance.
        authClient = new OAuthClient(null, context, this);
        // These are the authorize and token endpoints of the Microsoft identity platform's common
        // tenant.
        authClient.B("https://login.microsoftonline.com/common/oauth2/v2.0/authorize", "https://login.microsoftonline.com/common/oauth2/v2.0/token", "");
        ResetState();
    }

    // Methods
    void ResetState() {
        encodeQueryValues = false;
        isResumable = false;
        this.useCustomBase = false;
        suppressQueryBuild = false;
        // The value -1 for retryCount and maxResults marks "not set"; SetMaxResults accepts -1 as
        // a valid value for this reason.
        retryCount = -1;
        isConnected = false;
        listDrivesScope = 0;
        renameOnConflict = false;
        maxResults = -1;
        uploadPending = false;
        sessionActive = false;
        JJ("application/json");
        JG(1);
        userId.T();
        conflictBehavior.T();
        tenantId.T();
        sdkVersion.E("0.0");
        this.redirectUri.T();
        refreshToken.T();
        errorMessage.T();
        // This default is one of the two values that SetLinkScope accepts.
        linkScope.E("anonymous");
        driveId.T();
        this.listeners.Clear();
        driveRoot.T();
        // This default is the same address that SetGraphBaseUrl falls back to.
        graphBaseUrl.E("https://graph.microsoft.com");
        groupId.T();
        ifg.Clear();
        parentId.T();
        rootItemId.T();
        remoteId.T();
        remotePath.T();
        driveEntries.Clear();
        contentBytes.g();
        uploadUrl.T();
        mimeType.T();
        description.T();
        siteIdentifier.T();
        createdBy.T();
        lastModified.T();
        expirationDateTime.T();
        this.accessToken.T();
        fileName.T();
        this.driveType.T();
        requestHeaders.O();
        responseHeaders.O();
        // The OAuth endpoints are set again only when ifa holds.
        if (ifa)
            authClient.B("https://login.microsoftonline.com/common/oauth2/v2.0/authorize", "https://login.microsoftonline.com/common/oauth2/v2.0/token", "");
    }

    /// <summary>
    /// The token is kept in accessToken, which df returns, before the base class receives it.
    /// </summary>
    public override void jQ(string value) {
        this.accessToken.E(value);
        base.jQ(value);
    }

    public override string df() {
        return this.accessToken.x();
    }

    public String GetUserId()
    {
        return userId.x();
    }

    public void SetUserId(string value)
    {
        // User id and parent id exclude each other: when W is positive for both the new value and
        // the current parent id, the parent id is cleared first. SetParentId mirrors this.
        if (W(value) > 0 && W(GetParentId()) > 0) {
            SetParentId("");
        }
        userId.E(value);
    }

    public String GetTenantId()
    {
        return tenantId.x();
    }

    public String GetSdkVersion() {
        return sdkVersion.x();
    }

    public String GetRedirectUri() {
        return this.redirectUri.x();
    }

    public String GetLinkScope() {
        return linkScope.x();
    }
    public void SetLinkScope(String value) {
        // A temporary buffer receives the value and has J applied before the check, and linkScope
        // is assigned only after the check passes. A rejected value (ApiException 202) therefore
        // leaves the old scope in place.
        TextBuffer scope = new TextBuffer();
        scope.E(value);
        scope.J();

        if (!scope.mw("anonymous") && !scope.mw("organization"))
            throw new ApiException(202, "CreateLinkScope must be set to \"anonymous\" or \"organization\".");

        linkScope.E(scope.x());
    }

    public String GetDriveId() {
        return driveId.x();
    }

    public void SetDriveId(String value) {
        driveId.E(value);
        
    }

    public virtual NameValueList GetListeners() {
        return this.listeners;
    }

    public String GetDriveRoot() {
        return driveRoot.x();
    }

    public void SetDriveRoot(String value) {
        driveRoot.E(value);
    }

    public String GetGraphBaseUrl() {
        return graphBaseUrl.x();
    }

    public void SetGraphBaseUrl(String value) {
        graphBaseUrl.E(value);
        // When F() then gives 0, the default Graph address is restored. When mx("/") holds, U
        // trims the end, so "/v1.0" appended in BuildRequestUrl does not follow a doubled
        // separator.
        graphBaseUrl.c();
        if (graphBaseUrl.F() == 0) {
            graphBaseUrl.E("https://graph.microsoft.com");
        } else if (graphBaseUrl.mx("/"))
            graphBaseUrl.U(0, graphBaseUrl.F() - 1);
    }

    public int GetListDrivesScope() {
        return listDrivesScope;
    }

    public void SetListDrivesScope(int value) {
        // Only 0, 1 and 2 are accepted; any other value throws ApiException 202 and leaves the
        // field unchanged.
        if (value < 0 || value > 2)
            throw new ApiException(202, "ListDrivesScope must be set to 0, 1, or 2.");
        else
            listDrivesScope = value;
    }

    public int GetMaxResults() {
        return maxResults;
    }

    public void SetMaxResults(int value) {
        // Worked cases: -1 passes, 0 fails, 1 and 1000 pass, and 1001 fails with ApiException 202.
        if ((value == -1 || value >= 1) && value <= 1000)
            this.maxResults = value;
        else
            throw new ApiException(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
    }

    public String GetParentId() {
        return parentId.x();
    }

    public void SetParentId(String value) {
        // This is the mirror of SetUserId: a non-empty parent id clears a non-empty user id first.
        if (W(value) > 0 && W(GetUserId()) > 0) {
            SetUserId("");
        }
        parentId.E(value);
    }

    public NameValueList GetDriveItems() {
        return driveItems;
    }
    public String GetRootItemId() {
        return iew.x();
    }

    public void SetRootItemId(String value) {
        iew.E(value);
    }

    public String GetRemoteId() {
        return remoteId.x();
    }

    public void SetRemoteId(String value) {
        remoteId.E(value);
    }

    public String GetRemotePath() {
        return remotePath.x();
    }

    public void SetRemotePath(String value) {
        remotePath.E(value);
    }

    public bool IsRenameOnConflict() {
        return renameOnConflict;
    }

    public void SetRenameOnConflict(bool value) {


        renameOnConflict = value;
    }

    public byte[] GetContentBytes() {
        return contentBytes.v();
    }

    public void SetContentBytes(byte[] value) {
        contentBytes.S(value);
    }

    public String GetUploadUrl() {
        return uploadUrl.x();
    }

    public void SetUploadUrl(String value) {
        uploadUrl.E(value);
    }

    public virtual NameValueList GetDriveEntries() {
        return driveEntries;
    }


    public String GetMimeType() {
        return mimeType.x();
    }

    public void SetMimeType(String value) {
     
        mimeType.E(value);
    }

    public String GetDescription() {
        return description.x();
    }

    public void SetDescription(String value) {
        description.E(value);
        
    }

    public String GetSiteIdentifier() {
        return siteIdentifier.x();
    }

    public void SetSiteIdentifier(String value) {
        siteIdentifier.E(value);
    }

    public OAuthData GetAuthClient() {
        // Returns what authClient.E() yields, typed as OAuthData.
        return authClient.E();
    }
    public bool IsConnected() {
        return isConnected;
    }

    #region Fire methods

    public void FireDriveList(String id, String name, String owner, int kind, String quota, String detail)
    {
        if (listener != null)
        {
            listener.FireDriveList(id, name, owner, kind, quota, detail);
        }
    }

    #endregion

    #region Other Events

    protected internal virtual void NotifyDriveList( String id, String name, String owner, int kind, String quota, String detail )
    {
        // This is a virtual hook, so a subclass can intercept drive events before they reach the
        // listener.
        FireDriveList( id, name, owner, kind, quota, detail );
    }

    #endregion

    #region Protected methods

    protected internal virtual void AddListener( DriveInfoRecord record )
    {
        this.listeners.Add( (Object)record );
    }

    protected internal virtual void ClearListeners()
    {
        this.listeners.Clear();
    }

    protected internal virtual void AddDriveEntry( DriveItemRecord entry )
    {
        driveEntries.Add( (Object)entry );
    }

    protected internal virtual void ClearDriveEntries()
    {
        driveEntries.Clear();
    }

    protected internal virtual int GetDriveEntryCount()
    {
        return driveEntries.Count;
    }

    protected internal virtual DriveItemRecord GetDriveEntry( int index )
    {
        // The cast holds for entries added through AddDriveEntry, which stores only
        // DriveItemRecord objects.
        return (DriveItemRecord)driveEntries[index];
    }

    private void AppendItemPath( string path, TextBuffer target )
    {
        // An empty path leaves target untouched.
        if ( W( path ) == 0 )
            return; // nothing to do

        TextBuffer normalized = new TextBuffer();
        normalized.E( path );
        normalized.mJ( "\t " );
        // The two-backslash pattern is handled before the single one, so a doubled separator
        // becomes one "/" rather than two.
        normalized.p( "\\\\", "/" );
        normalized.p( "\\", "/" );

        // A ":" marks Graph path addressing (as in root:/folder/file), and it is added only once,
        // however many segments follow.
        if ( !target.ma( ":" ) ) {
            target.L( ':' );
        }

        // Joins the two parts with exactly one "/": a duplicate leading slash is dropped, or a
        // missing one is added.
        if ( target.mx( "/" ) && normalized.mO( "/" ) ) {
            normalized.z( 1 );
        }
        else if ( !target.mx( "/" ) && !normalized.mO( "/" ) ) {
            target.L( '/' );
        }

        target.mU( normalized.x() );
    }

    private void AppendDriveSegment( TextBuffer target )
    {
        // The drive is chosen by priority: driveId, then groupId, then siteIdentifier, then
        // userPrincipal, and finally the signed-in user's "/me/drive". For example, with both
        // driveId and groupId set, only "/drives/" plus the drive id is used.
        if ( driveId.F() > 0 ) {
            target.E( "/drives/" );
            target.mU( driveId.x() );
        }
        else if ( groupId.F() > 0 ) {
            target.E( "/groups/" );
            target.mU( groupId.x() );
            target.x( "/drive" );
        }
        else if ( siteIdentifier.F() > 0 ) {
            target.E( "/sites/" );
            target.mU( siteIdentifier.x() );
            target.x( "/drive" );
        }
        else {
            if ( userPrincipal.F() > 0 ) {
                target.O( "/users/%s/drive", new Object[] {
                   userPrincipal.x()
                } );
            }
            else {
                target.E( "/me/drive" );
            }
        }
    }
    
    private void BuildSelectedItemPath( String childName, String subPath, TextBuffer target )
    {
        BuildItemPath( childName, GetRemoteId(), GetRemotePath(), rootItemId.x(), subPath, target );
    }
    
    private void BuildItemPathById( String childName, String itemId, String itemPath, TextBuffer target )
    {
        BuildItemPath( childName, itemId, itemPath, "", "", target );
    }

    private void BuildItemPath( String childName, String itemId, String itemPath, String relativePath, String subPath, TextBuffer target )
    {
        this.AppendDriveSegment( target );

        // The item is chosen by priority: an item id (with relativePath below it), then an item
        // path under "/root", then a special folder, else the drive root itself.
        if ( W( itemId ) > 0 ) {
            target.x( "/items/" );
            target.mU( itemId );

            AppendItemPath( relativePath, target );
        }
        else if ( W( itemPath ) > 0 ) {
            target.x( "/root" );
            AppendItemPath( itemPath, target );
        }
        else if ( specialFolder.F() > 0 ) {
            target.k( "/special/%s", new Object[] {
               specialFolder.x()
            } );

            AppendItemPath( itemPath, target );
        }
        else {
            target.x( "/root" );
        }

        // The sub-path is appended after any of the branches, so BuildSelectedItemPath can address
        // a location below the selected item.
        AppendItemPath( subPath, target );

        if ( W( childName ) > 0 ) {
            // When path addressing is in use, the path is closed with ":" before the child name,
            // giving the form root:/folder:/child that Graph expects.
            if ( target.ma( ":" ) ) {
                if ( target.mx( "/" ) ) {
                    target.U( 0, target.F() - 1 );
                }
                target.L( ':' );
            }

            if ( !target.mx( "/" ) ) {
                target.L( '/' );
            }

            target.x( childName );
        }
    }

    private int ParseQuotaState( string value )
    {
        // Maps "normal", "nearing" and "critical" to 0, 1 and 2 when s returns 0 for them. Any
        // other value, including an empty one, maps to 3.
        if ( s( value, "normal" ) == 0 ) {
            return 0;
        }
        else if ( s( value, "nearing" ) == 0 ) {
            return 1;
        }
        else if ( s( value, "critical" ) == 0 ) {
            return 2;
        }
        else {
            return 3;
        }
    }

    private int ParseDriveType( string value )
    {
        // "personal" maps to 0 and "business" to 1; every other drive type maps to 2.
        if ( s( value, "personal" ) == 0 ) {
            return 0;
        }
        else if ( s( value, "business" ) == 0 ) {
            return 1;
        }
        else {
            return 2;
        }
    }

    private DriveItemRecord FindDriveEntry( String id, String path )
    {
        bool hasId = W( id ) > 0;
        // An entry matches by id when an id is given, otherwise by path. It returns the first
        // match in list order, or null when nothing matches.
        for ( int count = GetDriveEntryCount(), index = 0; index < count; index++ ) {
            DriveItemRecord entry = GetDriveEntry( index );
            // When an id is given, a path match is never considered, even if no id matches.
            if ( hasId && s( id, entry.r() ) == 0 )
                return entry;

            if ( !hasId && s( path, entry.FF() ) == 0 )
                return entry;
        }

        return null;
    }

    private void ParseUploadResponse()
    {
        TextBuffer range = new TextBuffer();

        // Reads the session expiry and the first entry of nextExpectedRanges from the
        // resumable-upload response.
        base.O.q( "/json/expirationDateTime" );
        expirationDateTime.E( base.O.T() );

        base.O.q( "/json/nextExpectedRanges/[1]" );
        range.E( base.O.T() ); 
        int dashIndex = range.mF( '-' );
        // The number before the dash becomes the next upload offset in base.m. For "327680-", the
        // dash is at 6 and the offset is 327680. A range with no dash, or one that starts with a
        // dash, throws ApiException 600.
        if ( dashIndex > 0 ) {
            range.U( 0, dashIndex );
            base.m = range.k();
        }
        else {
            throw new ApiException( 600, "Could not parse upload response." );
        }
    }

    private void SetConflictBehavior()
    {
        // Rename wins over ieu: renameOnConflict gives "rename" whatever ieu is, then ieu gives
        // "replace", and otherwise the result is "fail".
        conflictBehavior.E( renameOnConflict ? "rename" : ieu ? "replace" : "fail" );
    }

    private void RequireResourceSelected()
    {
        // Either a remote id or a remote path is enough; the error 604 is raised only when both
        // are empty.
        if ( remoteId.F() == 0 && remotePath.F() == 0 )
            throw new ApiException( 604, "A resource must be selected using RemoteId or RemotePath before attempting this operation." );
    }

    private void SetContentRangeHeader( long from, long to, long length )
    {
        TextBuffer header = new TextBuffer();
        // Follows the HTTP Content-Range form. For example, from 0, to 327679 and length 1000000
        // produce "Content-Range: bytes 0-327679/1000000" followed by CRLF.
        header.x( "Content-Range: bytes " );
        header.J( from );
        header.L( '-' );
        header.J( to );
        header.L( '/' );
        header.J( length );
        header.x( "\r\n" );

        Jb( header.x() );
    }

    private void BuildRequestUrl( string path, TextBuffer url )
    {
        // With useCustomBase set, the path is used as a full URL, with no Graph base and no
        // "/v1.0".
        if ( !this.useCustomBase ) {
            url.E( graphBaseUrl.x() );
            url.x( "/v1.0" );
        }

        url.x( path );
        url.H();

        // Suppressing query building returns before any pair is gathered or written, so the URL
        // keeps whatever query it already had.
        if ( suppressQueryBuild )
            return;

        int queryIndex;
        for ( int itemIndex = 0; itemIndex < driveItems.Count; itemIndex++ ) {
            NameValuePair pair = (NameValuePair) driveItems[itemIndex];
            oQ( pair.F(), pair.E() );
        }

        // An existing query is split on "&", each part is passed back to oQ, and the query is cut
        // off the URL so it can be rewritten from ifg below.
        queryIndex = url.mF( '?' );

        if ( queryIndex > -1 ) {
            JsonWriter parts = new JsonWriter();
            this.q( url.mQ( queryIndex + 1 ), "&", parts );
            url.U( 0, queryIndex );

            TextBuffer name = new TextBuffer();
            TextBuffer value = new TextBuffer();
            int partIndex = 0;
            while ( partIndex < parts.x() ) {
                name.E( parts.eh( partIndex ) );
                int equalsIndex = name.mF( '=' );
                // A part with no "=" or with "=" as its last character gets an empty value. A part
                // that starts with "=" has no name and is skipped.
                if ( equalsIndex < 0 || !( equalsIndex < name.F() - 1 ) ) {
                    value.T();
                }
                else if ( equalsIndex > 0 ) {
                    value.E( name.mQ( equalsIndex + 1 ) );
                    name.U( 0, equalsIndex );
                }
                else {
                    partIndex++;
                    continue;
                }

                if ( encodeQueryValues ) {
                    name.L();
                    value.L();
                    if ( ByteSegmentFactory.FZ( value.O() ) ) {
                        value.p( value.O() );
                    }
                }
                oQ( name.x(), value.x() );

                partIndex++;
            }
        }

        // Parameters are written in the order they appear in ifg, the first after '?' and each
        // later one after '&'.
        for ( int paramIndex = 0; paramIndex < ifg.Count; paramIndex++ ) {
            NameValuePair param = (NameValuePair) ifg[paramIndex];
            url.L( paramIndex > 0 ? '&' : '?' );
            url.mU( param.F() );
            url.L( '=' );
            url.mU( param.E() );
        }
    }

    private bool HasQueryParameter( String url, String parameter )
    {
        TextBuffer name = new TextBuffer();
        TextBuffer rest = new TextBuffer();
        rest.E( url );
        // Only the text after the first "?" is scanned.
        int position = rest.mT( "?" );

        if ( position < 0 )
            return false;

        rest.z( position + 1 );

        while ( rest.F() > 0 ) {
            position = rest.mT( "=" );

            // A part with no "=", or one that begins with "=", ends the scan. For example,
            // "?flag&tempauth=x" returns false, while "?a=1&tempauth=x" returns true.
            if ( position > 0 ) {
                name.M( rest.x(), position );
                name.H();

                if ( name.mw( parameter ) ) 
                    return true;

                position = rest.mT( "&" );
                if ( position < 0 ) {
                    rest.T();
                }
                else {
                    rest.z( position + 1 );
                }
            }
            else {
                break;
            }
        }

        return false;
    }

    protected internal override void da()
    {
        // Clears the per-call URL switches before the base runs, so they don't carry over into
        // later requests.
        this.suppressQueryBuild = this.useCustomBase = isResumable = encodeQueryValues = false;
        base.da();
    }

    #endregion

    #region Protected hooks

    public override void ApplyTempAuth(string url, bool[] flags)
    {
        if (HasQueryParameter(url, "tempauth"))
        {
            // For a URL carrying tempauth, the call goes to base.jQ and not to the override, so
            // the base gets an empty token while the accessToken field keeps its value.
            base.jQ("");
        }
        base.ApplyTempAuth(url, flags);
    }
    #endregion

}
}
