#!/usr/bin/env python3
"""Stand-in of the Box service, for the agent's Box jobs (not Box itself).

Serves the endpoints BoxRestLibrary and BoxNetManager call, over https on 127.0.0.1:443 for the
names api.box.com, upload.box.net and www.box.com (point them at 127.0.0.1 in /etc/hosts). Its
certificate comes from a local CA it makes with openssl in its folder (ca.crt: trust it for Mono
with `cert-sync --user`). It keeps one account in memory: folders, files with their versions,
sign-in codes and tokens; 401 for a missing or expired token, 404 for an unknown id, 409 for a
name already taken in a folder.

  server.py serve [--token-lifetime S] [--while-pid PID]
  server.py put-job FILE...   puts a job folder holding the FILEs into Obrefen PrintBack/Print Queue
  server.py show [FILE_ID]    prints the folder tree, or the newest content of a file

Its folder is $BOX_STAND_IN_DIR, else /tmp/box-stand-in (the stand-in browser reads ca.crt there).
"""
import base64, hashlib, http.server, json, os, re, secrets, ssl, subprocess, sys, threading, time
import urllib.parse, urllib.request

DIR = os.environ.get("BOX_STAND_IN_DIR", "/tmp/box-stand-in")
NAMES = ["api.box.com", "upload.box.net", "www.box.com"]
lock = threading.Lock()
items = {"0": {"type": "folder", "id": "0", "name": "All Files", "parent": None, "children": []}}
codes, access, refresh = {}, {}, set()
next_id = [1000]
token_lifetime = [3600]


def make_certificates():
    os.makedirs(DIR, exist_ok=True)
    ca, key = os.path.join(DIR, "ca.crt"), os.path.join(DIR, "ca.key")
    if not os.path.exists(ca):
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650",
                        "-keyout", key, "-out", ca, "-subj", "/CN=Box stand-in CA",
                        "-addext", "basicConstraints=critical,CA:TRUE",
                        "-addext", "keyUsage=critical,keyCertSign,cRLSign"], check=True, capture_output=True)
    crt = os.path.join(DIR, "server.crt")
    if not os.path.exists(crt) or os.path.getmtime(crt) < os.path.getmtime(ca):
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "825",
                        "-CA", ca, "-CAkey", key, "-keyout", os.path.join(DIR, "server.key"), "-out", crt,
                        "-subj", "/CN=" + NAMES[0],
                        "-addext", "subjectAltName=" + ",".join("DNS:" + n for n in NAMES),
                        "-addext", "basicConstraints=CA:FALSE",
                        "-addext", "extendedKeyUsage=serverAuth"], check=True, capture_output=True)
    return crt, os.path.join(DIR, "server.key")


def new_id():
    next_id[0] += 1
    return str(next_id[0])


def mini(item):
    entry = {"type": item["type"], "id": item["id"], "name": item["name"]}
    if item["type"] == "file":
        entry.update(sequence_id=str(len(item["versions"]) - 1), etag=str(len(item["versions"]) - 1),
                     sha1=hashlib.sha1(item["versions"][-1]).hexdigest())
    else:
        entry.update(sequence_id="0", etag="0")
    return entry


def full(item):
    path, parent = [], item["parent"]
    while parent is not None:
        path.insert(0, mini(items[parent]))
        parent = items[parent]["parent"]
    now = time.strftime("%Y-%m-%dT%H:%M:%S+00:00", time.gmtime())
    info = dict(mini(item), created_at=now, modified_at=now, description="", item_status="active",
                size=sum(len(f["versions"][-1]) for f in children(item) if f["type"] == "file"),
                path_collection={"total_count": len(path), "entries": path},
                parent=mini(items[item["parent"]]),
                item_collection=listing(item))
    return info


def children(folder):
    return [items[i] for i in folder["children"]]


def listing(folder):
    entries = [mini(i) for i in children(folder)]
    return {"total_count": len(entries), "entries": entries, "offset": 0, "limit": 100,
            "order": [{"by": "type", "direction": "ASC"}, {"by": "name", "direction": "ASC"}]}


def taken(folder, name):
    return any(i["name"] == name for i in children(folder))


def add(parent, kind, name, data=None):
    item = {"type": kind, "id": new_id(), "name": name, "parent": parent["id"]}
    if kind == "folder":
        item["children"] = []
    else:
        item["versions"] = [data]
    items[item["id"]] = item
    parent["children"].append(item["id"])
    return item


def remove(item):
    for child in children(item) if item["type"] == "folder" else []:
        remove(child)
    del items[item["id"]]


