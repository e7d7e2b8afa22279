using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using CloudStorage;
using nsoftware.async.CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>The engine a component made (its obj).</summary>
    static class ComponentEngine
    {
        /// <summary>
        /// Reads the private field "obj" of the component. A missing field makes GetValue throw
        /// NullReferenceException, and an engine of another type throws InvalidCastException.
        /// </summary>
        internal static T Of<T>(object component) => (T)component.GetType().GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(component);
    }

    /// <summary>
    /// The ShareFile API stand-in (stubs/sharefile/sfapi.py) on 127.0.0.1 with its own certificate; an
    /// engine reaches it through its Firewall (an HTTP tunnel to the stand-in, which takes the CONNECT).
    /// </summary>
    sealed class ShareFileStub : IDisposable
    {
        readonly Process process;
        public readonly int Port;

        public ShareFileStub()
        {
            // Walks up from the test output folder until the folder holding
            // stubs/sharefile/sfapi.py is found. Reaching the file-system root leaves null.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (root != null && !File.Exists(Path.Combine(root, "stubs", "sharefile", "sfapi.py"))) root = Path.GetDirectoryName(root);
            if (root == null) throw new InvalidOperationException("stubs/sharefile/sfapi.py not found");
            // Port 0 lets the script pick a free port. The path is quoted so spaces in it survive.
            // The token must match the one sent in Get and in Joined.
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(root, "stubs", "sharefile", "sfapi.py") + "\" --port 0 --token sf-token")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // The script's first line of output announces its port. Null means it ended before
            // printing, so its error output goes into the exception.
            string line = process.StandardOutput.ReadLine() ?? throw new InvalidOperationException("sfapi.py: " + process.StandardError.ReadToEnd());
            // "PORT 53121" gives 53121. Any other first line throws here.
            Port = int.Parse(line.Substring("PORT ".Length));
        }

        /// <summary>Points the engine's connections at the stand-in: its firewall, an HTTP tunnel on 127.0.0.1.</summary>
        public void Map(ContentClient engine)
        {
            FirewallSettings firewall = engine.wy();
            firewall.firewallType = 1;
            // Every engine connection goes to the tunnel on loopback, so the account's host name
            // never has to resolve.
            firewall.host = "127.0.0.1";
            firewall.port = Port;
        }

        /// <summary>What the stand-in holds (read by the test over TLS, without the engine).</summary>
        public string Get(string path)
        {
            var request = WebRequest.CreateHttp("https://127.0.0.1:" + Port + path);
            // Accepts the stub's own certificate for this request only. The engine's connections
            // still go through OnSSLServerAuthentication.
            request.ServerCertificateValidationCallback = (o, c, ch, e) => true;
            request.Headers["Authorization"] = "Bearer sf-token";
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream())) return reader.ReadToEnd();
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException once the process has already exited. It is
            // ignored so the handle is still released.
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }

    public class ShareFileComponentTests
    {
        static ContentClient Joined(ShareFileStub stub, ShareFile sf, bool accept = true)
        {
            sf.AccountSubdomain = "sfstub";
            sf.Authorization = "Bearer sf-token";
            // Accepts only a subject containing the wildcard name. With accept false, every
            // certificate is refused.
            sf.OnSSLServerAuthentication += (s, e) => e.Accept = accept && e.CertSubject.Contains("*.sf-api.com");
            ContentClient engine = ComponentEngine.Of<ContentClient>(sf);
            stub.Map(engine);
            return engine;
        }

        static string Md5(string text)
        {
            // Lowercase hex, two digits per byte (0x0A gives "0a"), compared against the Hash the
            // stub reports.
            using (MD5 md5 = MD5.Create()) return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        [Fact]
        public async Task ShareFileMethodsRefuseWithoutALicence()
        {
            var sf = new ShareFile { AccountSubdomain = "acme", RuntimeLicense = "not-a-key" };
            // No stub is started; both methods throw before any connection.
            await Assert.ThrowsAsync<LicenseException>(() => sf.UploadFile("a.txt", "fo-docs"));
            await Assert.ThrowsAsync<LicenseException>(() => sf.UpdatePermission(0, true));
        }

        [Fact]
        public async Task UploadFileSendsTheItemDataToTheFolderThroughTheChunkUriTheServiceReturns()
        {
            using (var stub = new ShareFileStub())
            {
                var sf = new ShareFile();
                ContentClient engine = Joined(stub, sf);
                sf.ItemData = "hello share";
                string id = await engine.v("notes.txt", "fo-docs");
                Assert.StartsWith("fi", id);
                Assert.Equal("hello share", stub.Get("/sf/v3/Items(" + id + ")/Download"));
                Assert.Contains("\"Parent\": {\"Id\": \"fo-docs\"}", stub.Get("/sf/v3/Items(" + id + ")"));

                // Streamed in chunks (each with its index, offset and MD5; the last with the file's MD5).
                engine.R = true;
                // Ten bytes in fragments of 4 go as three chunks of 4, 4 and 2.
                engine.fragmentSize = 4;
                sf.ItemDataB = Encoding.UTF8.GetBytes("0123456789");
                string big = await engine.v("big.bin", "fo-docs");
                Assert.Equal("0123456789", stub.Get("/sf/v3/Items(" + big + ")/Download"));
                // The stored Hash is the MD5 of the whole file, not of the last chunk.
                Assert.Contains("\"Hash\": \"" + Md5("0123456789") + "\"", stub.Get("/sf/v3/Items(" + big + ")"));
            }
        }

        [Fact]
        public async Task UploadFileRaisesProgressUpToTheUploadsLength()
        {
            using (var stub = new ShareFileStub())
            {
                var sf = new ShareFile();
                ContentClient engine = Joined(stub, sf);
                var progress = new System.Collections.Generic.List<(int, long, long, int)>();
                sf.OnProgress += (s, e) => progress.Add((e.Direction, e.BytesTransferred, e.TotalBytes, e.PercentDone));
                // 150 × 1024 = 153600 zero bytes, enough for more than one progress event.
                sf.ItemDataB = new byte[150 * 1024];
                await engine.v("progress.bin", "fo-docs");
                Assert.True(progress.Count > 1);
                // The last event is direction 0, with all bytes sent out of the total and 100
                // percent.
                Assert.Equal((0, 150L * 1024, 150L * 1024, 100), progress.Last());
            }
        }

        [Fact]
        public async Task UploadFileErrorsOverwriteAndTheRefusedCertificate()
        {
            using (var stub = new ShareFileStub())
            {
                var sf = new ShareFile();
                ContentClient engine = Joined(stub, sf);
                sf.ItemData = "one";
                string id = await engine.v("same.txt", "fo-docs");

                // The same name again: refused unless Overwrite is set, which replaces the content.
                sf.ItemData = "two";
                var e = await Assert.ThrowsAsync<ApiException>(() => engine.v("same.txt", "fo-docs"));
                // Service errors carry code 600, with the service's status and text joined by a
                // colon.
                Assert.Equal((600, "Conflict:An item with this name exists"), (e.c(), e.Message));
                sf.Overwrite = true;
                // Overwriting keeps the item's id.
                Assert.Equal(id, await engine.v("same.txt", "fo-docs"));
                Assert.Equal("two", stub.Get("/sf/v3/Items(" + id + ")/Download"));

                e = await Assert.ThrowsAsync<ApiException>(() => engine.v("x.txt", "no-such-folder"));
                Assert.Equal((600, "NotFound:Item not found"), (e.c(), e.Message));
                // An empty name fails with 202 rather than the service's 600.
                Assert.Equal(202, (await Assert.ThrowsAsync<ApiException>(() => engine.v("", "fo-docs"))).c());

                // A wrong token is the service's 401.
                sf.Authorization = "Bearer wrong";
                e = await Assert.ThrowsAsync<ApiException>(() => engine.v("y.txt", "fo-docs"));
                Assert.Equal("Unauthorized:Authorization required", e.Message);
            }

            // A fresh stub, so the refused upload is checked against an untouched folder.
            using (var stub = new ShareFileStub())
            {
                var sf = new ShareFile();
                ContentClient engine = Joined(stub, sf, accept: false);
                sf.ItemData = "secret";
                await Assert.ThrowsAsync<ApiException>(() => engine.v("no.txt", "fo-docs"));
                // The test's own Get still works because it skips certificate validation.
                Assert.DoesNotContain("no.txt", stub.Get("/sf/v3/Items(fo-docs)/Children"));
            }
        }

        static Task ListAccessControls(ContentClient engine, string folder)
        {
            Type t = typeof(ContentClient).GetNestedType("FolderOpStateMachine", BindingFlags.NonPublic);
            object machine = Activator.CreateInstance(t);
            var builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            // Task is read before the builder struct is copied into the machine, so both copies
            // share this one task. Copied first, the returned task would never complete.
            Task task = builder.Task;
            t.GetField("Builder").SetValue(machine, builder);
            t.GetField("Owner").SetValue(machine, engine);
            // -1 is the starting state. MoveNext runs up to the first await, and the builder
            // completes the task when the machine finishes.
            t.GetField("State").SetValue(machine, -1);
            t.GetField("FolderId").SetValue(machine, folder);
            ((System.Runtime.CompilerServices.IAsyncStateMachine)machine).MoveNext();
            return task;
        }

        [Fact]
        public async Task UpdatePermissionChangesTheFolderAloneOrWithItsSubfolders()
        {
            using (var stub = new ShareFileStub())
            {
                var sf = new ShareFile();
                ContentClient engine = Joined(stub, sf);
                await ListAccessControls(engine, "fo-docs");
                Assert.Equal(1, sf.Permissions.Count);
                var ann = (PermissionOptionsEngine)engine.GetFormFields()[0];
                Assert.Equal(("u-ann", true, false), (ann.principalId, ann.canView, ann.canDownload));

                ann.canDownload = true;
                await engine.H(0, false);
                Assert.Contains("\"CanDownload\": true", stub.Get("/sf/v3/Items(fo-docs)/AccessControls"));
                // Updating the folder alone leaves its subfolder as it was.
                Assert.Contains("\"CanDownload\": false", stub.Get("/sf/v3/Items(fo-sub)/AccessControls"));

                // Listing again replaces the form fields, so the entry is fetched again.
                await ListAccessControls(engine, "fo-docs");
                ann = (PermissionOptionsEngine)engine.GetFormFields()[0];
                Assert.True(ann.canDownload);
                ann.canUpload = true;
                await engine.H(0, true);
                await ListAccessControls(engine, "fo-sub");
                var sub = (PermissionOptionsEngine)engine.GetFormFields()[0];
                Assert.Equal(("u-ann", "fo-sub", true, true, true), (sub.principalId, sub.itemId, sub.canView, sub.canDownload, sub.canUpload));

                // Index 1 is past the single listed entry.
                Assert.Equal(202, (await Assert.ThrowsAsync<ApiException>(() => engine.H(1, true))).c());
            }
        }
    }

    public partial class AzureStorageEngineTests
    {
        [Fact]
        public async Task AzureBlobAccountKeyAndContainerAreWhatBlobClientAddressesAndSigns()
        {
            using (var server = new StubServer())
            {
                var az = new nsoftware.async.CloudStorage.AzureBlob { Account = "compacct", AccessKey = Key, Container = "docs" };
                BlobClient blob = ComponentEngine.Of<BlobClient>(az);
                // Plain HTTP lets the stub server read the request while the URL keeps the
                // account's blob host.
                blob.SetUseHttps(false);
                blob.Js(server.Proxy);
                server.Reply(201, "");
                await blob.UndeleteBlob("r.txt");
                StubServer.Request r = server.Requests.Single();
                Assert.Equal("PUT http://compacct.blob.core.windows.net/docs/r.txt?comp=undelete", r.Method + " " + r.Url);
                // Shared Key string to sign: the verb, then eleven empty standard header fields
                // (Content-Length stays empty for an empty body). The x-ms headers follow, then
                // /account/container/blob and the query as name:value.
                string signed = "PUT\n\n\n\n\n\n\n\n\n\n\n\nx-ms-date:" + r.Header("x-ms-date") + "\nx-ms-version:2023-11-03\n/compacct/docs/r.txt\ncomp:undelete";
                using (var h = new HMACSHA256(Convert.FromBase64String(Key)))
                    Assert.Equal("SharedKey compacct:" + Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(signed))), r.Header("Authorization"));

                // Without a key, the component's Authorization (scheme and token) goes with the request.
                az.AccessKey = "";
                az.Authorization = "Bearer comp-token";
                server.Reply(201, "");
                await blob.UndeleteBlob("r.txt");
                Assert.Equal("Bearer comp-token", server.Requests.Last().Header("Authorization"));
                // Sending the component's Authorization leaves the property unchanged.
                Assert.Equal("Bearer comp-token", az.Authorization);
            }
        }
    }

    public partial class DriveEngineTests
    {
        [Fact]
        public void BackblazeB2KeyIdAndKeyAreWhatB2ClientAuthorizesWith()
        {
            using (var service = new LocalService())
            {
                // Only the authorize call is answered; anything else gets 404.
                service.Answer = line => line.StartsWith("GET /b2api/v2/b2_authorize_account") ? B2Authorize(service.Url) : (404, "");
                var component = new BackblazeB2 { ApplicationKeyId = "comp-id", ApplicationKey = "comp-secret" };
                B2Client b2 = service.Proxy.Route(ComponentEngine.Of<B2Client>(component));
                Call(b2, "EnsureReady");
                // Basic credentials are the base64 of "id:key".
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("comp-id:comp-secret")), service.Requests.Single().Headers["Authorization"]);
                Assert.Equal("tok-1", b2.dhq.x());

                var unset = new BackblazeB2 { ApplicationKey = "comp-secret" };
                // Without a key id it fails with 202 before sending, so only the first request is
                // recorded.
                Assert.Equal(202, Assert.Throws<ApiException>(() => Call(service.Proxy.Route(ComponentEngine.Of<B2Client>(unset)), "EnsureReady")).c());
                Assert.Single(service.Requests);
            }
        }
    }
}
