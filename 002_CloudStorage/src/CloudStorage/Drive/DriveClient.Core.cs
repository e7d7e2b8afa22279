using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// The part of the Google Drive engine its other files lean on: its settings and state, the
    /// service URL (Config URL/HostName), the JSON body writers with a field filter, the resource
    /// query, download and export, the upload (metadata only, or a resumable session) and the
    /// permission role and type names.
    /// </summary>
    internal partial class DriveClient
    {
        /// <summary>The OAuth client of the Authorize flow.</summary>
        internal OAuthClient ejl;
        /// <summary>Created and modified time sent with new resources, revision of DeleteResource/downloads, fields an update sends.</summary>
        internal TextBuffer X = new TextBuffer(), ejh = new TextBuffer(), eji = new TextBuffer(), ejj = new TextBuffer();
        /// <summary>Resources (DriveFileEntry) of the last listing, the first one also what CreateFolder/UploadFile take their properties from.</summary>
        internal NameValueList eij = new NameValueList();
        /// <summary>IncludeFolderProperties, UseDomainAdminAccess, TransferOwnership.</summary>
        internal bool eip, ejf, eje;
        /// <summary>The upload data (when no local file is set) and the resumable session URL.</summary>
        internal ByteBuffer2 uploadData = new ByteBuffer2();
        internal TextBuffer resumeUrl = new TextBuffer();
        private string hostUrl = "https://www.googleapis.com";
        private readonly Dictionary<string, string> exportFormats = new Dictionary<string, string>
        {
            { "application/vnd.google-apps.document", "docx" }, { "application/vnd.google-apps.drawing", "png" },
            { "application/vnd.google-apps.spreadsheet", "xlsx" }, { "application/vnd.google-apps.presentation", "pptx" },
        };

        public DriveClient(object owner, object context) : base(owner, context)
        {
            ejl = new OAuthClient(null, context, this);
            JJ("application/json");
        }

        internal override string GetBaseUrl() => hostUrl;

        protected internal override Task<string> ExecuteRequestAsync(CommandRequest request)
        {
            string format = request.F("DocsExportFormat") ? "application/vnd.google-apps.document" : request.F("DrawingsExportFormat") ? "application/vnd.google-apps.drawing"
                : request.F("SheetsExportFormat") ? "application/vnd.google-apps.spreadsheet" : request.F("SlidesExportFormat") ? "application/vnd.google-apps.presentation" : null;
            if (format != null)
            {
                if (request.H()) return Task.FromResult(exportFormats[format]);
                exportFormats[format] = request.U();
                return Task.FromResult("");
            }
            if (request.F("HostName") || request.F("URL"))
            {
                if (request.H()) return Task.FromResult(hostUrl);
                hostUrl = request.U().TrimEnd('/');
                return Task.FromResult("");
            }
            TextBuffer text = request.F("ClientCreatedTime") ? X : request.F("ClientModifiedTime") ? ejh : request.F("RevisionId") ? eji : null;
            if (text != null)
            {
                if (request.H()) return Task.FromResult(text.x());
                text.E(request.U());
                return Task.FromResult("");
            }
            if (request.F("TransferOwnership"))
            {
                if (request.H()) return Task.FromResult(eje ? "True" : "False");
                eje = request.J();
                return Task.FromResult("");
            }
            if (request.F("UseDomainAdminAccess"))
            {
                if (request.H()) return Task.FromResult(ejf ? "True" : "False");
                ejf = request.J();
                return Task.FromResult("");
            }
            if (request.F("IncludeFolderProperties"))
            {
                if (request.H()) return Task.FromResult(eip ? "True" : "False");
                eip = request.J();
                return Task.FromResult("");
            }
            if (request.F("UpdateResourceFields"))
            {
                if (request.H()) return Task.FromResult(ejj.x());
                ejj.E(request.U());
                return Task.FromResult("");
            }
            return base.ExecuteRequestAsync(request);
        }

        /// <summary>Takes the Authorization value the OAuth flow got.</summary>
        private void ev(string authorization) => jQ(authorization);

        /// <summary>The bit is set in flags.</summary>
        private static bool oX(int flags, int bit) => (flags & bit) == bit;

        // ---- the JSON body ----

        /// <summary>Writes a flag when no fields are named or name is one of them.</summary>
        private Task p(string name, bool value, JsonWriter fields) => fields.Count == 0 || fields.Contains(name) ? J(name, value) : Task.FromResult(0);
        /// <summary>Writes a value: with fields named, when name is one of them (even empty); else when it is not empty.</summary>
        private Task F(string name, string value, int type, JsonWriter fields)
        {
            if (fields.Count > 0) return fields.Contains(name) ? ebf.J(name, value ?? "", type) : Task.FromResult(0);
            return n(name, value, type);
        }

        // ---- names ----

        /// <summary>The role's API name (0 owner, 1 organizer, 2 fileOrganizer, 3 reader, 4 writer, 5 commenter).</summary>
        private void c(int role, TextBuffer name)
        {
            string[] names = { "owner", "organizer", "fileOrganizer", "reader", "writer", "commenter" };
            if (role < 0 || role >= names.Length) throw new ApiException(202, "Invalid role.");
            name.E(names[role]);
        }
        /// <summary>The grantee type's API name (0 user, 1 group, 2 domain, 3 anyone).</summary>
        private void b(int type, TextBuffer name)
        {
            string[] names = { "user", "group", "domain", "anyone" };
            if (type < 0 || type >= names.Length) throw new ApiException(202, "Invalid permission type.");
            name.E(names[type]);
        }

        // ---- resources ----

        /// <summary>Reads the resource's fields (GET files/{id}?fields=) into entry.</summary>
        internal async Task y(string fileId, string fields, DriveFileEntry entry)
        {
            oQ("fields", fields);
            oQ("supportsAllDrives", "true");
            await M("/drive/v3/files/" + Uri.EscapeDataString(fileId), 1, "");
            entry.x(fileId);
            if (await I("/json/id")) entry.id = c();
            if (await I("/json/name")) entry.name = c();
            if (await I("/json/mimeType")) entry.mimeType = c();
            if (await I("/json/size")) entry.size = W();
            if (await I("/json/description")) entry.description = c();
            if (await I("/json/createdTime")) entry.createdTime = c();
            if (await I("/json/modifiedTime")) entry.modifiedTime = c();
            if (await I("/json/starred")) entry.starred = r();
            if (await I("/json/trashed")) entry.trashed = r();
            if (await I("/json/copyRequiresWriterPermission")) entry.copyRequiresWriterPermission = r();
            if (await I("/json/parents"))
            {
                JsonWriter parents = new JsonWriter();
                F(parents);
                entry.parents = string.Join(",", parents);
            }
        }

        /// <summary>
        /// The export type of a Google document, from its export format setting ("ext" or
        /// "ext,mime/type"); the extension goes to extension. Other types give an empty type (a plain download).
        /// </summary>
        private void FO(TextBuffer mimeType, TextBuffer extension)
        {
            extension.T();
            string type = mimeType.x();
            if (type == "application/vnd.google-apps.form") { mimeType.E("application/zip"); return; }
            if (type == "application/vnd.google-apps.script") { mimeType.E("application/vnd.google-apps.script+json"); return; }
            if (!exportFormats.TryGetValue(type, out string format)) { mimeType.T(); return; }
            format = format.TrimStart('.');
            int comma = format.IndexOf(',');
            if (comma >= 0) { mimeType.E(format.Substring(comma + 1)); extension.E(format.Substring(0, comma)); return; }
            string[,] known =
            {
                { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" }, { "epub", "application/epub+zip" },
                { "htm", "text/html" }, { "html", "text/html" }, { "odt", "application/vnd.oasis.opendocument.text" }, { "pdf", "application/pdf" },
                { "rtf", "application/rtf" }, { "txt", "text/plain" }, { "zip", "application/zip" }, { "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" },
                { "png", "image/png" }, { "svg", "image/svg+xml" }, { "csv", "text/csv" }, { "ods", "application/vnd.oasis.opendocument.spreadsheet" },
                { "tsv", "text/tab-separated-values" }, { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
                { "odp", "application/vnd.oasis.opendocument.presentation" }, { "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            };
            for (int i = 0; i < known.GetLength(0); i++)
                if (string.Equals(known[i, 0], format, StringComparison.OrdinalIgnoreCase)) { mimeType.E(known[i, 1]); extension.E(format); return; }
            throw new ApiException(202, "Invalid export format: " + format);
        }

        /// <summary>Gives the local file its new name.</summary>
        private void dh(LocalFileName name) => ((ComponentSettings)this).r(name.g());

        /// <summary>Exports a Google document as mimeType (GET files/{id}/export) into the local file (an existing one only with Overwrite) or the data.</summary>
        private async Task L(string fileId, string mimeType)
        {
            if (x().Length > 0 && System.IO.File.Exists(x()) && !T()) throw new ApiException(118, "Local file already exists: " + x());
            oQ("mimeType", mimeType);
            try
            {
                Fp(true);
                await T("/drive/v3/files/" + Uri.EscapeDataString(fileId) + "/export", 1, "", false);
            }
            finally { wi(); }
            await B(uploadData, true);
        }

        /// <summary>Downloads the content (GET files/{id}[/revisions/{rev}]?alt=media), from StartByte when set; an existing local file is replaced only with Overwrite.</summary>
        private async Task r(string fileId, long size)
        {
            if (x().Length > 0 && System.IO.File.Exists(x()) && !T() && StartByte == 0) throw new ApiException(118, "Local file already exists: " + x());
            string path = "/drive/v3/files/" + Uri.EscapeDataString(fileId);
            if (eji.F() > 0) path += "/revisions/" + Uri.EscapeDataString(eji.x());
            oQ("alt", "media");
            oQ("supportsAllDrives", "true");
            if (StartByte > 0) of("Range", "bytes=" + StartByte.ToString(CultureInfo.InvariantCulture) + "-");
            try
            {
                Fp(true);
                Fq(true);
                await T(path, 1, "", false);
            }
            finally { wi(); }
            await B(uploadData, true);
        }

        /// <summary>
        /// Uploads the local file or the data as a new resource named fileName (or, with update set,
        /// the resource of entry): metadata only when there is no content, else a resumable session
        /// (POST/PATCH upload/drive/v3/files?uploadType=resumable) whose URL then takes the content
        /// (encrypted when an encryption password is set) from StartByte; a session URL already set
        /// (ResumeURL) is used as it is.
        /// </summary>
        private async Task I(string fileName, string parentId, DriveFileEntry entry, bool update)
        {
            if (R && StartByte > 0 && resumeUrl.F() == 0) throw new ApiException(609, "ResumeURL must be set before attempting to resume an upload.");
            long length = FG(uploadData);
            byte[] content = UploadContent(uploadData);
            if (length > 0 && wQ()) length = (content = Crypt(content, true)).Length;
            string mimeType = entry != null && entry.mimeType.Length > 0 ? entry.mimeType : uploadMimeType;
            if (parentId != null && entry == null)
            {
                entry = new DriveFileEntry();
                entry.parents = parentId;
            }
            else if (parentId != null && entry.parents.Length == 0) entry.parents = parentId;
            await WriteFileMetadataAsync(update ? entry.name : fileName, mimeType, entry, update);
            string id = update && entry != null ? entry.id : "";
            if (length == 0)
            {
                oQ("supportsAllDrives", "true");
                await M("/drive/v3/files" + (id.Length > 0 ? "/" + Uri.EscapeDataString(id) : ""), update ? 7 : 2, ebf.J());
                return;
            }
            if (resumeUrl.F() == 0 || StartByte == 0)
            {
                ifh = true;
                try
                {
                    of("X-Upload-Content-Length", length.ToString(CultureInfo.InvariantCulture));
                    if (mimeType.Length > 0) of("X-Upload-Content-Type", mimeType);
                    oQ("supportsAllDrives", "true");
                    oQ("uploadType", "resumable");
                    await M("/upload/drive/v3/files" + (id.Length > 0 ? "/" + Uri.EscapeDataString(id) : ""), id.Length > 0 ? 7 : 2, ebf.J());
                }
                finally
                {
                    ifh = false;
                    wr();
                }
                foreach (HeaderEntry h in responseHeaderList)
                    if (string.Equals(h.J(), "Location", StringComparison.OrdinalIgnoreCase)) resumeUrl.E(h.U());
                if (resumeUrl.F() == 0) throw new ApiException(600, "The server did not return an upload session URL.");
            }
            long from = Math.Min(StartByte, content.Length);
            byte[] rest = ByteSegmentFactory.c(content, (int)from, (int)(content.Length - from));
            if (from > 0) of("Content-Range", "bytes " + from.ToString(CultureInfo.InvariantCulture) + "-" + (content.Length - 1).ToString(CultureInfo.InvariantCulture) + "/" + content.Length.ToString(CultureInfo.InvariantCulture));
            if (mimeType.Length > 0) Av(mimeType);
            await WriteAsync(resumeUrl.x(), 5, rest, rest.Length, false);
            resumeUrl.T();
        }
    }
}
