/*
 * Reads the host's connection settings once from /tmp/pvestub.env into a static dictionary, and
 * builds SSH clients and DoLogin request lines from them.
 */
namespace RalraVel.Tests;

/// <summary>
/// The stand-in Proxmox VE host started by stubs/pve/start.sh (./build.sh test starts it): its
/// address, ports, user and node, read from /tmp/pvestub.env.
/// </summary>
public static class Pve
{
    /// <summary>
    /// A missing file throws during type initialization, so the first use of any member fails.
    /// </summary>
    static readonly Dictionary<string, string> Env = Read();

    static Dictionary<string, string> Read()
    {
        const string file = "/tmp/pvestub.env";
        if (!File.Exists(file))
            throw new InvalidOperationException(file + " is missing: start the stand-in host with stubs/pve/start.sh (./build.sh test does)");
        // Each line is split at its first '=', so a value may itself contain '='. Lines without
        // '=' are skipped, and a repeated key makes ToDictionary throw.
        return File.ReadAllLines(file).Where(l => l.Contains('=')).ToDictionary(l => l[..l.IndexOf('=')], l => l[(l.IndexOf('=') + 1)..]);
    }

    public static string Root => Env["PVESTUB_ROOT"];

    /// <summary>
    /// A new client is built on every call.
    /// </summary>
    public static SSHClient Ssh() => new SSHClient(Env["PVESTUB_HOST"], Env["PVESTUB_USER"], Env["PVESTUB_PASSWORD"], Env["PVESTUB_SSH_PORT"]);

    /// <summary>
    /// The password argument replaces only the API password; the SSH account always uses the one
    /// from the file.
    /// </summary>
    public static string Login(string password = null) =>
        "{\"op\":\"DoLogin\",\"host\":\"" + Env["PVESTUB_HOST"] + "\",\"port\":\"" + Env["PVESTUB_API_PORT"] + "\",\"username\":\"" + Env["PVESTUB_USER"] +
        "\",\"password\":\"" + (password ?? Env["PVESTUB_PASSWORD"]) + "\",\"AccountSSH\":{\"username\":\"" + Env["PVESTUB_USER"] +
        "\",\"password\":\"" + Env["PVESTUB_PASSWORD"] + "\",\"port\":\"" + Env["PVESTUB_SSH_PORT"] + "\"}}";
}
