/*
 * Adds a Dropbox-specific layer on top of DriveClientBase: a string-keyed option dispatcher, a
 * connect-style step, and three request methods. L maps each option name to a field, buffer or
 * base accessor, in both a set form and a get form. Names it does not match go first to
 * ContentReader and then to ExecuteRequestAsync. N, O and P share one pattern: they convert the
 * caller's path through V into a TextBuffer, send a request, select a JSON path with J, and return
 * what c() yields. M hands header text to Jb and then records ContentReader.r() through
 * SetAccountPath.
 */
using System;
using System.Threading.Tasks;

namespace CloudStorage
{
    internal partial class DropboxClient : DriveClientBase, IFileOperations, IEventSource, IStorageClient
    {
        /// <summary>
        /// Catch-all for option names L does not handle itself; it forwards the request unchanged
        /// to the base class.
        /// </summary>
        private Task<string> ReadOptionAsync(CommandRequest option) => base.ExecuteRequestAsync(option);

        private void SetAccountPath(string path) => base.jQ(path);

        private string GetCurrentPath() => base.df();

        public async Task I()
        {
            // Ne is awaited so that it finishes before base.J runs.
            await this.Ne();
            base.J();
        }

        /// <summary>
        /// Branches are tested top to bottom and the first matching name wins. In most branches, a
        /// false option.H() stores a value and a true one returns the current value as a string.
        /// Booleans come back as "True" or "False", and numeric settings come back through
        /// ToString.
        /// </summary>
        public async Task<string> L(CommandRequest option)
        {
            // These three names are answered only when option.H() is true. A set-form request for
            // them skips these branches, matches none of the later names, and reaches the
            // ContentReader or ReadOptionAsync fallback.
            if (option.F("AccountHomeNamespace") && option.H())
                return this.ecp.NamespaceId();
            else if (option.F("AccountHomePath") && option.H())
                return this.ecp.PathText();
            else if (option.F("AccountRootNamespace") && option.H())
                return this.ecp.ArgText();
            else if (option.F("AllowCopySharedFolders"))
            {
                if (!option.H())
                    this.ecs = option.J();
                else
                    return this.ecs ? "True" : "False";
            }
            else if (option.F("AllowFolderDownloads"))
            {
                if (!option.H())
                    this.ect = option.J();
                else
                    return this.ect ? "True" : "False";
            }
            else if (option.F("AllowOwnershipTransfers"))
            {
                if (!option.H())
                    this.ecu = option.J();
                else
                    return this.ecu ? "True" : "False";
            }
            else if (option.F("ClientModifiedTime"))
            {
                if (!option.H())
                    base.h.E(option.U());
                else
                    return base.h.x();
            }
            else if (option.F("CreateLinkExpiration"))
            {
                if (!option.H())
                    base.o.E(option.U());
                else
                    return base.o.x();
            }
            else if (option.F("CreateLinkPassword"))
            {
                if (!option.H())
                    base.Y.E(option.U());
                else
                    return base.Y.x();
            }
            else if (option.F("CreateLinkVisibility"))
            {
                // Visibility is stored as a number. P's password check depends on this same
                // setting when it is 2.
                if (!option.H())
                    base.I(option.L());
                else
                    return base.L().ToString() ?? "";
            }
            else if (option.F("DateFormat"))
            {
                if (!option.H())
                    this.ecx.E(option.U());
                else
                    return this.ecx.x();
            }
            else if (option.F("IfRevision"))
            {
                if (!option.H())
                    base.v(option.U());
                else
                    return base.U();
            }
            else if (option.F("IncludeDeleted"))
            {
                if (!option.H())
                    base.t = option.J();
                else
                    return base.t ? "True" : "False";
            }
            else if (option.F("IncludeMounted"))
            {
                if (!option.H())
                    this.ecz = option.J();
                else
                    return this.ecz ? "True" : "False";
            }
            else if (option.F("ListRevisionsMode"))
            {
                if (!option.H())
                    base.c(option.L());
                else
                    return base.A().ToString() ?? "";
            }
            else if (option.F("MaxResults"))
            {
                if (!option.H())
                    base.p(option.L());
                else
                    return base.eda.ToString() ?? "";
            }
            else if (option.F("MaxRevisionResults"))
            {
                if (!option.H())
                    base.g(option.L());
                else
                    return this.maxRevisionResults.ToString() ?? "";
            }
            else if (option.F("MaxSearchResults"))
            {
                if (!option.H())
                    base.B(option.L());
                else
                    return base.maxSearchResults.ToString() ?? "";
            }
            else if (option.F("MuteFileUploads"))
            {
                if (!option.H())
                    this.edb = option.J();
                else
                    return this.edb ? "True" : "False";
            }
            else if (option.F("PermanentlyDelete"))
            {
                if (!option.H())
                    base.a = option.J();
                else
                    return base.a ? "True" : "False";
            }
            else if (option.F("RecurseSubfolders"))
            {
                if (!option.H())
                    base.i = option.J();
                else
                    return base.i ? "True" : "False";
            }
            else if (option.F("RenameIfExists"))
            {
                if (!option.H())
                    base.DQ(option.J());
                else
                    return base.NJ() ? "True" : "False";
            }
            else if (option.F("ThumbnailFormat"))
            {
                if (!option.H())
                    base.Dv(option.L());
                else
                    return base.NI().ToString() ?? "";
            }
            else if (option.F("ThumbnailMode"))
            {
                if (!option.H())
                    base.Do(option.L());
                else
                    return base.NX().ToString() ?? "";
            }
            else if (option.F("ThumbnailSize"))
            {
                if (!option.H())
                    base.Dc(option.L());
                else
                    return base.NY().ToString() ?? "";
            }
            else if (option.F("AddDropboxPathHeaders"))
            {
                // The next three options keep Dropbox path-root and select-user values on this
                // client, so they never reach the base class.
                if (!option.H())
                    this.HasPathRoot = option.J();
                else
                    return this.HasPathRoot ? "True" : "False";
            }
            else if (option.F("DropboxRootPath"))
            {
                if (!option.H())
                    this.PathRootBuffer.E(option.U());
                else
                    return this.PathRootBuffer.x();
            }
            else if (option.F("DropboxNamespacePath"))
            {
                if (!option.H())
                    this.NamespaceIdBuffer.E(option.U());
                else
                    return this.NamespaceIdBuffer.x();
            }
            else if (option.F("SelectTeamUser"))
            {
                // A non-empty SelectUserBuffer makes M add a Dropbox-API-Select-User header line.
                if (!option.H())
                    this.SelectUserBuffer.E(option.U());
                else
                    return this.SelectUserBuffer.x();
            }
            else if ((this.ContentReader != null) && this.ContentReader.HandlesProperty(option))
            {
                return await this.ContentReader.GetPropertyAsync(option);
            }
            else if (option.F("LogLevel"))
            {
                // In set form the value goes to ContentReader first and then also to the base
                // request. Both layers therefore receive it, while a read only asks the base.
                if (!option.H())
                    await this.ContentReader.GetPropertyAsync(option);
                return await this.ReadOptionAsync(option);
            }
            else
                return await this.ReadOptionAsync(option);
            // Reached after any set-form branch above, so a set always returns an empty string.
            return "";
        }

