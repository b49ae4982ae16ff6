#!/usr/bin/env python3
"""Stand-in for the mobile-print cloud service that MobilePrintAPI talks to: a plain HTTP
server on loopback, written from what MobilePrintClient sends and reads. It keeps its state in
memory: the accounts it accepts, the sign-in sessions and tokens it issued, worker registrations,
queued print commands with their documents and tickets, and the status updates it received.

  server.py serve [--port 8765] --account 'EMAIL:key=value,key=value[;key=value...]' ...
      Each account lists its sign-in pages (';' between pages); a one-page account signs in with
      one final post, as the agent does. An unknown account, wrong values or an unknown token are
      refused with 401 and the ErrorResult JSON the client reads.
  server.py queue FILE TICKET [--mime TYPE] [--name NAME] [--registration ID] [--port 8765]
      Queues a print job for a registered worker (the latest registration unless named).
  server.py show [--port 8765]
      Prints what the service recorded, as JSON.
"""
import argparse, base64, json, mimetypes, os, re, secrets, sys, threading, time, uuid
import urllib.error, urllib.parse, urllib.request
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

LOCK = threading.Lock()
STATE = {"accounts": {}, "sessions": {}, "tokens": {}, "registrations": {}, "commands": {},
         "status_updates": [], "password_resets": []}
DOCUMENTS = {}  # command id -> bytes
# Enum numbers as the client sends them (StatusEnumList, StatusReasonEnumList).
STATUS = ["Created", "Processing", "Success", "Failed", "Online", "Offline", "ConfirmationRequired",
          "Ignored", "Pending"]
REASON = {-1: "Unknown", 0: "JobCompletedSuccessfully", 1: "JobProcessingExcededAllowedTime",
          2: "UnsupportedDocumentFormat", 3: "DocumentDeleted", 4: "DocumentTransformationFailure",
          5: "LicenseUnavailable", 6: "PrintGovernanceRuleViolation", 7: "DceEngineTimeout",
          8: "DocumentSpoolingFailure"}
TOKEN_LIFETIME = 24 * 3600


def parse_account(spec):
    email, _, pages = spec.partition(":")
    return email.lower(), [dict(kv.split("=", 1) for kv in page.split(",") if kv) for page in pages.split(";")]


def wcf_date(seconds):
    # DataContractJsonSerializer reads dates only as "\/Date(ms+offset)\/" (the escaped slashes
    # are restored after json.dumps).
    return "/Date(%d+0000)/" % int(seconds * 1000)


class Refused(Exception):
    def __init__(self, code, detail):
        self.code, self.detail = code, detail


