/*
 * Looks up the latest public release, turns its metadata into an Offer (version, download URL,
 * byte size, SHA-256 digest), and then either prints that version or downloads, verifies and
 * copies the update archive to standard output. Main calls Check, which reads the release JSON
 * through Get into a memory buffer and passes it to Parse. Download uses Get again, with the
 * Offer's size as the byte limit, and then runs Verify. Main returns 0 on success, 2 for bad
 * arguments or a version mismatch, 3 when no release exists and 1 for any other failure.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

internal static class Updates {
    internal const string Build = "0.2.2";
    internal const string Repo = "sample-dev/Time-Crisis-4-Recomp";
    internal const string SetupName = "Time-Crisis-4-Windows-Setup.exe";
    internal const string ZipName = "Time-Crisis-4-Update.zip";
    const string Api = "https://api.github.com/repos/" + Repo + "/releases/latest";

    /// <summary>
    /// Built only by Parse, so Hash is the bare 64 hex digits and Size always fits an int.
    /// </summary>
    internal sealed class Offer {
        internal string Version, Url, Hash;
        internal int Size;
    }

    /// <summary>
    /// Lowercase property names match the release JSON keys that JavaScriptSerializer fills.
    /// </summary>
    public sealed class Asset {
        public string name { get; set; }
        public string digest { get; set; }
        public long size { get; set; }
    }

    public sealed class Release {
        public string tag_name { get; set; }
        public bool draft { get; set; }
        public bool prerelease { get; set; }
        public Asset[] assets { get; set; }
    }

    /// <summary>
    /// Returns null when the release is not newer than Build, and throws InvalidDataException for
    /// drafts, prereleases or malformed metadata.
    /// </summary>
    internal static Offer Parse(string json, string name) {
        // The 1 MiB JSON cap matches the byte limit Check passes to Get.
        var release = new JavaScriptSerializer { MaxJsonLength = 1 << 20 }.Deserialize<Release>(json);
        if (release == null || release.draft || release.prerelease)
            throw new InvalidDataException();
        var tag = release.tag_name ?? "";
        // Release tags cannot contain paths, queries, or control characters.
        if (!Regex.IsMatch(tag, @"\Av?[0-9]{1,6}\.[0-9]{1,6}\.[0-9]{1,6}\z"))
            throw new InvalidDataException();
        var version = tag.TrimStart('v');
        Version releaseVersion = new Version(version), running = new Version(Build);
        // A round-trip check keeps the version canonical: "v01.2.3" passes the pattern, but
        // Version gives "1.2.3", so it is rejected and Main's exact string comparison stays valid.
        if (releaseVersion.ToString() != version) throw new InvalidDataException();
        // The version is compared before the asset name is checked, so an unknown name with no
        // newer release returns null rather than throwing.
        if (releaseVersion <= running) return null;
        if (name != SetupName && name != ZipName) throw new ArgumentException();
        Asset asset = null;
        foreach (var item in release.assets ?? new Asset[0])
            if (item.name == name) {
                // Two assets with the requested name are rejected rather than picking one.
                if (asset != null) throw new InvalidDataException();
                asset = item;
            }
        // The release metadata pins the exact size and SHA-256 digest that will be installed.
        if (asset == null || asset.size < 1 || asset.size > (name == SetupName ? 512 : 64) * 1024 * 1024 ||
            !Regex.IsMatch(asset.digest ?? "", @"\Asha256:[0-9a-fA-F]{64}\z")) throw new InvalidDataException();
        // Substring(7) strips "sha256:". The int cast cannot overflow, because 512 MiB is
        // 536,870,912 bytes. The URL is built from the validated tag and a fixed name, not from
        // URLs in the JSON.
        return new Offer {
            Version = version, Size = (int)asset.size, Hash = asset.digest.Substring(7),
            Url = "https://github.com/" + Repo + "/releases/download/" + tag + "/" + name
        };
    }

    // Redirects are followed manually so every hop remains inside GitHub's HTTPS domains.
    static bool Allowed(Uri uri) {
        // The default port for https is 443, and embedded credentials are refused.
        return uri.Scheme == "https" && uri.IsDefaultPort && uri.UserInfo == "" &&
            (uri.Host == "api.github.com" || uri.Host == "github.com" ||
             uri.Host == "release-assets.githubusercontent.com" || uri.Host == "objects.githubusercontent.com");
    }

    /// <summary>
    /// A null progress means a metadata request: 6-second timeouts and no redirects. Any delegate
    /// allows redirects and 25-second timeouts. The loop makes at most five requests and exits only
    /// by returning or throwing.
    /// </summary>
    static void Get(string url, Stream target, int limit, Action<int> progress) {
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        var address = new Uri(url);
        for (int redirect = 0; redirect < 5 && Allowed(address); redirect++) {
            var request = (HttpWebRequest)WebRequest.Create(address);
            request.UserAgent = "Time-Crisis-4-Windows/" + Build; request.AllowAutoRedirect = false;
            request.Timeout = request.ReadWriteTimeout = progress == null ? 6000 : 25000;
            using (var response = (HttpWebResponse)request.GetResponse()) {
                int code = (int)response.StatusCode;
                if (code >= 300 && code < 400) {
                    if (progress == null) throw new InvalidDataException();
                    // A relative Location is resolved against the current address, and the next
                    // iteration's Allowed check vets the new host.
                    address = new Uri(address, response.Headers["Location"]);
                    continue;
                }
                // An unknown length (-1) passes here, so the per-chunk check below enforces the
                // limit.
                if (code != (int)HttpStatusCode.OK || response.ContentLength > limit) throw new InvalidDataException();
                using (var stream = response.GetResponseStream()) {
                    var chunk = new byte[64 * 1024]; int transferred = 0, displayed = -1, read;
                    while ((read = stream.Read(chunk, 0, chunk.Length)) > 0) {
                        // The check runs before writing, so target never receives more than limit
                        // bytes, and subtracting avoids overflowing transferred.
                        if (read > limit - transferred) throw new InvalidDataException();
                        target.Write(chunk, 0, read); transferred += read;
                        // With limit 1,000,000 and 250,000 bytes read, this gives 25; progress
                        // fires only when the value changes.
                        int percent = (int)(100L * transferred / limit);
                        if (progress != null && displayed != percent) { displayed = percent; progress(percent); }
                    }
                }
                return;
            }
        }
        // Reached when an address fails Allowed or after five redirects.
        throw new InvalidDataException();
    }

    // Metadata checks are bounded before JSON parsing and carry only public release fields.
    internal static Offer Check(string name) {
        try {
            using (var body = new MemoryStream()) { Get(Api, body, 1 << 20, null); return Parse(System.Text.Encoding.UTF8.GetString(body.ToArray()), name); }
        } catch (WebException exception) {
            var response = exception.Response as HttpWebResponse;
            // A 404 becomes FileNotFoundException, which Main maps to exit code 3. The error
            // response is disposed before rethrowing.
            bool absent = response != null && response.StatusCode == HttpStatusCode.NotFound;
            if (response != null) response.Dispose();
            if (absent) throw new FileNotFoundException("No public release is available yet.");
            throw;
        }
    }

    internal static void Verify(Stream data, Offer offer) {
        // The cheap length check runs first. The stream is rewound before hashing and again
        // afterwards, so callers read from the start.
        if (data.Length != offer.Size) throw new InvalidDataException();
        data.Position = 0;
        using (var sha = SHA256.Create()) {
            string hex = BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "");
            if (!string.Equals(hex, offer.Hash, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException();
        }
        data.Position = 0;
    }

    internal static void Download(Offer offer, Stream data, Action<int> progress) {
        Get(offer.Url, data, offer.Size, progress);
        Verify(data, offer);
    }

    static int Main(string[] args) {
        try {
            var offer = Check(ZipName);
            if (args.Length == 1 && args[0] == "--check") { Console.WriteLine(offer == null ? "current" : offer.Version); return 0; }
            // --fetch must name exactly the version that --check would print.
            if (args.Length != 2 || args[0] != "--fetch" || offer == null || offer.Version != args[1]) return 2;
            using (var data = new MemoryStream(offer.Size)) {
                // The empty delegate selects download mode in Get and discards the percentages.
                Download(offer, data, delegate(int ignored) { });
                // Bytes reach standard output only after Verify has passed.
                using (var stdout = Console.OpenStandardOutput()) data.CopyTo(stdout);
            }
            return 0;
        }
        catch (FileNotFoundException) { return 3; }
        catch (Exception) { return 1; }
    }
}