        public async Task KO(string remotePath, string content, bool force)
        {
            this.I(this.j, remotePath, content, false);
        }

        public async Task M(bool force)
        {
            // The header is only rebuilt when a select-user value has been configured. Otherwise
            // the text from mz() is left untouched.
            if (this.SelectUserBuffer.F() > 0)
            {
                TextBuffer headerBuffer = new TextBuffer();
                headerBuffer.E(this.mz());
                // Inserts the \r\n separator only when existing header text is present and the mx
                // check fails. This keeps the new header on its own line instead of joined onto
                // the previous one.
                if ((headerBuffer.F() > 0) && !headerBuffer.mx("\r\n"))
                    headerBuffer.x("\r\n");
                headerBuffer.k("Dropbox-API-Select-User: %s", new object[] { this.SelectUserBuffer.x() });
                this.Jb(headerBuffer.x());
            }

            // ContentReader.M must finish before r() is read, because the account path stored next
            // comes from it.
            await this.ContentReader.M(true);
            this.SetAccountPath(this.ContentReader.r());
        }

        public async Task<string> N(string fromPath, string toPath)
        {
            TextBuffer fromBuffer = new TextBuffer();
            TextBuffer toBuffer = new TextBuffer();
            this.V("FromResource", fromPath, true, false, true, false, false, fromBuffer);
            // The target path uses edc for one of its flags, while the source path passes fixed
            // flags.
            this.V("ToResourcePath", toPath, true, true, this.edc, false, false, toBuffer);
            await this.l(fromBuffer.x(), toBuffer.x(), true);

            // J selects the response path first, so the following c() returns the new item's
            // metadata id.
            this.J("/json/metadata/id");
            return this.c();
        }

        public async Task<string> O(string folderPath)
        {
            TextBuffer pathBuffer = new TextBuffer();
            this.V("NewFolderPath", folderPath, true, true, false, false, false, pathBuffer);
            // The folder path is resolved before the JSON body is started, so the body carries the
            // resolved path.
            await this.ResolveUploadPath(pathBuffer);
            // Each pY is closed by a matching pD before ebf.J() supplies the body to the POST,
            // which is tagged with 2.
            base.v();
            await this.ebf.pY();
            await this.c("path", pathBuffer.x());
            // The autorename flag reuses edc, the same value N passes for its target path.
            await this.J("autorename", this.edc);
            await this.ebf.pD();
            await this.M("https://api.dropboxapi.com/2/files/create_folder_v2", 2, this.ebf.J());

            this.J("/json/metadata/id");
            return this.c();
        }

        public async Task<string> P(string resourcePath)
        {
            TextBuffer linkBuffer = new TextBuffer();
            this.V("Resource", resourcePath, true, true, true, false, false, linkBuffer);
            // This check happens before any request is built. With visibility 2 and an empty
            // CreateLinkPassword, ApiException 202 is thrown and nothing is sent.
            if ((this.ecw == 2) && (this.Y.F() == 0))
                throw new ApiException(202, "Must set CreateLinkPassword before calling this method when CreateLinkVisibility is set to 2.");

            base.v();
            await this.ebf.pY();
            await this.c("path", linkBuffer.x());
            // settings is a nested object. It is why two pY calls are later closed by two pD calls
            // before the body is sent.
            await this.ebf.r("settings");
            await this.ebf.pY();
            // linkBuffer is reused: it first held the resolved path, and p now overwrites it with
            // the visibility text for ecw.
            this.p(this.ecw, linkBuffer);
            await this.c("requested_visibility", linkBuffer.x());
            // The password is sent only for visibility 2. For example, with ecw equal to 1 the
            // buffer becomes empty, and link_password is written from that empty text.
            linkBuffer.E((this.ecw == 2) ? this.Y.x() : "");
            await this.n("link_password", linkBuffer.x(), 2);
            await this.n("expires", this.o.x(), 2);
            await this.ebf.pD();
            await this.ebf.pD();
            await this.M("https://api.dropboxapi.com/2/sharing/create_shared_link_with_settings", 2, this.ebf.J());

            // The created link's url field is selected and returned through c().
            this.J("/json/url");
            return this.c();
        }
    }
}
