#!/usr/bin/env python3
"""Stand-in for the remote HTTP services the print client calls. The real services can't be
reached from here, so this one small server answers those calls and records each request it
receives. Standard library only.

  python3 server.py [--port 9180] [--data DIR] [--record FILE] [--sign-file EXE]

Endpoints (App.config key -> path). "signed" means the query carries uuid, version, timestamp,
sign and cipher from AppSignCalculator:
  POST /heartbeat?...          HearbeatUrl. Signed, body HeartbeatEntity. The answer is
                               data/heartbeat.json, or the JSON last POSTed to /_heartbeat.
  GET  /notice/<name>          A heartbeat notificationPluginVos[].path. The client fetches
                               HearbeatUrl with "/heartbeat" replaced by that path. Serves
                               data/notices/<name>; if missing it answers {"code":-1}.
  GET  /template/content       GetTemplateContentCodeURL, called with ?tempCode=C[&tempVersion=V]
                               or ?tempId=C&tempType=T. Answers {code:200,data:{tempData:
                               b64(data/templates/C.json), cusTempData: b64(C.custom.json) or "",
                               pullDataFlag:"0"}}. An unknown code gets {code:404,message}.
  GET  /template-domain?...&path=P   TEMPLATE_DOMAIN_BASE, the template proxy. P is a URL or path,
                               and it serves data/templates/<basename of P> like /templates/.
  GET  /templates/<name>       A template by URL. The body is the base64 of the file, which the
                               client decodes. A file that isn't JSON is sent as it is. With
                               platform=3.0 in the URL's query it adds the header
                               TemplatePlatform: 3.0.
  POST /secret/retrieve?...    SecretRetrieveUrl. Signed, body {"token":T}. Answers
                               {"key": b64(aesKey), "ttl": ms} from data/secret.json. A bad or
                               missing signature gets 401, an empty token or one listed in
                               unknownTokens gets 404.
  POST /gateway[/...]          PrintLogGatewayBaseUrl (any subpath). Answers {"printlog_response":
                               {"code":"0",...}}, or an "error_response" while a failure count
                               set through /_printlog lasts.
  GET  /update/<file>          Serves data/update/. CheckVersionUrl -> version.txt, UpdateLogUrl
                               -> update.txt, InstallerDownloadUrl and the heartbeat "url" ->
                               setup.exe.
  GET  /files/<path>           Files by URL from data/files/, e.g. a PDF for FilePrintHandler.
Control endpoints for tests (these are not recorded):
  GET /_record (JSON array of the record)   DELETE /_record (clear it)
  GET /_heartbeat (current answer)   POST /_heartbeat (JSON body replaces the answer)
  DELETE /_heartbeat (back to data/heartbeat.json)
  POST /_printlog {"fail": N} (the next N print-log posts get error_response)   GET /_health
Each recorded request is one JSON line in the record file (default <data>/received.jsonl).
Signatures are always checked for shape (both sign and cipher are base64 of 32 bytes, and the
timestamp is a number). With --sign-file (the file the client hashes, the one
AppManagementInfo.GetAppSignPath names) they are also fully verified: the server decrypts cipher
with AES-128-CBC to get the salt, then checks the HMAC-SHA256.
"""
import argparse, base64, hashlib, hmac, json, mimetypes, os, threading, time
from functools import reduce
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
ARGS = None
LOCK = threading.Lock()
STATE = {"heartbeat": None, "printlog_fail": 0, "seq": 0}


# --- AES-128 decryption (only used to verify signatures when --sign-file is given) ----------
def _mul(a, b):
    r = 0
    while b:
        if b & 1:
            r ^= a
        a = ((a << 1) ^ 0x11B) if a & 0x80 else a << 1
        b >>= 1
    return r


SBOX = [0] * 256
for _x in range(256):
    _inv = 0 if _x == 0 else next(y for y in range(1, 256) if _mul(_x, y) == 1)
    _s = _inv
    for _k in range(1, 5):
        _s ^= ((_inv << _k) | (_inv >> (8 - _k))) & 0xFF
    SBOX[_x] = _s ^ 0x63
INV_SBOX = [0] * 256
for _x in range(256):
    INV_SBOX[SBOX[_x]] = _x