class Handler(BaseHTTPRequestHandler):
    def log_message(self, fmt, *args):
        sys.stderr.write("mobileprint: " + (fmt % args) + "\n")

    def base(self):
        return "http://%s:%d" % self.server.server_address[:2]

    def reply(self, code, body, content_type="application/json"):
        if not isinstance(body, bytes):
            body = json.dumps(body).replace('"/Date(', '"\\/Date(').replace(')/"', ')\\/"').encode()
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(body)

    def body(self):
        # JSON bodies are UTF-8.
        data = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        return json.loads(data.decode("utf-8")) if data.strip() else None

    def account_of_token(self):
        token = self.headers.get("Authorization")
        entry = STATE["tokens"].get(token)
        if entry is None or entry["expires"] < time.time():
            raise Refused(401, "The token is unknown or expired.")
        return entry["email"]

    def own_registration(self, email, reg_id):
        reg = STATE["registrations"].get(reg_id.lower())
        if reg is None or reg["Account"] != email:
            raise Refused(404, "No such registration.")
        return reg

    def own_command(self, email, cmd_id):
        cmd = STATE["commands"].get(cmd_id.lower())
        if cmd is None or STATE["registrations"].get(cmd["RegistrationId"], {}).get("Account") != email:
            raise Refused(404, "No such command.")
        return cmd

    def handle_any(self, method):
        path, _, query = self.path.partition("?")
        path = re.sub("/+", "/", path)  # later calls join "{url}/homeworker" onto a URL ending in '/'
        try:
            with LOCK:
                code, body = self.route(method, path, query)
            if isinstance(body, tuple):
                self.reply(code, body[0], body[1])
            else:
                self.reply(code, body)
        except Refused as e:
            self.reply(e.code, {"Code": str(e.code), "Detail": e.detail, "DevDetail": method + " " + path,
                                "TalriraErrorCode": None})

    do_GET = lambda self: self.handle_any("GET")
    do_POST = lambda self: self.handle_any("POST")
    do_DELETE = lambda self: self.handle_any("DELETE")

    def auth_page(self, sid, message=None):
        session = STATE["sessions"][sid]
        pages = STATE["accounts"][session["email"]]
        last = session["page"] == len(pages) - 1
        return {"Alert": message, "Description": "Sign in to mobile print", "IsStep": not last,
                "PasswordReset": {"Label": "Forgot your password?", "URL": "%s/auth/%s/resetpassword" % (self.base(), sid)},
                "ServiceURL": "%s/auth/%s/%s" % (self.base(), sid, "final" if last else "step"),
                "StoragePermitted": True, "SupportInfoRef": None, "TokenTransfromServiceURI": None,
                "UIParamGroups": [{"Description": "Page %d of %d" % (session["page"] + 1, len(pages)), "UIParams": [
                    {"Description": key, "DictionaryName": key, "DictionaryValue": "", "IsRequired": True,
                     "IsSecure": "password" in key.lower(), "IsVisible": True,
                     "KeyboardType": 1 if "password" in key.lower() else 0, "Label": key, "PlaceHolder": key}
                    for key in pages[session["page"]]]}]}

    def check_page(self, session, posted):
        # Posted as a DataContractJsonSerializer dictionary: [{"Key": ..., "Value": ...}, ...].
        values = {p["Key"]: p["Value"] for p in posted or []}
        expected = STATE["accounts"][session["email"]][session["page"]]
        if any(values.get(k) != v for k, v in expected.items()):
            raise Refused(401, "The sign-in values are not correct.")

    def route(self, method, path, query):
        parts = path.strip("/").split("/")
        if method == "GET" and len(parts) == 2 and parts[0] == "EmailLookup" and parts[1].startswith("email="):
            email = urllib.parse.unquote(parts[1][6:]).lower()
            if email not in STATE["accounts"]:
                raise Refused(401, "This email address has no mobile print account.")
            sid = uuid.uuid4().hex
            STATE["sessions"][sid] = {"email": email, "page": 0, "query": query}
            return 200, self.auth_page(sid)
        if len(parts) == 3 and parts[0] == "auth" and parts[1] in STATE["sessions"]:
            sid, session = parts[1], STATE["sessions"][parts[1]]
            if method == "GET" and parts[2] == "resetpassword":
                STATE["password_resets"].append({"email": session["email"], "time": time.time()})
                return 200, self.auth_page(sid, "A password reset message was sent to " + session["email"] + ".")
            last = session["page"] == len(STATE["accounts"][session["email"]]) - 1
            if method == "POST" and parts[2] == ("final" if last else "step"):
                self.check_page(session, self.body())
                if not last:
                    session["page"] += 1
                    return 200, self.auth_page(sid)
                del STATE["sessions"][sid]
                token, now = secrets.token_hex(16), time.time()
                STATE["tokens"][token] = {"email": session["email"], "issued": now, "expires": now + TOKEN_LIFETIME}
                return 200, {"PrimaryURL": self.base() + "/", "ReturnToken": token, "SecondaryURL": "",
                             "StoragePermitted": True, "TokenCreationDate": wcf_date(now),
                             "TokenExpirationDate": wcf_date(now + TOKEN_LIFETIME)}
        if parts[0] == "homeworker":
            return self.homeworker(method, parts[1:], self.account_of_token())
        if parts[0] == "standin":
            return self.standin(method, parts[1:])
        raise Refused(404, "No such resource.")

    def homeworker(self, method, parts, email):
        if parts == ["registrations"] and method == "POST":
            reg = self.body()
            reg_id = reg["RegistrationId"].lower()  # registering again replaces the worker's entry
            reg.update(RegistrationId=reg_id, Account=email, Registered=time.time())
            STATE["registrations"][reg_id] = reg
            return 200, reg
        if parts == ["registrations"] and method == "GET":
            return 200, [r for r in STATE["registrations"].values() if r["Account"] == email]
        if len(parts) == 2 and parts[0] == "registrations" and method == "DELETE":
            self.own_registration(email, parts[1])
            return 200, STATE["registrations"].pop(parts[1].lower())
        if len(parts) == 3 and parts[0] == "registrations" and parts[2] == "commands" and method == "GET":
            reg = self.own_registration(email, parts[1])
            handed = [c for c in STATE["commands"].values()
                      if c["RegistrationId"] == reg["RegistrationId"] and c["Status"] == "Created"]
            for cmd in handed:
                cmd["Status"] = "Processing"  # handed to the worker once
            return 200, [{k: v for k, v in c.items() if k not in ("Status", "StatusReason", "Message", "DocumentFetched")}
                         for c in handed]
        if len(parts) == 3 and parts[:2] == ["documents", "data"] and method == "GET":
            cmd = self.own_command(email, parts[2])
            cmd["DocumentFetched"] = True
            return 200, (DOCUMENTS[cmd["CommandId"]], cmd["MimeType"])
        if parts == ["updatejobstatus"] and method == "POST":
            info = self.body()
            cmd = self.own_command(email, info["CommandId"])
            status, reason = STATUS[info["Status"]], REASON.get(info["Reason"], str(info["Reason"]))
            cmd.update(Status=status, StatusReason=reason, Message=info.get("Message"))
            STATE["status_updates"].append({"CommandId": cmd["CommandId"], "Status": status, "Reason": reason,
                                            "Message": info.get("Message"), "time": time.time()})
            return 200, {"CommandId": cmd["CommandId"], "Status": status}
        raise Refused(404, "No such resource.")

    def standin(self, method, parts):
        # The stand-in's own requests, used by its queue and show commands.
        if parts == ["jobs"] and method == "POST":
            job = self.body()
            regs = sorted(STATE["registrations"].values(), key=lambda r: r["Registered"])
            reg_id = (job.get("registration") or (regs[-1]["RegistrationId"] if regs else "")).lower()
            if reg_id not in STATE["registrations"]:
                raise Refused(409, "No such worker is registered.")
            cmd_id = str(uuid.uuid4())
            DOCUMENTS[cmd_id] = base64.b64decode(job["document"])
            STATE["commands"][cmd_id] = {"CommandId": cmd_id, "RegistrationId": reg_id,
                                         "CommandType": {"CommandTypeId": 0, "CommandName": "Print"},
                                         "DisplayName": job["name"], "MimeType": job["mime"],
                                         "QueueName": "PrintBack Queue", "PrintOptions": job["ticket"],
                                         "Status": "Created", "DocumentFetched": False}
            return 200, STATE["commands"][cmd_id]
        if parts == ["state"] and method == "GET":
            return 200, STATE
        raise Refused(404, "No such resource.")


