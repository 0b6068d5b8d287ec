# Stand-in for the release server (the release API and the download hosts), run as an HTTP proxy:
#   python3 stubs/github.py RELEASES PORT
# RELEASES holds a folder per release, named by its tag, holding the asset files; the latest is the
# highest version. For a CONNECT to an allowed host it speaks TLS with a certificate from its own
# throwaway CA in stubs/ca/, which it adds to Mono's trust store with cert-sync --user.
import hashlib, http.server, json, os, re, socketserver, ssl, subprocess, sys

HOSTS = ["api.github.com", "github.com", "release-assets.githubusercontent.com", "objects.githubusercontent.com"]
REPO = "/repos/sample-dev/Time-Crisis-4-Recomp/releases/latest"
DOWNLOAD = re.compile(r"\A/sample-dev/Time-Crisis-4-Recomp/releases/download/([^/]+)/([^/]+)\Z")
releases, port = sys.argv[1], int(sys.argv[2])
ca = os.path.join(os.path.dirname(os.path.abspath(__file__)), "ca")

def authority():
    if not os.path.exists(os.path.join(ca, "host.pem")):
        os.makedirs(ca, exist_ok=True)
        run = lambda *a: subprocess.run(["openssl"] + list(a), cwd=ca, check=True, capture_output=True)
        run("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650", "-subj", "/CN=Release stand-in CA " + os.urandom(4).hex(), "-keyout", "ca.key", "-out", "ca.pem")
        run("req", "-newkey", "rsa:2048", "-nodes", "-subj", "/CN=github.com", "-keyout", "host.key", "-out", "host.csr")
        with open(os.path.join(ca, "san.ext"), "w") as f:
            f.write("subjectAltName=" + ",".join("DNS:" + h for h in HOSTS) + "\n")
        run("x509", "-req", "-in", "host.csr", "-CA", "ca.pem", "-CAkey", "ca.key", "-CAcreateserial", "-days", "3650", "-extfile", "san.ext", "-out", "host.pem")
    subprocess.run(["cert-sync", "--user", os.path.join(ca, "ca.pem")], check=True, capture_output=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(os.path.join(ca, "host.pem"), os.path.join(ca, "host.key"))
    return context

def version(tag):
    m = re.fullmatch(r"v?(\d+)\.(\d+)\.(\d+)", tag)
    return tuple(map(int, m.groups())) if m else None

def latest():
    tags = [t for t in os.listdir(releases) if version(t) and os.path.isdir(os.path.join(releases, t))]
    return max(tags, key=version) if tags else None

def asset(path, name):
    with open(path, "rb") as f:
        return {"name": name, "size": os.path.getsize(path), "digest": "sha256:" + hashlib.sha256(f.read()).hexdigest()}

class Proxy(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    host = None

    def do_CONNECT(self):
        host = self.path.rsplit(":", 1)[0]
        if host not in HOSTS:
            return self.reply(403, b"")
        self.send_response(200)
        self.end_headers()
        self.connection = CONTEXT.wrap_socket(self.connection, server_side=True)
        self.rfile, self.wfile, self.host = self.connection.makefile("rb"), socketserver._SocketWriter(self.connection), host

    def do_GET(self):
        path, tag = self.path.split("?")[0], latest()
        if self.host == "api.github.com" and path == REPO and tag:
            folder = os.path.join(releases, tag)
            body = {"tag_name": tag, "draft": False, "prerelease": False,
                    "assets": [asset(os.path.join(folder, n), n) for n in sorted(os.listdir(folder))]}
            return self.reply(200, json.dumps(body).encode(), "application/json")
        match = DOWNLOAD.match(path)
        if self.host == "github.com" and match and os.path.isfile(os.path.join(releases, *match.groups())):
            return self.reply(302, b"", location="https://objects.githubusercontent.com/" + "/".join(match.groups()))
        parts = path.strip("/").split("/")
        if self.host == "objects.githubusercontent.com" and len(parts) == 2 and os.path.isfile(os.path.join(releases, *parts)):
            with open(os.path.join(releases, *parts), "rb") as f:
                return self.reply(200, f.read(), "application/octet-stream")
        self.reply(404, b"")

    def reply(self, code, body, kind="text/plain", location=None):
        self.send_response(code)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        if location:
            self.send_header("Location", location)
        self.end_headers()
        self.wfile.write(body)

CONTEXT = authority()
server = http.server.ThreadingHTTPServer(("127.0.0.1", port), Proxy)
print("listening on 127.0.0.1:%d" % port, flush=True)
server.serve_forever()