def _round_keys(key):
    w, rcon = [list(key[i:i + 4]) for i in range(0, 16, 4)], 1
    for i in range(4, 44):
        t = list(w[i - 1])
        if i % 4 == 0:
            t = [SBOX[b] for b in t[1:] + t[:1]]
            t[0] ^= rcon
            rcon = _mul(rcon, 2)
        w.append([a ^ b for a, b in zip(w[i - 4], t)])
    return [sum(w[r * 4:r * 4 + 4], []) for r in range(11)]


def _decrypt_block(rk, block):
    s = [b ^ k for b, k in zip(block, rk[10])]
    for r in range(9, -1, -1):
        s = [INV_SBOX[s[i % 4 + 4 * ((i // 4 - i % 4) % 4)]] for i in range(16)]
        s = [b ^ k for b, k in zip(s, rk[r])]
        if r:
            m = [[14, 11, 13, 9], [9, 14, 11, 13], [13, 9, 14, 11], [11, 13, 9, 14]]
            s = [reduce(lambda x, y: x ^ y, (_mul(s[4 * c + j], m[i][j]) for j in range(4)))
                 for c in range(4) for i in range(4)]
    return bytes(s)


def aes128_cbc_decrypt(key, iv, data):
    rk, out, prev = _round_keys(key), b"", iv
    for i in range(0, len(data), 16):
        blk = data[i:i + 16]
        out += bytes(a ^ b for a, b in zip(_decrypt_block(rk, blk), prev))
        prev = blk
    return out


# --- signature check (AppSignCalculator) ----------------------------------------------------
def check_sign(q, body):
    res = {}
    missing = [k for k in ("uuid", "version", "timestamp", "sign", "cipher") if k not in q]
    if missing:
        return dict(ok=False, reason="missing " + ",".join(missing))
    for k in ("uuid", "version"):
        if not q[k]:
            res.setdefault("warnings", []).append(k + " empty")
    try:
        sign, cipher = base64.b64decode(q["sign"], validate=True), base64.b64decode(q["cipher"], validate=True)
    except Exception as e:
        return dict(res, ok=False, reason="sign/cipher not base64: %s" % e)
    if len(sign) != 32 or len(cipher) != 32 or not q["timestamp"].isdigit():
        return dict(res, ok=False, reason="bad shape (sign %d bytes, cipher %d bytes, timestamp %r)"
                    % (len(sign), len(cipher), q["timestamp"]))
    res.update(ok=True, verified=None)
    if ARGS.sign_file:
        fp = hashlib.sha256(open(ARGS.sign_file, "rb").read()).digest()
        salt = aes128_cbc_decrypt(fp[:16], fp[16:], cipher)
        parity = bin(reduce(lambda a, b: a ^ b, salt)).count("1") & 1
        parts = [q["uuid"], q["version"], fp.hex().upper(), q["timestamp"]]
        pre = "".join(parts).encode() + body if parity == 0 else body + "".join(reversed(parts)).encode()
        res["verified"] = hmac.compare_digest(hmac.new(salt, pre, hashlib.sha256).digest(), sign)
        res["ok"] = res["verified"]
        if not res["ok"]:
            res["reason"] = "HMAC mismatch"
    return res


# --- helpers --------------------------------------------------------------------------------
def data_path(*parts):
    return os.path.join(ARGS.data, *parts)


def safe_file(base, rel):
    """Return a file path under data/<base>, or None (no escaping the folder)."""
    root = os.path.realpath(data_path(base))
    p = os.path.realpath(os.path.join(root, unquote(rel).lstrip("/")))
    return p if p.startswith(root + os.sep) and os.path.isfile(p) else None


def read_json(path, default=None):
    try:
        with open(path, encoding="utf-8") as f:
            return json.load(f)
    except FileNotFoundError:
        return default


def b64(data):
    return base64.b64encode(data).decode("ascii")


def template_body(path):
    raw = open(path, "rb").read()
    return b64(raw).encode() if raw.lstrip()[:1] in (b"{", b"[") else raw


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    server_version = "RemoteServiceStub/1.0"

    def log_message(self, fmt, *a):
        print("%s %s" % (self.log_date_time_string(), fmt % a), flush=True)

    def read_body(self):
        if self.headers.get("Transfer-Encoding", "").lower() == "chunked":
            out = b""
            while True:
                n = int(self.rfile.readline().split(b";")[0].strip() or b"0", 16)
                if n == 0:
                    while self.rfile.readline() not in (b"\r\n", b"\n", b""):
                        pass
                    return out
                out += self.rfile.read(n)
                self.rfile.readline()
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def send(self, status, body, ctype="application/json; charset=utf-8", headers=None):
        if not isinstance(body, (bytes, str)):
            body = json.dumps(body, ensure_ascii=False, separators=(",", ":"))
        if isinstance(body, str):
            body = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        for k, v in (headers or {}).items():
            self.send_header(k, v)
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)
        return status

    def do_GET(self): self.dispatch()
    def do_POST(self): self.dispatch()
    def do_PUT(self): self.dispatch()
    def do_DELETE(self): self.dispatch()
    def do_HEAD(self): self.dispatch()

    def dispatch(self):
        u = urlsplit(self.path)
        self.route, self.qs = u.path, u.query
        self.q = {k: v[0] if len(v) == 1 else v for k, v in parse_qs(u.query, keep_blank_values=True).items()}
        self.body = self.read_body()
        self.note = {}
        if self.route.startswith("/_"):
            return self.control()
        name, status = "unknown", None
        try:
            for prefix, name, fn in ROUTES:
                if self.route == prefix or self.route.startswith(prefix + "/"):
                    status = fn(self)
                    break
            else:
                name, status = "unknown", self.send(404, {"code": 404, "message": "no such endpoint: " + self.route})
        except Exception as e:
            status = self.send(500, {"code": 500, "message": "stub error: %r" % e})
        self.record(name, status)

    def record(self, endpoint, status):
        try:
            text, enc = self.body.decode("utf-8"), "text"
        except UnicodeDecodeError:
            text, enc = b64(self.body), "base64"
        entry = {"time": time.strftime("%Y-%m-%dT%H:%M:%S"), "endpoint": endpoint, "method": self.command,
                 "path": self.route, "query_string": self.qs, "query": self.q,
                 "headers": {k: v for k, v in self.headers.items()
                             if k.lower() not in ("connection", "accept-encoding", "expect")},
                 "body": text, "body_encoding": enc, "status": status}
        if self.body:
            try:
                entry["json"] = json.loads(self.body)
            except ValueError:
                pass
        entry.update(self.note)
        with LOCK:
            STATE["seq"] += 1
            entry = dict(seq=STATE["seq"], **entry)
            with open(ARGS.record, "a", encoding="utf-8") as f:
                f.write(json.dumps(entry, ensure_ascii=False) + "\n")

    # --- control -----------------------------------------------------------------------------
    def control(self):
        r, m = self.route, self.command
        if r == "/_health":
            return self.send(200, {"ok": True})
        if r == "/_record" and m == "GET":
            with LOCK:
                try:
                    lines = open(ARGS.record, encoding="utf-8").read().splitlines()
                except FileNotFoundError:
                    lines = []
            return self.send(200, "[" + ",".join(l for l in lines if l.strip()) + "]")
        if r == "/_record" and m == "DELETE":
            with LOCK:
                open(ARGS.record, "w").close()
            return self.send(200, {"ok": True})
        if r == "/_heartbeat":
            if m == "POST":
                try:
                    STATE["heartbeat"] = json.loads(self.body)
                except ValueError as e:
                    return self.send(400, {"ok": False, "message": "body is not JSON: %s" % e})
            elif m == "DELETE":
                STATE["heartbeat"] = None
            return self.send(200, heartbeat_answer())
        if r == "/_printlog" and m == "POST":
            try:
                STATE["printlog_fail"] = int(json.loads(self.body or b"{}").get("fail", 0))
            except (ValueError, AttributeError, TypeError) as e:
                return self.send(400, {"ok": False, "message": "expected {\"fail\": N}: %s" % e})
            return self.send(200, {"ok": True, "fail": STATE["printlog_fail"]})
        return self.send(404, {"ok": False, "message": "unknown control endpoint"})


def heartbeat_answer():
    if STATE["heartbeat"] is not None:
        return STATE["heartbeat"]
    return read_json(data_path("heartbeat.json"), {"status": 200, "message": "success"})


# --- endpoints --------------------------------------------------------------------------------
def signed(h):
    h.note["sign_check"] = check_sign(h.q, h.body)
    return h.note["sign_check"]["ok"]


def ep_heartbeat(h):
    if not signed(h):
        return h.send(401, {"status": 401, "message": "signature rejected: " + h.note["sign_check"]["reason"]})
    return h.send(200, heartbeat_answer())


def ep_notice(h):
    p = safe_file("notices", h.route[len("/notice/"):])
    if not p:
        return h.send(200, {"code": -1, "message": "notification not found"})
    return h.send(200, open(p, "rb").read(), mimetypes.guess_type(p)[0] or "text/html; charset=utf-8")


def ep_template_by_code(h):
    code = h.q.get("tempCode") or h.q.get("tempId")
    if not code:
        return h.send(200, {"code": 400, "message": "tempCode (or tempId) is required"})
    p = safe_file("templates", code + ".json")
    if not p:
        return h.send(200, {"code": 404, "message": "template not found: %s" % code})
    c = safe_file("templates", code + ".custom.json")
    data = {"tempData": b64(open(p, "rb").read()), "cusTempData": b64(open(c, "rb").read()) if c else "",
            "pullDataFlag": "0"}
    return h.send(200, {"code": 200, "message": "success", "data": data})


def serve_template(h, name, query):
    p = safe_file("templates", os.path.basename(name))
    if not p:
        return h.send(404, "template not found: " + name, "text/plain; charset=utf-8")
    extra = {"TemplatePlatform": "3.0"} if "3.0" in parse_qs(query).get("platform", []) else None
    return h.send(200, template_body(p), "text/plain; charset=utf-8", extra)


def ep_template_domain(h):
    target = h.q.get("path") or ""
    if isinstance(target, list):
        target = target[0]
    u = urlsplit(unquote(target))
    h.note["template_target"] = unquote(target)
    return serve_template(h, u.path, u.query)


def ep_templates(h):
    return serve_template(h, h.route[len("/templates/"):], h.qs)


def ep_secret(h):
    if not signed(h):
        return h.send(401, {"message": "signature rejected: " + h.note["sign_check"]["reason"]})
    cfg = read_json(data_path("secret.json"), {})
    try:
        token = json.loads(h.body).get("token")
    except (ValueError, AttributeError):
        token = None
    if not token or token in cfg.get("unknownTokens", []):
        return h.send(404, {"message": "unknown token"})
    return h.send(200, {"key": b64(cfg["aesKey"].encode("utf-8")), "ttl": cfg.get("ttl", 3600000)})


def ep_gateway(h):
    with LOCK:
        fail = STATE["printlog_fail"] > 0
        STATE["printlog_fail"] -= 1 if fail else 0
    if fail:
        return h.send(200, {"error_response": {"code": "500", "zh_desc": "stub failure", "en_desc": "stub failure"}})
    return h.send(200, {"printlog_response": {"code": "0", "message": "success", "success": True}})


def serve_dir(base):
    def ep(h):
        p = safe_file(base, h.route[len(base) + 2:])
        if not p:
            return h.send(404, "not found: " + h.route, "text/plain; charset=utf-8")
        return h.send(200, open(p, "rb").read(), mimetypes.guess_type(p)[0] or "application/octet-stream")
    return ep


ROUTES = [
    ("/heartbeat", "heartbeat", ep_heartbeat),
    ("/notice", "notice", ep_notice),
    ("/template/content", "template_by_code", ep_template_by_code),
    ("/template-domain", "template_domain", ep_template_domain),
    ("/templates", "template_by_url", ep_templates),
    ("/secret/retrieve", "secret", ep_secret),
    ("/gateway", "printlog", ep_gateway),
    ("/update", "update", serve_dir("update")),
    ("/files", "files", serve_dir("files")),
]


def main():
    global ARGS
    ap = argparse.ArgumentParser(description="Stand-in for the print client's remote services")
    ap.add_argument("--port", type=int, default=9180)
    ap.add_argument("--data", default=os.path.join(HERE, "data"))
    ap.add_argument("--record", help="record file (default <data>/received.jsonl)")
    ap.add_argument("--sign-file", help="file whose SHA-256 keys the signatures (the client exe); "
                                        "given, signatures are fully verified")
    ARGS = ap.parse_args()
    ARGS.data = os.path.abspath(ARGS.data)
    ARGS.record = os.path.abspath(ARGS.record or os.path.join(ARGS.data, "received.jsonl"))
    srv = ThreadingHTTPServer(("127.0.0.1", ARGS.port), Handler)
    print("remote service stub on http://127.0.0.1:%d data=%s record=%s" % (ARGS.port, ARGS.data, ARGS.record),
          flush=True)
    try:
        srv.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