def issue_tokens():
    token, renew = secrets.token_hex(16), secrets.token_hex(16)
    access[token] = time.time() + token_lifetime[0]
    refresh.add(renew)
    return {"access_token": token, "expires_in": token_lifetime[0], "token_type": "bearer",
            "refresh_token": renew, "restricted_to": []}


def multipart(body, content_type):
    boundary = re.search(r'boundary="?([^";]+)', content_type).group(1).encode()
    fields = {}
    for part in body.split(b"--" + boundary)[1:-1]:
        head, _, data = part[2:].partition(b"\r\n\r\n")
        head = head.decode("utf-8")
        name = re.search(r'\bname="([^"]*)"', head).group(1)
        filename = re.search(r'\bfilename="([^"]*)"', head)
        data = data[:-2] if data.endswith(b"\r\n") else data
        fields[name] = (filename.group(1), data) if filename else data.decode("utf-8")
    return fields


def locked(method):
    def run(self):
        with lock:
            method(self)
    return run


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, status, body=b"", content_type="application/json", headers=()):
        if isinstance(body, (dict, list)):
            body = json.dumps(body).encode()
        elif isinstance(body, str):
            body, content_type = body.encode(), "text/plain; charset=utf-8"
        self.send_response(status)
        for name, value in headers:
            self.send_header(name, value)
        if status != 204:
            self.send_header("Content-Type", content_type)
            self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if status != 204:
            self.wfile.write(body)

    def error(self, status, code, message):
        self.reply(status, {"type": "error", "status": status, "code": code, "message": message})

    def authorized(self):
        token = self.headers.get("Authorization", "")[len("Bearer "):]
        if access.get(token, 0) > time.time():
            return True
        self.reply(401, b"", headers=[("WWW-Authenticate", 'Bearer realm="Service", error="invalid_token"')])
        return False

    def find(self, item_id, kind):
        item = items.get(item_id)
        if item is None or item["type"] != kind:
            self.error(404, "not_found", "Not Found")
            return None
        return item

    def log_message(self, fmt, *args):
        sys.stderr.write("%s %s\n" % (self.headers.get("Host", "-") if hasattr(self, "headers") else "-", fmt % args))

    @locked
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        query = dict(urllib.parse.parse_qsl(url.query))
        m = re.fullmatch(r"/2\.0/(folders|files)/([^/]*)/(items|content)", url.path)
        if url.path == "/api/oauth2/authorize":
            if query.get("response_type") != "code" or not query.get("client_id") or not query.get("redirect_uri"):
                return self.error(400, "invalid_request", "response_type, client_id and redirect_uri are needed")
            code = secrets.token_hex(16)
            codes[code] = (query["client_id"], time.time() + 30)
            location = query["redirect_uri"] + ("&" if "?" in query["redirect_uri"] else "?") + "code=" + code
            self.reply(302, b"", headers=[("Location", location)])
        elif m and m.group(1, 3) == ("folders", "items"):
            folder = self.authorized() and self.find(m.group(2), "folder")
            if folder:
                self.reply(200, listing(folder))
        elif m and m.group(1, 3) == ("files", "content"):
            file = self.authorized() and self.find(m.group(2), "file")
            if file:
                self.reply(200, file["versions"][-1], "application/octet-stream")
        elif url.path == "/stand-in/show":
            file = query.get("id") and self.find(query["id"], "file")
            if file:
                self.reply(200, file["versions"][-1], "application/octet-stream")
            elif not query.get("id"):
                self.reply(200, self.tree(items["0"], ""))
        else:
            self.error(404, "not_found", "Not Found")

    def tree(self, folder, indent):
        text = ""
        for item in children(folder):
            if item["type"] == "folder":
                text += "%s%s/  (folder %s)\n" % (indent, item["name"], item["id"]) + self.tree(item, indent + "  ")
            else:
                text += "%s%s  (file %s, %d version(s), %d bytes)\n" % (
                    indent, item["name"], item["id"], len(item["versions"]), len(item["versions"][-1]))
        return text

    @locked
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        path = urllib.parse.urlsplit(self.path).path
        m = re.fullmatch(r"/api/2\.0/files/([^/]*)/content", path)
        if path == "/api/oauth2/token":
            form = dict(urllib.parse.parse_qsl(body.decode()))
            if not form.get("client_id") or not form.get("client_secret"):
                return self.error(400, "invalid_client", "client_id and client_secret are needed")
            grant = form.get("grant_type")
            self.log_message("token request, grant %s", grant)
            if grant == "authorization_code" and codes.get(form.get("code"), ("", 0))[0] == form["client_id"] \
                    and codes.pop(form["code"])[1] > time.time():
                self.reply(200, issue_tokens())
            elif grant == "refresh_token" and form.get("refresh_token") in refresh:
                refresh.discard(form["refresh_token"])
                self.reply(200, issue_tokens())
            else:
                self.reply(400, {"error": "invalid_grant", "error_description": "Invalid grant"})
        elif path == "/2.0/folders":
            if not self.authorized():
                return
            request = json.loads(body)
            parent = self.find(request["parent"]["id"], "folder")
            if parent and taken(parent, request["name"]):
                self.error(409, "item_name_in_use", "Item with the same name already exists")
            elif parent:
                self.reply(201, full(add(parent, "folder", request["name"])))
        elif path == "/api/2.0/files/content" or m:
            if not self.authorized():
                return
            fields = multipart(body, self.headers["Content-Type"])
            name, data = fields["file"]
            if m:
                file = self.find(m.group(1), "file")
                if file:
                    file["versions"].append(data)
            else:
                parent = self.find(fields.get("parent_id", ""), "folder")
                if parent and taken(parent, name):
                    return self.error(409, "item_name_in_use", "Item with the same name already exists")
                file = parent and add(parent, "file", name, data)
            if file:
                self.reply(201, {"total_count": 1, "entries": [mini(file)]})
        elif path == "/stand-in/put-job":
            queue = [i for i in children(items["0"]) if i["name"] == "Obrefen PrintBack"]
            queue = [i for i in children(queue[0]) if i["name"] == "Print Queue"] if queue else []
            if not queue:
                return self.error(404, "not_found", "No Obrefen PrintBack/Print Queue folder yet")
            job = add(queue[0], "folder", "Job %d" % (next_id[0] + 1))
            for name, data in json.loads(body).items():
                add(job, "file", name, base64.b64decode(data))
            self.reply(201, mini(job))
        else:
            self.error(404, "not_found", "Not Found")

    @locked
    def do_DELETE(self):
        url = urllib.parse.urlsplit(self.path)
        m = re.fullmatch(r"/2\.0/(folders|files)/([^/]*)", url.path)
        item = m and self.authorized() and self.find(m.group(2), m.group(1)[:-1])
        if not m:
            self.error(404, "not_found", "Not Found")
        elif item and item["id"] == "0":
            self.error(403, "access_denied_insufficient_permissions", "The root folder cannot be deleted")
        elif item and item["type"] == "folder" and item["children"] and "recursive=true" not in url.query:
            self.error(400, "folder_not_empty", "Folder is not empty")
        elif item:
            items[item["parent"]]["children"].remove(item["id"])
            remove(item)
            self.reply(204)


