/*
 * Builds Google Drive v3 request paths and JSON bodies for copying files, creating folders and
 * shared drives, emptying trash, deleting files, revisions or shared drives, and downloading a
 * file. The create and copy methods first check their arguments. They open a body with ebf.pY,
 * write fields, close it with ebf.pD, and hand the path and ebf.J() to M with code 2. They then
 * read the new id at "/json/id". The delete methods hand M code 6 and an empty body.
 */
using System;
using System.Threading.Tasks;
namespace CloudStorage{
internal partial class DriveClient : DriveClientBase, ICloudStorage, IEventSource, IStorageClient
{
  public async Task cH() {
    // The "prompt" field is set to "consent" only when ejl.E().n() holds and no prompt value
    // exists yet, so a prompt that is already present is never replaced.
    if (this.ejl.E().n() && this.ejl.EN("prompt").Length == 0) {
      ((OAuthClient3)this.ejl).r().Add(new ResponseField("prompt", "consent"));
    }
    await this.ejl.M(true);
    this.ev(this.ejl.r());
  }

  /// <summary>
  /// For fileId "abc" the path becomes "/drive/v3/files/abc/copy". newName is required, while
  /// parentId is split by q on commas into queryParams and written as the "parents" field.
  /// </summary>
  public async Task<string> L(string fileId, string newName, string parentId) {
    this.c(fileId, "Must specify a resource Id when calling this method.", true);
    this.oP(newName, "Must specify a new name when calling this method.");
    TextBuffer pathBuilder = new TextBuffer();
    JsonWriter queryParams = new JsonWriter();
    pathBuilder.E("/drive/v3/files");
    pathBuilder.L('/');
    pathBuilder.mU(fileId);
    pathBuilder.x("/copy");
    this.q(parentId, ",", queryParams);
    this.oQ("supportsAllDrives", "true");
    this.v();
    await this.ebf.pY();
    await this.c("name", newName);
    await this.S("parents", queryParams, 2);
    await this.n("modifiedTime", this.ejh.x(), 2);
    await this.ebf.pD();
    await this.M(pathBuilder.x(), 2, this.ebf.J());
    ((DriveClientBase)this).J("/json/id");
    return ((DriveClientBase)this).c();
  }
  /// <summary>
  /// The folder mime type is what makes Drive create a folder rather than a plain file.
  /// </summary>
  public async Task<string> w(string name, string parentId) {
    this.oP(name, "Must specify a name when calling this method.");
    JsonWriter queryParams = new JsonWriter();
    this.q(parentId, ",", queryParams);
    this.oQ("supportsAllDrives", "true");
    this.v();
    await this.ebf.pY();
    await this.c("kind", "drive#file");
    await this.c("name", name);
    await this.c("mimeType", "application/vnd.google-apps.folder");
    await this.S("parents", queryParams, 2);
    await this.n("createdTime", this.X.x(), 2);
    await this.n("modifiedTime", this.ejh.x(), 2);
    // When eip is set and eij has an entry, the first DriveFileEntry supplies the description and
    // starred flag. It also supplies the created and modified times, but only where X or ejh has
    // F() of zero; otherwise an empty string is written for those fields.
    if (this.eip && this.eij.Count > 0) {
      DriveFileEntry existingFile = (DriveFileEntry)this.eij[0];
      await this.n("createdTime", this.X.F() > 0 ? "" : existingFile.L(), 2);
      await this.n("description", existingFile.r(), 2);
      await this.n("modifiedTime", this.ejh.F() > 0 ? "" : existingFile.n(), 2);
      await this.n("starred", existingFile.hL() ? "true" : "", 4);
    }
    await this.ebf.pD();
    await this.M("/drive/v3/files", 2, this.ebf.J());
    ((DriveClientBase)this).J("/json/id");
    return ((DriveClientBase)this).c();
  }
  /// <summary>
  /// No file id is used, so the request targets "/drive/v3/files/trash" itself with code 6 and no
  /// body.
  /// </summary>
  public async Task o() {
    TextBuffer pathBuilder = new TextBuffer();
    pathBuilder.E("/drive/v3/files");
    pathBuilder.x("/trash");
    await this.M(pathBuilder.x(), 6, "");
  }

  public async Task<string> o(string name, string requestId) {
    this.oP(name, "Must specify a name when calling this method.");
    // requestId must be non-empty and goes to oQ rather than into the JSON body.
    this.oP(requestId, "Must specify a non-empty request Id when calling this method.");
    this.oQ("requestId", requestId);
    this.v();
    await this.ebf.pY();
    await this.c("kind", "drive#drive");
    await this.c("name", name);
    await this.ebf.pD();
    await this.M("/drive/v3/drives", 2, this.ebf.J());
    ((DriveClientBase)this).J("/json/id");
    return ((DriveClientBase)this).c();
  }
  public async Task c(string fileId) {
    this.c(fileId, "Must specify a resource Id when calling this method.", true);
    TextBuffer pathBuilder = new TextBuffer();
    pathBuilder.E("/drive/v3/files");
    pathBuilder.L('/');
    pathBuilder.mU(fileId);
    this.oQ("supportsAllDrives", "true");
    // When eji holds text, the path becomes "/drive/v3/files/{fileId}/revisions/{revision}", so
    // only that revision is targeted instead of the whole file.
    if (this.eji.F() > 0) {
      pathBuilder.x("/revisions/");
      pathBuilder.mU(this.eji.x());
    }
    await this.M(pathBuilder.x(), 6, "");
  }
  public async Task Q(string driveId) {
    this.c(driveId, "Must specify a shared drive Id when calling this method.", true);
    TextBuffer pathBuilder = new TextBuffer();
    pathBuilder.E("/drive/v3/drives");
    pathBuilder.L('/');
    pathBuilder.mU(driveId);
    await this.M(pathBuilder.x(), 6, "");
  }
  public async Task Z(string fileId, string localPath) {
    this.c(fileId, "Must specify a resource Id when calling this method.", true);
    DriveFileEntry metadata = new DriveFileEntry();
    // Only mimeType and size are requested. An hp() value of 1 marks a folder, which is rejected
    // with error 607 before any path handling.
    await this.y(fileId, "mimeType,size", metadata);
    if (metadata.hp() == 1) throw new ApiException(607, "The specified resource is a folder and cannot be downloaded.");
    TextBuffer targetPath = new TextBuffer();
    TextBuffer sourcePath = new TextBuffer();
    targetPath.E(localPath);
    // With an empty localPath, the target starts from metadata.q() and FO fills both buffers. If
    // the target is still empty afterwards, the file goes to r with metadata.hg() instead.
    if (targetPath.F() == 0) {
      targetPath.E(metadata.q());
      this.FO(targetPath, sourcePath);
    }
    if (targetPath.F() > 0) {
      // K is overwritten with sourcePath and passed to dh only when K has content, sourcePath is
      // non-empty and both values, after v(), fail the mx comparison.
      if (((ComponentSettings)this).K.E() > 0 && sourcePath.F() > 0) {
        TextBuffer currentPath = new TextBuffer();
        TextBuffer newPath = new TextBuffer();
        currentPath.E(((ComponentSettings)this).K.g());
        newPath.mH(sourcePath);
        currentPath.v();
        newPath.v();
        if (!currentPath.mx(newPath.x())) {
          ((ComponentSettings)this).K.F(sourcePath.x());
          this.dh(((ComponentSettings)this).K);
        }
      }
      await this.L(fileId, targetPath.x());
    }
    else {
      await this.r(fileId, metadata.hg());
    }
  }
}
}
