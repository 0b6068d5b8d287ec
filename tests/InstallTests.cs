/*
 * Tests Setup's private Install and Quoted methods, reached by reflection through SetupTests.Call.
 * Each test makes its own temporary folder, writes a small dump into it, and installs into a
 * subfolder. The installed game prints game-files.txt, so the checks read that listing directly.
 * The tests also check that no ".tc4-*" working folder is left beside the destination, whether the
 * install succeeds or fails.
 */
using System;
using System.IO;
using Xunit;

public class InstallTests {
    /// <summary>
    /// The eight hex characters from a new Guid keep each test's folder separate. Nothing deletes
    /// these folders.
    /// </summary>
    static string Temp() { var dir = Path.Combine(Path.GetTempPath(), "tc4t-" + Guid.NewGuid().ToString("N").Substring(0, 8)); Directory.CreateDirectory(dir); return dir; }
    /// <summary>
    /// The default disk text starts with "MComprHD" and is accepted as a CHD. Clearing card or bios
    /// leaves that file out so a refusal can be tested.
    /// </summary>
    static string Dump(string root, string chd = "MComprHD disk", bool card = true, bool bios = true) {
        var dump = Path.Combine(root, "dump"); Directory.CreateDirectory(Path.Combine(dump, "bios"));
        File.WriteAllText(Path.Combine(dump, "tsf1.chd"), chd);
        if (card) File.WriteAllText(Path.Combine(dump, "a49.ps2"), "card");
        if (bios) File.WriteAllText(Path.Combine(dump, "bios", "r27v1602f.8g"), "bios");
        return dump;
    }
    /// <summary>
    /// Install is static, so the target is null. The fourth argument is always empty here, and the
    /// progress callback does nothing. An empty log argument, as in InstallRefusesWhatItCannotUse,
    /// passes no log path.
    /// </summary>
    static void Install(string dump, string dest, string log) { SetupTests.Call(null, "Install", dump, dest, "", log, new Action<int, string>((n, m) => { })); }

    [Fact]
    public void InstallPutsTheBuiltGameInPlace() {
        var root = Temp(); var dest = Path.Combine(root, "game"); var log = Path.Combine(root, "log");
        Install(Dump(root), dest, log);
        Assert.True(File.Exists(Path.Combine(dest, "Play Time Crisis 4.exe")));
        var listing = File.ReadAllText(Path.Combine(dest, "game-files.txt"));
        // Listing lines are name, tab, size, tab. "MComprHD disk" is 13 characters and "bios" is
        // 4, which gives the 13 and 4 checked here.
        Assert.Contains("tsf1.chd\t13\t", listing); Assert.Contains("r27v1602f.8g\t4\t", listing);
        Assert.Empty(Directory.GetDirectories(root, ".tc4-*"));
    }

    [Fact]
    public void BadDiskGivesThePrepareError() {
        var root = Temp(); var log = Path.Combine(root, "log");
        // The same message must appear both as the exception text and in the log, after an
        // "ERROR|" prefix.
        var error = Assert.Throws<IOException>(() => Install(Dump(root, chd: "not a disk"), Path.Combine(root, "game"), log));
        Assert.Equal("tsf1.chd is not a CHD disk image.", error.Message);
        Assert.Contains("ERROR|tsf1.chd is not a CHD disk image.", File.ReadAllText(log));
        Assert.Empty(Directory.GetDirectories(root, ".tc4-*"));
    }

    [Fact]
    public void InstallRefusesWhatItCannotUse() {
        var root = Temp(); var dest = Path.Combine(root, "game");
        // Each refusal uses a fresh Temp root, so the dumps made earlier cannot satisfy the
        // missing file.
        Assert.Contains(".chd disk", Assert.Throws<IOException>(() => Install(Dump(Temp(), card: false), dest, "")).Message);
        Assert.Contains("Choose BIOS", Assert.Throws<IOException>(() => Install(Dump(Temp(), bios: false), dest, "")).Message);
        // A destination that already holds a file must be refused, even when the dump is complete.
        var dump = Dump(root); Directory.CreateDirectory(dest); File.WriteAllText(Path.Combine(dest, "keep"), "");
        Assert.Contains("new or empty", Assert.Throws<IOException>(() => Install(dump, dest, "")).Message);
        // A 106-character folder name pushes the destination past the path length Install accepts.
        Assert.Contains("shorter", Assert.Throws<IOException>(() => Install(dump, Path.Combine(root, new string('x', 106)), "")).Message);
    }

    [Fact]
    public void QuotedDoublesATrailingBackslashAndRefusesQuotes() {
        // A trailing backslash is doubled so it does not escape the closing quote on a command
        // line. A path containing a quote cannot be quoted this way and throws.
        Assert.Equal("\"C:\\dump\\\\\"", SetupTests.Call(null, "Quoted", "C:\\dump\\"));
        Assert.Equal("\"/d\"", SetupTests.Call(null, "Quoted", "/d"));
        Assert.Throws<ArgumentException>(() => SetupTests.Call(null, "Quoted", "a\"b"));
    }
}
