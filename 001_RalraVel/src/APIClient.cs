/*
 * Wraps a remote host's JSON REST API under api2/json for login, inventory reads, VM creation and
 * editing, snapshots, disk creation, task polling and raw-file upload. Login fills an ApiTicket,
 * and every later call sends its ticket as the PVEAuthCookie cookie and its CSRF token as a
 * header. Most calls put these on a fresh IPWorks REST object; the upload puts them on a fresh
 * HttpClient. Some reads go through ExecuteRestCall, which caps the wait at 45 seconds. Other
 * calls catch their own exceptions, log through GlobalFuntions.WriteError and return null, an
 * empty string or zero.
 */
using System;
using nsoftware.IPWorks;
using nsoftware.IPWorksIPC;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Threading;
using System.IO;
using System.Net.Http;
using System.Diagnostics;

namespace RalraVel
{
    public class APIClient
    {
        /// <summary>
        /// Watchdog limit used only by ExecuteRestCall. It is separate from the REST component's
        /// own Timeout (30 s by default), so a wrapped call hands control back to its caller after
        /// 45 s even if the component's timeout does not end the request.
        /// </summary>
        private const int RestWatchdogTimeoutSeconds = 45;

        /// <summary>
        /// Root of every request URL, built once in the constructor. The trailing slash lets
        /// relative paths such as "nodes" or "cluster/status" be appended by plain concatenation
        /// and resolved by HttpClient without losing the "json" segment.
        /// </summary>
        private string _baseUrl { get; set; }

        public string _Token { get; set; }

        public string _BaseURL { get; set; }

        public APIClient(string ip, string port)
        {
            _Token = "";
            _BaseURL = "";
            _baseUrl = $"https://{ip}:{port}/api2/json/";
        }

        /// <summary>
        /// Gives the upload path the same authentication the REST calls get from
        /// SetRestAuthorization: the ticket as a cookie and the CSRF token as a default header. The
        /// caller owns and disposes the returned client.
        /// </summary>
        private HttpClient GetHttpClient(ApiTicket ticket)
        {
            var handler = new HttpClientHandler
            {
                CookieContainer = new CookieContainer(),
                ServerCertificateCustomValidationCallback = (msg, cert, chain, errors) => true 
            };

            var client = new HttpClient(handler)
            {
                BaseAddress = new Uri(_baseUrl),
            };

            // The cookie is bound to BaseAddress, so only requests under that host and path carry
            // it. It is added after the client is built because the Uri is taken from
            // client.BaseAddress.
            handler.CookieContainer.Add(client.BaseAddress, new Cookie("PVEAuthCookie", ticket.ticket));

            // As a default header, the token is sent on every request from this client, including
            // the upload POST.
            client.DefaultRequestHeaders.Add("CSRFPreventionToken", ticket.CSRFPreventionToken);

            return client;
        }

