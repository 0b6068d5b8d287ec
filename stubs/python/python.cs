// Stand-in for the setup's bundled Python: hands its arguments to this machine's python3, with the
// same working directory and standard streams, and returns its exit code.
using System.Diagnostics;
using System.Linq;

static class Python {
    static int Main(string[] args) {
        var info = new ProcessStartInfo("python3", string.Join(" ", args.Select(a => "\"" + a.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""))) { UseShellExecute = false };
        using (var process = Process.Start(info)) { process.WaitForExit(); return process.ExitCode; }
    }
}
