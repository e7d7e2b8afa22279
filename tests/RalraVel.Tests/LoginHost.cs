using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace RalraVel.Tests;

/// <summary>
/// The few web API calls a login and a cluster query make, on https://127.0.0.1:&lt;free port&gt;
/// with a self-signed certificate: a ticket for user root / password "secret" (else 401), then the
/// version and (a second later) the cluster status for requests carrying that ticket's cookie.
/// </summary>
public sealed class LoginHost : IDisposable
{
    readonly WebApplication _app;
    public int Port { get; }

    public LoginHost()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var selfSigned = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        var cert = X509CertificateLoader.LoadPkcs12(selfSigned.Export(X509ContentType.Pfx), null);
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0, o => o.UseHttps(cert)));
        _app = builder.Build();
        _app.MapPost("/api2/json/access/ticket", async (HttpRequest r) =>
        {
            var body = await JsonNode.ParseAsync(r.Body);
            if ((string)body["username"] != "root" || (string)body["password"] != "secret" || (string)body["realm"] != "pam")
                return Results.StatusCode(401);
            return Results.Text("{\"data\":{\"username\":\"root@pam\",\"ticket\":\"PVE:root@pam:T1\",\"CSRFPreventionToken\":\"C1\"}}", "application/json");
        });
        IResult Authorized(HttpRequest r, string json) =>
            r.Cookies["PVEAuthCookie"] == "PVE:root@pam:T1" ? Results.Text(json, "application/json") : Results.StatusCode(401);
        _app.MapGet("/api2/json/version", (HttpRequest r) => Authorized(r, "{\"data\":{\"version\":\"8.2.4\",\"repoid\":\"faa83925\"}}"));
        // Answers after a second, so a command can arrive while this job runs.
        _app.MapGet("/api2/json/cluster/status", async (HttpRequest r) =>
        {
            await Task.Delay(1000);
            return Authorized(r, "{\"data\":[{\"type\":\"node\",\"name\":\"pve\"}]}");
        });
        _app.StartAsync().GetAwaiter().GetResult();
        var address = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        Port = new Uri(address).Port;
    }

    public string Login() =>
        "{\"op\":\"DoLogin\",\"host\":\"127.0.0.1\",\"port\":\"" + Port + "\",\"username\":\"root\",\"password\":\"secret\"}";

    public void Dispose() => _app.StopAsync().GetAwaiter().GetResult();
}