        // Core upload method 
        public bool UploadRawToStorageViaHttp(ApiTicket ticket, string node, int vmid, string localPath, string storage, string remoteFileName, ref long bytesUploaded, ref double millisecondsTodo)
        {
            // Streams the file as a multipart POST to nodes/{node}/storage/{storage}/upload, sends
            // throttled progress over the pipe and checks for a user abort before each chunk.
            // Returns true only for a success status and a byte count equal to the file length.
            // The ref outputs get the bytes reported so far and the elapsed milliseconds on every
            // exit path, because both catch blocks fall through to the assignments at the end.
            var success = false;
            // Written by the progress callback during the POST and read after it returns. It stays
            // 0 if the request fails before the first chunk is written.
            long uploadedLocal = 0;
            // Stays 0 when an exception occurs before the POST returns, so a failed attempt
            // reports zero elapsed time.
            double duration = 0;
            string ControlAbort = null;

            GlobalFuntions.WriteLog($"[HTTP] Try to upload RAW file {localPath} to storage {storage} as {remoteFileName}");

            try
            {
                // Both using declarations dispose the client and the file stream when the try
                // block exits, whether the POST succeeds or throws.
                using var client = GetHttpClient(ticket);
                using var fileStream = new FileStream(localPath, FileMode.Open, FileAccess.Read);

                // Length measured when the file is opened; it is compared with uploadedLocal at
                // the end to detect a short send.
                var fileSize = fileStream.Length;
                // perfTimer times the whole request, up to the server's response. The separate
                // timerProgress only throttles progress messages.
                var perfTimer = Stopwatch.StartNew();
                
                var timerProgress = new Stopwatch();
                timerProgress.Start();

                // Runs after each chunk is written. It sends a progress line at most about once a
                // second, plus always once at the end, because the last chunk makes uploaded equal
                // total and the percent exactly 100.0. Example: a 10 MB file in 1 MB chunks gives
                // percents 10, 20, ... 100, and only those reached more than 1000 ms after the
                // previous message, plus 100, go out.
                var progressStream = new ProgressableStreamContent(fileStream, (uploaded, total) =>
                {
                    uploadedLocal = uploaded;

                    // Guards the division. An empty file never reaches this point anyway, because
                    // the first read returns 0 and no progress call is made.
                    if (total > 0)
                    {
                        double percent = ((double)uploaded / total) * 100.0;

                        if (timerProgress.ElapsedMilliseconds > 1000 || percent == 100)
                        {
                            timerProgress.Restart();
                            
                            var filename = storage + "/" + remoteFileName;
                            var progressMsg = JSONManager.PrepareToSendProgress(Operation.REVM, node, vmid.ToString(), filename, 26, percent, (long)uploaded, (long)total);
                            
                            // A null message from PrepareToSendProgress is skipped rather than
                            // sent.
                            if (progressMsg != null)
                                PipeManager.SendLineToClient(progressMsg);
                        }
                    }
                }, () =>
                {
                    // A non-null result from ControlIfAbortedByUser means the user aborted.
                    // Returning true makes SerializeToStreamAsync throw
                    // OperationCanceledException, and the method then returns false through one of
                    // the catch blocks.
                    ControlAbort = GlobalFuntions.ControlIfAbortedByUser(Operation.REVM);
                    return (ControlAbort != null);
                });

                // The form has a "content" field with the value "images" and a file part named
                // "filename" that carries remoteFileName as its file name. The file part streams
                // through ProgressableStreamContent.
                var form = new MultipartFormDataContent();
                form.Add(new StringContent("images"), "content");
                form.Add(progressStream, "filename", remoteFileName);

                string url = $"nodes/{node}/storage/{storage}/upload";

                // Blocks the calling thread until the response arrives; the progress and abort
                // callbacks run during this call.
                var response = client.PostAsync(url, form).GetAwaiter().GetResult();
                perfTimer.Stop();
                duration = perfTimer.ElapsedMilliseconds;

                // On a failure status the body is read only for the log, and false is returned
                // even if uploadedLocal already equals the file size.
                if (!response.IsSuccessStatusCode)
                {
                    var msg = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    GlobalFuntions.WriteError(Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString(), $"[HTTP] UploadRawToStorageViaHttp failed: {response.StatusCode} {msg}");
                    success = false;
                }
                else
                {
                    // A success status is not enough: the bytes written must equal the length
                    // measured at open time, otherwise a truncation error is logged.
                    success = (uploadedLocal == fileSize);

                    if (!success)
                        GlobalFuntions.WriteError(Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString(), $"[HTTP] Upload truncated: local={fileSize}, uploaded={uploadedLocal}");
                }
            }
            catch (OperationCanceledException)
            {
                GlobalFuntions.WriteLog("[HTTP] UploadRawToStorageViaHttp aborted by user");
                success = false;
            }
            catch (Exception ex)
            {
                var inner = ex.InnerException;
                while (inner != null) { inner = inner.InnerException; }

                var err = Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString();
                // Only the message of the first inner exception appears in the log.
                GlobalFuntions.WriteError(err, $"[HTTP] UploadRawToStorageViaHttp EX: {ex.Message} (Inner: {ex.InnerException?.Message})");
                success = false;
            }

            bytesUploaded = uploadedLocal;
            millisecondsTodo = duration;

            return success;
        }

        /// <summary>
        /// HttpContent that copies a source stream to the request body in fixed-size chunks,
        /// checking for an abort before each write and reporting progress after it. The content
        /// owns the source: disposing the content disposes the stream.
        /// </summary>
        public class ProgressableStreamContent : HttpContent
        {
            /// <summary>
            /// With the default 1 MB chunk, a 5 MB file takes five writes and makes five progress
            /// calls.
            /// </summary>
            private const int DefaultBufferSize = 1 * 1024 * 1024; // 1 MB

            private readonly Stream _source;
            private readonly int _bufferSize;
            private readonly Action<long, long> _progress;
            private readonly Func<bool> _isAbortRequested;

            public ProgressableStreamContent(Stream source, Action<long, long> progress, Func<bool> isAbortRequested, int bufferSize = DefaultBufferSize)
            {
                // A null source is rejected at once. A null progress or abort callback is replaced
                // by a no-op, so the copy loop can call both unconditionally.
                _source = source ?? throw new ArgumentNullException(nameof(source));
                _bufferSize = bufferSize;
                _progress = progress ?? ((sent, total) => { });
                _isAbortRequested = isAbortRequested ?? (() => false);
            }