def serve(args):
    if "--token-lifetime" in args:
        token_lifetime[0] = int(args[args.index("--token-lifetime") + 1])
    crt, key = make_certificates()
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(crt, key)
    server = http.server.ThreadingHTTPServer(("127.0.0.1", 443), Handler)
    server.socket = context.wrap_socket(server.socket, server_side=True, do_handshake_on_connect=False)
    if "--while-pid" in args:
        pid = int(args[args.index("--while-pid") + 1])
        threading.Thread(target=watch, args=(pid, server), daemon=True).start()
    print("Box stand-in on https://127.0.0.1:443, CA " + os.path.join(DIR, "ca.crt"), flush=True)
    server.serve_forever()


def watch(pid, server):
    while os.path.exists("/proc/%d" % pid):
        time.sleep(1)
    server.shutdown()


def request(path, body=None):
    context = ssl.create_default_context(cafile=os.path.join(DIR, "ca.crt"))
    with urllib.request.build_opener(urllib.request.ProxyHandler({}), urllib.request.HTTPSHandler(context=context)) \
            .open(urllib.request.Request("https://api.box.com" + path, body), timeout=30) as reply:
        return reply.read()


if __name__ == "__main__":
    command = sys.argv[1] if len(sys.argv) > 1 else ""
    if command == "serve":
        serve(sys.argv[2:])
    elif command == "put-job" and len(sys.argv) > 2:
        files = {os.path.basename(f): base64.b64encode(open(f, "rb").read()).decode() for f in sys.argv[2:]}
        print(request("/stand-in/put-job", json.dumps(files).encode()).decode())
    elif command == "show":
        sys.stdout.buffer.write(request("/stand-in/show" + ("?id=" + sys.argv[2] if len(sys.argv) > 2 else "")))
    else:
        sys.exit(__doc__)
