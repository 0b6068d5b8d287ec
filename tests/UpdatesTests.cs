/*
 * Runs Updates against a local Python script that serves release files over HTTP. The server is
 * shared by all tests in the class through IClassFixture. Requests reach it as a proxy, set
 * through http_proxy for Updates.exe under mono and through WebRequest.DefaultWebProxy for
 * in-process calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// Starts the release server stand-in on a folder of releases made here; Updates.exe and the
// in-process calls reach it through it as their proxy.
public sealed class ReleaseServer : IDisposable {
    /// <summary>
    /// Each subfolder is a release tag, and its files are that release's assets.
    /// </summary>
    public readonly string Releases = Path.Combine(Path.GetTempPath(), "tc4r-" + Guid.NewGuid().ToString("N").Substring(0, 8));
    public readonly string Proxy;
    readonly Process server;
    public ReleaseServer() {
        Directory.CreateDirectory(Releases);
        // Binding to port 0 lets the system pick a free port, which the listener then releases for
        // the script to use.
        var listener = new TcpListener(IPAddress.Loopback, 0); listener.Start(); int port = ((IPEndPoint)listener.LocalEndpoint).Port; listener.Stop();
        Proxy = "http://127.0.0.1:" + port;
        var script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/github.py"));
        server = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" \"" + Releases + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
        // Blocks until the script prints its first line, so no request is sent before it is ready.
        server.StandardOutput.ReadLine();
        WebRequest.DefaultWebProxy = new WebProxy(Proxy);
    }
    public void Release(string tag, string name, string text) { Directory.CreateDirectory(Path.Combine(Releases, tag)); File.WriteAllText(Path.Combine(Releases, tag, name), text); }
    public void Dispose() { server.Kill(); }
}

public class UpdatesTests : IClassFixture<ReleaseServer> {
    readonly ReleaseServer server;
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts with no releases.
    /// </summary>
    public UpdatesTests(ReleaseServer server) { this.server = server; foreach (var d in Directory.GetDirectories(server.Releases)) Directory.Delete(d, true); }

    int Run(string args, out string output) {
        // All output is read before WaitForExit, so a full pipe cannot stall the child.
        var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updates.exe") + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true };
        info.EnvironmentVariables["http_proxy"] = server.Proxy;
        using (var process = Process.Start(info)) { output = process.StandardOutput.ReadToEnd(); process.WaitForExit(); return process.ExitCode; }
    }

    [Fact]
    public void ConsoleChecksAndFetchesTheNewerRelease() {
        string output;
        // The exit codes checked here are 3 with no release, 0 when a release is offered or
        // fetched, and 2 when the requested version is not the one offered.
        Assert.Equal(3, Run("--check", out output));
        server.Release("v0.3.0", Updates.ZipName, "update bytes");
        Assert.Equal(0, Run("--check", out output)); Assert.Equal("0.3.0\n", output);
        Assert.Equal(0, Run("--fetch 0.3.0", out output)); Assert.Equal("update bytes", output);
        Assert.Equal(2, Run("--fetch 0.2.9", out output));
    }

    [Fact]
    public void DownloadRefusesBytesThatChangedAfterTheCheck() {
        server.Release("v0.3.0", Updates.SetupName, "setup one");
        var offer = Updates.Check(Updates.SetupName);
        // Both texts are 9 bytes long, so the size still matches and only the content check can
        // reject the changed asset.
        server.Release("v0.3.0", Updates.SetupName, "setup two");
        Assert.Throws<InvalidDataException>(() => Updates.Download(offer, new MemoryStream(), n => { }));
    }

    static string Json(string tag, string assets, bool draft = false, bool prerelease = false) {
        return "{\"tag_name\":\"" + tag + "\",\"draft\":" + (draft ? "true" : "false") + ",\"prerelease\":" + (prerelease ? "true" : "false") + ",\"assets\":[" + assets + "]}";
    }
    static string Asset(long size, string digest = "sha256:" + "ab12ab12ab12ab12ab12ab12ab12ab12ab12ab12ab12ab12ab12ab12ab12ab12") {
        return "{\"name\":\"" + Updates.ZipName + "\",\"size\":" + size + ",\"digest\":\"" + digest + "\"}";
    }

    [Fact]
    public void ParseRules() {
        var offer = Updates.Parse(Json("v0.3.0", Asset(10)), Updates.ZipName);
        // The download URL is built from the tag and the asset name, and the version drops the
        // leading "v".
        Assert.Equal("https://github.com/sample-dev/Time-Crisis-4-Recomp/releases/download/v0.3.0/" + Updates.ZipName, offer.Url);
        Assert.Equal("0.3.0", offer.Version); Assert.Equal(10, offer.Size);
        Assert.Null(Updates.Parse(Json("v0.2.2", Asset(10)), Updates.ZipName));
        // The rejected cases are a draft, a prerelease, a tag with path characters, a leading zero
        // in the version, a duplicate asset, a size of zero, a size one byte over 64 MiB, a short
        // digest, and no assets.
        foreach (var json in new[] { Json("v0.3.0", Asset(10), draft: true), Json("v0.3.0", Asset(10), prerelease: true), Json("v0.3/../x", Asset(10)), Json("v0.03.0", Asset(10)),
            Json("v0.3.0", Asset(10) + "," + Asset(10)), Json("v0.3.0", Asset(0)), Json("v0.3.0", Asset(64 * 1024 * 1024 + 1)), Json("v0.3.0", Asset(10, "sha256:12")), Json("v0.3.0", "") })
            Assert.Throws<InvalidDataException>(() => Updates.Parse(json, Updates.ZipName));
    }
}