            /// <summary>
            /// Expects the source at position 0. The byte count starts at zero while size is the
            /// full Length, so starting mid-stream would leave the last progress call below total.
            /// </summary>
            protected override async Task SerializeToStreamAsync(Stream target, TransportContext context)
            {
                var buffer = new byte[_bufferSize];
                long size = _source.Length;
                long uploaded = 0;
                int read;

                while ((read = await _source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    // The abort check comes after a chunk is read but before it is written, so
                    // that chunk is neither sent nor counted. Example: an abort noticed on the
                    // third 1 MB read leaves 2 MB sent and 2 MB reported.
                    if (_isAbortRequested())
                        throw new OperationCanceledException("Upload aborted by user.");

                    await target.WriteAsync(buffer, 0, read);
                    uploaded += read;

                    _progress(uploaded, size);
                }
            }

            /// <summary>
            /// Reports the whole source length so the body is sent with a known Content-Length.
            /// This needs a stream whose Length is available, as a FileStream's is.
            /// </summary>
            protected override bool TryComputeLength(out long length)
            {
                length = _source.Length;
                return true;
            }

            /// <summary>
            /// Disposes the source only on an explicit dispose, not from a finalizer, and then lets
            /// the base class clean up.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _source.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        private void Rest_OnSSLServerAuthentication(object sender, RESTSSLServerAuthenticationEventArgs e)
        {
            e.Accept = true;
        }

        /// <summary>
        /// Creates a new IPWorks REST component for each request, with the runtime license, HTTP
        /// compression, a JSON content type, the given timeout (30 s by default) and the
        /// OnSSLServerAuthentication handler. Nothing is shared between calls: GetNodeStorage, for
        /// example, builds one component for the listing and another for each storage.
        /// </summary>
        private REST GetRestClientSetted(int timeoutSeconds = 30)
        {
            var rest = new REST
            {
                RuntimeLicense = GlobalConstants.LicenseRuntime,
                From = "Ixlebex Backup"
            };

            rest.Config("AllowHTTPCompression=True");
            rest.Config("StringProcessingOptions=3");
            rest.ContentType = "application/json";
            rest.Timeout = timeoutSeconds;
            rest.OnSSLServerAuthentication += new REST.OnSSLServerAuthenticationHandler(Rest_OnSSLServerAuthentication);

            return rest;
        }

        /// <summary>
        /// Runs the call on a thread-pool task and waits up to RestWatchdogTimeoutSeconds. On
        /// timeout it logs a host-unreachable error and returns null while the task goes on in the
        /// background with its result dropped. An exception from the call arrives as an
        /// AggregateException; its inner message is logged as a generic error and null is returned.
        /// Callers therefore get null both for a timeout and for an error.
        /// </summary>
        private string ExecuteRestCall(string callerName, Func<string> call)
        {
            var task = Task.Run(call);
            try
            {
                if (!task.Wait(TimeSpan.FromSeconds(RestWatchdogTimeoutSeconds)))
                {
                    var code = Convert.ToInt32(CExitCodes.ERR_PROXMOX_HOST_UNREACHABLE).ToString();
                    GlobalFuntions.WriteError(code, $"{callerName}: nessuna risposta da Proxmox entro {RestWatchdogTimeoutSeconds}s (probabile problema di rete verso l'host)");
                    return null;
                }
                return task.Result;
            }
            catch (AggregateException agEx)
            {
                var ex = agEx.InnerException ?? agEx;
                if (GlobalVars.Debug)
                    Console.WriteLine(callerName + " EX: " + ex.Message);
                GlobalFuntions.WriteError(Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString(), callerName + " EX: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Adds the ticket cookie and sets the CSRF header. OtherHeaders is assigned, not appended
        /// to, so any extra headers set earlier on the same component are replaced.
        /// </summary>
        private void SetRestAuthorization(ref REST rest, ApiTicket Ticket)
        {
            var cookie = new HTTPCookie();
            cookie.Name = "PVEAuthCookie";
            cookie.Value = Ticket.ticket;

            rest.Cookies.Add(cookie);
            rest.OtherHeaders = "CSRFPreventionToken: " + Ticket.CSRFPreventionToken;
        }

        /// <summary>
        /// Posts username, password and realm "pam" as JSON to access/ticket. It copies
        /// data.username, data.CSRFPreventionToken and data.ticket into Ticket, and stamps the
        /// refresh time only when a ticket arrives. Returns true only if all three are found, but
        /// any field that is found is still written. A request or parse exception sets ErrorCode
        /// "000" and ErrorMessage. Ticket must be non-null, otherwise the first assignment throws
        /// and is reported as a login error.
        /// </summary>
        public bool Login(string user, string pwd, ref ApiTicket Ticket, ref string ErrorCode, ref string ErrorMessage)
        {
            ErrorCode = null;
            ErrorMessage = null;

            var response = false;
            var json = JSONManager.InitializeJSON();

            try
            {
                string par = "";
                // creo il json dei parametri
                try
                {
                    json.StartObject();
                    json.PutProperty("username", user, 2);
                    json.PutProperty("password", pwd, 2);
                    json.PutProperty("realm", "pam", 2);
                    json.EndObject();
                    json.Flush();

                    par = json.OutputData;
                }
                catch (Exception ex)
                {
                    if (GlobalVars.Debug) Console.WriteLine("Login " + ex.ToString());
                }


                // An empty par means building the JSON failed. No request is sent, and false comes
                // back with null error outputs.
                if (par != "")
                {
                    var rest = GetRestClientSetted();

                    rest.PostData = par;
                    rest.Post(_baseUrl + "access/ticket");
                    string tran = rest.TransferredData;

                    // An empty reply also returns false without setting ErrorCode or ErrorMessage.
                    if (tran != "")
                    {
                        json.Reset();
                        json.InputData = tran;
                        json.BuildDOM = true; //Must be true for XPaths to work
                        json.Parse();

                        // Starts as true, and each missing field turns it to false, so a partial
                        // reply still fills whatever fields are present.
                        response = true;

                        if (json.TryXPath("$.data.username"))
                            Ticket.username = json.XText;
                        else
                            response = false;
                        if (json.TryXPath("$.data.CSRFPreventionToken"))
                            Ticket.CSRFPreventionToken = json.XText;
                        else
                            response = false;
                        if (json.TryXPath("$.data.ticket"))
                        {
                            Ticket.ticket = json.XText;
                            Ticket.MarkAsRefreshed();
                        }
                        else
                        {
                            response = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorCode = "000";
                ErrorMessage = ex.Message;

                if (GlobalVars.Debug) Console.WriteLine("Do Login Error: " + ex.Message);
                var code = Convert.ToInt32(CExitCodes.ERR_PROXMOX_IPBACKUP_LOGIN).ToString();
                GlobalFuntions.WriteError(code, "Login Error: " + ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Joins data.version and data.repoid with a dot, so "V" and "R" give "V.R". With no
        /// version, null + "." makes the result start with ".". With neither field, or on an
        /// exception, it returns null.
        /// </summary>
        public string GetVersion(ApiTicket ticket)
        {
            string result = null;
            try
            {
                var rest = GetRestClientSetted();
                SetRestAuthorization(ref rest, ticket);

                rest.Get(_baseUrl + "version");

                var json = JSONManager.ParseJSONFromString(rest.TransferredData);
                if (json != null)
                {
                    if (json.TryXPath("$.data.version"))
                        result = json.XText;
                    if (json.TryXPath("$.data.repoid"))
                        result = result + "." + json.XText;
                }

            }
            catch (Exception ex)
            {
                if (GlobalVars.Debug) Console.WriteLine("GetVersion EX: " + ex.Message);
                GlobalFuntions.WriteError(Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString(), "GetVersion EX: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Returns the raw cluster/status body, or null on an exception. This call does not use the
        /// watchdog.
        /// </summary>
        public string GetClusterInfo(ApiTicket ticket)
        {
            string result = null;
            try
            {
                var rest = GetRestClientSetted();
                SetRestAuthorization(ref rest, ticket);

                rest.Get(_baseUrl + "cluster/status");
                result = rest.TransferredData;

            }
            catch (Exception ex)
            {
                if (GlobalVars.Debug) Console.WriteLine("Get cluster info Error: " + ex.Message);
                GlobalFuntions.WriteError(Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString(), "Get cluster info Error: EX: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Raw body of the nodes listing, fetched under the 45 s watchdog; null on timeout or
        /// error.
        /// </summary>
        public string GetAllNodes(ApiTicket ticket)
        {
            return ExecuteRestCall("GetAllNodes", () =>
            {
                var rest = GetRestClientSetted();
                SetRestAuthorization(ref rest, ticket);

                rest.Get(_baseUrl + "nodes");
                return rest.TransferredData;
            });
        }

        /// <summary>
        /// Returns an empty string, not null, on an exception, so callers that test only for null
        /// will not see the failure.
        /// </summary>
        public string GetStorageContent(string node, string storage, ApiTicket ticket)
        {
            string result = "";

            try
            {
                var rest = GetRestClientSetted();
                SetRestAuthorization(ref rest, ticket);

                rest.Get(_baseUrl + $"nodes/{node}/storage/{storage}/content");
                result = rest.TransferredData;

            }
            catch (Exception ex)
            {
                if (GlobalVars.Debug) Console.WriteLine("GetStorage EX:" + ex.ToString());
                GlobalFuntions.WriteError(Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString(), "GetStorage EX: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reads the cluster-level storage/{storage} path under the watchdog; the URL has no node
        /// segment.
        /// </summary>
        public string GetStorageInfo(string node, string storage, ApiTicket ticket)
        {
            return ExecuteRestCall("GetStorageInfo", () =>
            {
                var rest = GetRestClientSetted();
                SetRestAuthorization(ref rest, ticket);

                string url = _baseUrl + "storage/" + storage;
                rest.Get(url);

                return rest.TransferredData;
            });
        }

        /// <summary>
        /// Lists every storage, then builds {"data":[...]} with one object per named storage. An
        /// lvm or lvmthin entry with a vgname gets a "path" of /dev/{vgname}/ first, then all of
        /// its own properties, then active, enabled, used, total and avail from
        /// nodes/{node}/storage/{name}/status. A missing or non-array listing gives {"data":[]}. An
        /// exception in any request discards the whole result and returns null. The status requests
        /// run one after another, without the watchdog.
        /// </summary>
        public string GetNodeStorage(ApiTicket ticket, string node)
        {
            string result = null;

            try
            {
                var rest = GetRestClientSetted();
                SetRestAuthorization(ref rest, ticket);

                string url = _baseUrl + "storage";
                rest.Get(url);

                // Read the JSON data read from the API
                var jsonIn = JSONManager.ParseJSONFromString(rest.TransferredData);
                // Create the JSON object that will be populated with the enriched data
                var jsonOut = JSONManager.InitializeJSON();

                // Start the json object returned with the REST API
                jsonOut.StartObject();

                // Start the data array and assg a name
                jsonOut.PutName("data");
                jsonOut.StartArray();

                // Make sure that all values exist
                if (jsonIn != null && jsonIn.TryXPath("$.data") && jsonIn.XElementType == JSONXElementTypes.etArray)
                {
                    // For each storage type found in the API response 
                    for (var i = 0; i < jsonIn.XChildren.Count; i++)
                    {
                        string storageName = null;
                        string storageType = null;
                        string dataVgName = null;

                        // Each TryXPath moves the parser's cursor, and the loop condition reads
                        // XChildren.Count at the current cursor. This is why the cursor is reset
                        // to $.data before the next iteration.
                        if (jsonIn.TryXPath($"$.data[{i}].storage"))
                            storageName = jsonIn.XText;
                        if (jsonIn.TryXPath($"$.data[{i}].type"))
                            storageType = jsonIn.XText;
                        if (jsonIn.TryXPath($"$.data[{i}].vgname"))
                            dataVgName = jsonIn.XText;

                        // An entry without a storage name gets no output object and no status
                        // request.
                        if (string.IsNullOrEmpty(storageName))
                        {
                            // Moves the cursor back to the array so the loop's count is again the
                            // number of storages.
                            jsonIn.TryXPath($"$.data");
                            continue;
                        }

                        // Start a new json object to be added to the return data
                        jsonOut.StartObject();

                        // Check if is a type of storage that needs the path of the storage to import disks into
                        if (!string.IsNullOrEmpty(storageType))
                        {
                            // Example: type "lvmthin" with vgname "data" gives path "/dev/data/".
                            // Other types, or an empty vgname, get no path property.
                            if (storageType == "lvm" || storageType == "lvmthin")
                            {
                                if (!string.IsNullOrEmpty(dataVgName))
                                    jsonOut.PutProperty("path", "/dev/" + dataVgName + "/", 2);
                            }
                        }

                        // Through all sub properties (are serveral just for the current data object)
                        if (jsonIn.TryXPath($"$.data[{i}]"))
                        {
                            // Copies every property of the entry by name and text, after any path
                            // property.
                            for (var y = 0; y < jsonIn.XChildren.Count; y++)
                            {
                                var child = jsonIn.XChildren[y];

                                jsonOut.PutProperty(child.Name, child.XText, 2);
                            }
                        }

                        // Call the API to extract the storage disk status and add it to the existing response
                        var rest2 = GetRestClientSetted();
                        SetRestAuthorization(ref rest2, ticket);

                        // url is reused for the status request of this storage, so N storages cost
                        // N+1 requests in all.
                        url = _baseUrl + $"nodes/{node}/storage/{storageName}/status";
                        rest2.Get(url);

                        var jsoninner = JSONManager.ParseJSONFromString(rest2.TransferredData);
                        // When the status reply parses to null, the object is closed without
                        // status fields. Each status field is copied only if present.
                        if (jsoninner != null)
                        {
                            if (jsoninner.TryXPath("$.data.active"))
                                jsonOut.PutProperty("active", jsoninner.XText, 2);
                            if (jsoninner.TryXPath("$.data.enabled"))
                                jsonOut.PutProperty("enabled", jsoninner.XText, 2);
                            if (jsoninner.TryXPath("$.data.used"))
                                jsonOut.PutProperty("used", jsoninner.XText, 2);
                            if (jsoninner.TryXPath("$.data.total"))
                                jsonOut.PutProperty("total", jsoninner.XText, 2);
                            if (jsoninner.TryXPath("$.data.avail"))
                                jsonOut.PutProperty("avail", jsoninner.XText, 2);
                        }
                        jsonOut.EndObject();

                        // At this point the cursor sits on data[i] or one of its children. Without
                        // this reset, the next loop test would count that node's properties
                        // instead of the storages.
                        jsonIn.TryXPath($"$.data");
                    }
                }

                // Cose the json built
                jsonOut.EndArray();
                // Closes the array and the root object, then flushes so the built text is
                // available in OutputData.
                jsonOut.EndObject();
                jsonOut.Flush();

                result = jsonOut.OutputData;
            }
            catch (Exception ex)
            {
                if (GlobalVars.Debug) Console.WriteLine("GetNodeStorage EX:" + ex);
                GlobalFuntions.WriteError(Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString(), "GetNodeStorage EX: " + ex.Message);
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Raw body of nodes/{node}/qemu under the watchdog; null on timeout or error. The
        /// name-based CreateVm uses it to find the ids already taken.
        /// </summary>
        public string GetVMList(string node, ApiTicket ticket)
        {
            return ExecuteRestCall("GetVMList", () =>
            {
                var rest = GetRestClientSetted();
                SetRestAuthorization(ref rest, ticket);

                rest.Get(_baseUrl + "nodes/" + node + "/qemu");
                return rest.TransferredData;
            });
        }

        /// <summary>
        /// Reads cluster/nextid and parses data as an int. 0 is the failure value: it comes back
        /// for a missing or non-numeric field, for a null body (Trim throws) and for any exception.
        /// </summary>
        public int GetVMNextID(ApiTicket ticket, string node)
        {
            int VMnextid = 0;

            try
            {
                var rest = GetRestClientSetted();
                SetRestAuthorization(ref rest, ticket);

                rest.Get(_baseUrl + "cluster/nextid");

                var json = JSONManager.ParseJSONFromString(rest.TransferredData.Trim());
                if (json != null && json.TryXPath("$.data"))
                    int.TryParse(json.XText, out VMnextid);
            }
            catch (Exception ex)
            {
                VMnextid = 0;
                if (GlobalVars.Debug) Console.WriteLine("GetVMNextID EX:" + ex.ToString());
                GlobalFuntions.WriteError(Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString(), "GetVMNextID EX: " + ex.Message);
            }
            return VMnextid;
        }
        /// <summary>
        /// Posts the caller's JSON OutputData to nodes/{node}/qemu and returns the data text of the
        /// reply, or null. The REST component is created before the try, so an exception while
        /// creating it reaches the caller instead of being logged.
        /// </summary>
        public string CreateVm(ApiTicket ticket, string node, JSON jSonConfg)
        {
            string result = null;
            var rest = GetRestClientSetted();
            SetRestAuthorization(ref rest, ticket);

            try
            {
                var fullstring = jSonConfg.OutputData;
                rest.PostData = fullstring;

                rest.Post(_baseUrl + "nodes/" + node + "/qemu");
                result = rest.TransferredData;

                var json = JSONManager.ParseJSONFromString(result);

                // Clears the raw body so that only the data value, or null, is returned.
                result = null;
                if ((json != null) && json.TryXPath("$.data"))
                    result = json.XText;
            }
            catch (Exception ex)
            {
                if (GlobalVars.Debug) Console.WriteLine("CreateVm EX " + ex.ToString());
                GlobalFuntions.WriteError(Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString(), "CreateVm EX: " + ex.Message);
            }

            return result;
        }
        /// <summary>
        /// Posts the caller's JSON to nodes/{node}/qemu/{vmid}/config and returns the data text, or
        /// null. As in the JSON overload of CreateVm, the component is created outside the try.
        /// </summary>
        public string EditVM(ApiTicket ticket, string node, int vmid, JSON jSonConfg)
        {
            string result = null;
            var rest = GetRestClientSetted();
            SetRestAuthorization(ref rest, ticket);

            try
            {
                var par = jSonConfg.OutputData;
                rest.PostData = par;
                rest.Post($"{_baseUrl}nodes/{node}/qemu/{vmid}/config");

                var json = JSONManager.ParseJSONFromString(rest.TransferredData);

                if ((json != null) && json.TryXPath("$.data"))
                    result = json.XText;
            }
            catch (Exception ex)
            {
                GlobalFuntions.WriteError(Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString(), "EditVM EX: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Picks the lowest id from 100 up that this node's VM list does not use, then posts node,
        /// vmid and name to nodes/{node}/qemu. It returns the chosen id without reading the POST's
        /// reply, and 0 on an exception. Example: ids 100, 101 and 103 give 102. If the list is
        /// null, for instance after a watchdog timeout, 100 is chosen. Only this node's VMs are
        /// checked.
        /// </summary>
        public int CreateVm(ApiTicket ticket, string node, string vmname)
        {
            int result = 0;
            try
            {
                string ListNodes = GetVMList(node, ticket);
                int NextDefaultVMId = 100;
                List<int> AlreadyUsedVmIds = new List<int>();

                if (ListNodes != null)
                {
                    // analizzo la risposta e consttuisco array
                    var json = JSONManager.ParseJSONFromString(ListNodes);

                    if ((json != null) && json.TryXPath("$.data") && json.XElementType == JSONXElementTypes.etArray)
                    {
                        int count = json.XChildren.Count;
                        for (int i = 0; i < count; i++)
                        {
                            if (json.TryXPath("$.data[" + i.ToString() + "].vmid"))
                            {
                                int vmid = 0;
                                int.TryParse(json.XText, out vmid);
                                // A vmid that is 0 or not numeric is left out of the used set.
                                if (vmid != 0) AlreadyUsedVmIds.Add(vmid);
                            }
                        }
                    }
                }

                // sorting list of already used vmids
                AlreadyUsedVmIds.Sort();

                // determines the first free VM ID
                while (AlreadyUsedVmIds.Contains(NextDefaultVMId))
                {
                    NextDefaultVMId++;
                }

                var rest = GetRestClientSetted();
                SetRestAuthorization(ref rest, ticket);

                // create the new vm
                string par = "";

                var json2 = JSONManager.InitializeJSON();

                json2.StartObject();
                json2.PutProperty("node", node, 2);
                json2.PutProperty("vmid", NextDefaultVMId.ToString(), 3);
                json2.PutProperty("name", vmname, 2);
                json2.EndObject();
                json2.Flush();

                par = json2.OutputData;

                rest.PostData = par;
                rest.Post(_baseUrl + "nodes/" + node + "/qemu");

                result = NextDefaultVMId;
            }
            catch (Exception ex)
            {
                if (GlobalVars.Debug) Console.WriteLine("CreateVm EX" + ex.ToString());
                GlobalFuntions.WriteError(Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString(), "CreateVm EX: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Posts node, snapname and vmid, and vmstate when requested, to
        /// nodes/{node}/qemu/{vm}/snapshot. Returns the data text of the reply, or null on error.
        /// It does not wait for the snapshot to finish; WaitForTaskCompletion does that polling.
        /// </summary>
        public string MakeSnaphot(string node, string vm, string snapName, bool vmstate, ApiTicket ticket)
        {
            string idSnap = null;

            var rest = GetRestClientSetted();
            SetRestAuthorization(ref rest, ticket);

            var json = JSONManager.InitializeJSON();

            string par2 = null;

            try
            {
                json.StartObject();
                json.PutProperty("node", node, 2);
                json.PutProperty("snapname", snapName, 2);
                json.PutProperty("vmid", vm, 2);
                if (vmstate)
                {
                    json.PutProperty("vmstate", "TRUE", 4);
                }
                json.EndObject();
                json.Flush();

                par2 = json.OutputData;

                if (par2 != null)
                {
                    string url = _baseUrl + $"nodes/{node}/qemu/{vm}/snapshot";

                    rest.PostData = par2;
                    rest.Post(url);

                    var jsonOut = JSONManager.ParseJSONFromString(rest.TransferredData);

                    if ((jsonOut != null) && jsonOut.TryXPath("$.data"))
                        idSnap = jsonOut.XText;
                }

            }
            catch (Exception ex)
            {
                if (GlobalVars.Debug) Console.WriteLine("MakeSnaphot EX:" + ex.ToString());
                GlobalFuntions.WriteError(Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString(), "MakeSnaphot " + snapName + " EX: " + ex.Message);
            }

            return idSnap;
        }

        /// <summary>
        /// Sends DELETE to nodes/{node}/qemu/{vm}/snapshot/{snapname}, with the name inserted as
        /// given. Returns the data text, or null on error.
        /// </summary>
        public string RemoveSnapshot(string node, string vm, string snapname, ApiTicket ticket)
        {
            string res = null;

            var rest = GetRestClientSetted();
            SetRestAuthorization(ref rest, ticket);

            string url = _baseUrl + $"nodes/{node}/qemu/{vm}/snapshot/{snapname}";

            try
            {
                rest.Delete(url);

                var json = JSONManager.ParseJSONFromString(rest.TransferredData);
                if ((json != null) && json.TryXPath("$.data"))
                    res = json.XText;
            }
            catch (Exception ex)
            {
                if (GlobalVars.Debug) Console.WriteLine("RemoveSnapshot EX:" + ex.ToString());
                GlobalFuntions.WriteError(Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString(), "RemoveSnapshot EX: " + ex.Message);
            }

            return res;
        }

        /// <summary>
        /// Raw config of nodes/{node}/qemu/{vm}, under the watchdog.
        /// </summary>
        public string GetVirtualMachineConfig(string node, string vm, ApiTicket ticket)
        {
            return ExecuteRestCall("GetVirtualMachineConfig", () =>
            {
                var rest = GetRestClientSetted();
                SetRestAuthorization(ref rest, ticket);

                string url = _baseUrl + $"nodes/{node}/qemu/{vm}/config";
                rest.Get(url);

                return rest.TransferredData;
            });
        }

        /// <summary>
        /// Raw status/current body, or null on an exception. This call does not use the watchdog.
        /// </summary>
        public string GetVirtualMachineStatus(string node, string vm, ApiTicket ticket)
        {
            string result = null;

            try
            {
                var rest = GetRestClientSetted();
                SetRestAuthorization(ref rest, ticket);

                string url = _baseUrl + $"nodes/{node}/qemu/{vm}/status/current";
                rest.Get(url);
                result = rest.TransferredData;
            }
            catch (Exception ex)
            {
                if (GlobalVars.Debug) Console.WriteLine("GetVirtualMachineStatus EX:" + ex.ToString());
                GlobalFuntions.WriteError(Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString(), "GetVirtualMachineStatus EX: " + ex.Message);
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Raw body of storage content entry {volume}, under the watchdog. The volume is inserted
        /// into the path as given.
        /// </summary>
        public string GetDiskInfo(string node, string storage, string volume, ApiTicket ticket)
        {
            return ExecuteRestCall("GetDiskInfo", () =>
            {
                var rest = GetRestClientSetted();
                SetRestAuthorization(ref rest, ticket);

                string url = _baseUrl + $"nodes/{node}/storage/{storage}/content/{volume}";
                rest.Get(url);

                return rest.TransferredData;
            });
        }

        /// <summary>
        /// Posts the caller-built LVMConfiguration body to the storage content path and returns the
        /// data text, or null. The body is attached before the try, and the POST runs inside it.
        /// </summary>
        public string CreateLvmDisk(string node, string storage, int vmid, string LVMConfiguration, ApiTicket ticket)
        {
            string result = null;

            string url = _baseUrl + $"nodes/{node}/storage/{storage}/content";

            var rest = GetRestClientSetted();
            SetRestAuthorization(ref rest, ticket);

            rest.PostData = LVMConfiguration;

            try
            {
                rest.Post(url);

                var json = JSONManager.ParseJSONFromString(rest.TransferredData);
                if ((json != null) && json.TryXPath("$.data"))
                    result = json.XText;
            }
            catch (Exception ex)
            {
                if (GlobalVars.Debug) Console.WriteLine("CreateLvmDisk EX " + ex.ToString());
                GlobalFuntions.WriteError(Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString(), "CreateLvmDisk EX: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Polls nodes/{node}/tasks/{upid}/status every 300 ms with one REST component until status
        /// is no longer "running", then returns true only if exitstatus is "OK". The loop always
        /// runs at least once, and a reply with no status field ends it after a single poll. A
        /// parse exception returns false. An exception from the GET is not caught here, so it
        /// reaches the caller. About once a second a status with a counter is sent for CREATESNAP
        /// and REMOVESNAP.
        /// </summary>
        public bool WaitForTaskCompletion(string op, string upid, string node, ApiTicket ticket, ref string ExitStatus)
        {
            var rest = GetRestClientSetted();
            SetRestAuthorization(ref rest, ticket);

            string TaskStatus = "";
            ExitStatus = "";
            string url = _baseUrl + $"nodes/{node}/tasks/{upid}/status";
            int prgSn = 0;
            DateTime timeStart = DateTime.Now;
            var waitx = 300; // millisecondi da attendere tra i confronti degli stati delle task
            var maxWaitsToDo = 24000; // numero massimo di confronti da fare
            int WaitForTaskLoopCounter = 0; // variabile contatore loop di attesa 
            do
            {
                // --- LOGICA DI TIMEOUT ---
                if (WaitForTaskLoopCounter >= maxWaitsToDo)
                {
                    // 24000 polls × 300 ms = 7,200,000 ms, logged as 120 minutes. Real time is
                    // longer, because each GET adds its own latency to the 300 ms sleep.
                    GlobalFuntions.WriteError(Convert.ToInt32(CExitCodes.ERR_PROXMOX_GENERIC).ToString(),$"WaitForTaskCompletion timeout after {(maxWaitsToDo * waitx) / 60000} minutes for UPID: {upid}");
                    ExitStatus = "TIMEOUT";
                    return false; 
                }
                WaitForTaskLoopCounter++;
                
                // --- CHIAMATA API ---
                rest.Get(url);
                // TransferredData is trimmed before parsing. The call is outside the try, so a
                // null body throws and reaches the caller.
                var resTrans = rest.TransferredData.Trim();

                try
                {
                    var json = JSONManager.ParseJSONFromString(resTrans);
                    if (json != null)
                    {
                        if (json.TryXPath("$.data.status")) TaskStatus = json.XText;
                        if (json.TryXPath("$.data.exitstatus")) ExitStatus = json.XText;
                    }
                }
                catch (Exception) 
                {
                    return false; 
                }

                var timeDelta = DateTime.Now - timeStart;
                // Time-based throttle: progress goes out only once more than a second has passed
                // since the last send, whatever the poll count.
                if (timeDelta.TotalMilliseconds > 1000)
                {
                    timeStart = DateTime.Now;
                    prgSn++;
                    // The counter runs 1..99 and then wraps back to 1, never 0 or 100.
                    if (prgSn >= 100) prgSn = 1;
                    
                    if (op == Operation.CREATESNAP)
                        PipeManager.SendOperationStatus(op, node, null, null, Convert.ToInt32(CStatus.SAVING_VM_STATE), prgSn, null, null);
                    if (op == Operation.REMOVESNAP)
                        PipeManager.SendOperationStatus(op, node, null, null, Convert.ToInt32(CStatus.QUERY_REMOVE_SNAP), prgSn, null, null);
                }
                // Also runs after the poll that ends the loop, so each call ends with one extra
                // 300 ms pause.
                Thread.Sleep(waitx);

            } while (TaskStatus == "running"); 

            return ExitStatus == "OK"; 
        }
    }

}