def call(port, path, payload=None):
    req = urllib.request.Request("http://127.0.0.1:%d/standin/%s" % (port, path),
                                 data=None if payload is None else json.dumps(payload).encode(),
                                 headers={"Content-Type": "application/json"})
    try:
        with urllib.request.urlopen(req) as resp:
            return json.load(resp)
    except urllib.error.HTTPError as e:
        sys.exit("mobileprint: %s" % e.read().decode())


def main():
    ap = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
    ap.add_argument("command", choices=["serve", "queue", "show"])
    ap.add_argument("file", nargs="?")
    ap.add_argument("ticket", nargs="?")
    ap.add_argument("--port", type=int, default=8765)
    ap.add_argument("--account", action="append", default=[])
    ap.add_argument("--mime")
    ap.add_argument("--name")
    ap.add_argument("--registration")
    a = ap.parse_args()
    if a.command == "serve":
        STATE["accounts"].update(parse_account(s) for s in a.account)
        ThreadingHTTPServer(("127.0.0.1", a.port), Handler).serve_forever()
    elif a.command == "queue":
        if not (a.file and a.ticket):
            ap.error("queue needs FILE and TICKET")
        with open(a.file, "rb") as f, open(a.ticket, encoding="utf-8") as t:
            job = {"document": base64.b64encode(f.read()).decode(), "ticket": t.read(),
                   "name": a.name or os.path.basename(a.file), "registration": a.registration,
                   "mime": a.mime or mimetypes.guess_type(a.file)[0] or "application/octet-stream"}
        print(call(a.port, "jobs", job)["CommandId"])
    else:
        print(json.dumps(call(a.port, "state"), indent=2))


if __name__ == "__main__":
    main()
