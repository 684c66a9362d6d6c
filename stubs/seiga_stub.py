#!/usr/bin/env python3
"""Stand-in for the illustration site, for runs and tests of niconicoSeigaGetter (not the real site).

An HTTP proxy on 127.0.0.1 that the program reaches through its proxy setting (http_proxy for mono,
WebRequest.DefaultWebProxy in the tests). Port: the first argument, else SEIGA_STUB_PORT, else 18080.
It answers the site's three hosts from data.json beside it:
- secure.nicovideo.jp, through CONNECT and TLS under a self-signed certificate that it makes in cert/
  with openssl and has Mono trust (cert-sync --user): the sign-in POST sets a user_session cookie
  for the account of data.json, and none for any other;
- seiga.nicovideo.jp: keyword, tag and illustrator results pages, 20 (illustrator 25) a page, which
  hold no results without a valid session;
- lohas.nicoseiga.jp: each image's file at /thumb/<ID>i; 404 for an image that has none.
Standard library only.
"""
import html
import json
import os
import secrets
import ssl
import subprocess
import sys
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote_plus, unquote_plus, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
with open(os.path.join(HERE, "data.json"), encoding="utf-8") as f:
    DATA = json.load(f)
SESSIONS = set()


def url_encode(word):
    # The same form as HttpUtility.UrlEncode: space as '+', "!*()" kept, '~' encoded.
    return quote_plus(word, safe="!*()").replace("~", "%7E")


def tls_context():
    cert_dir = os.path.join(HERE, "cert")
    cert, key = os.path.join(cert_dir, "cert.pem"), os.path.join(cert_dir, "key.pem")
    if not os.path.exists(cert):
        # Mono's store files a certificate under its subject, so each new one gets a subject of its own.
        os.makedirs(cert_dir, exist_ok=True)
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650",
                        "-subj", "/CN=secure.nicovideo.jp/O=seiga stub %d" % time.time(), "-addext", "subjectAltName=DNS:secure.nicovideo.jp",
                        "-keyout", key, "-out", cert], check=True, capture_output=True)
    subprocess.run(["cert-sync", "--user", cert], check=True, capture_output=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    return context


def results_page(kind, word, page, signed_in):
    """The html of one results page, in the markup that the program's patterns read."""
    if not signed_in:
        return "<html><body><p>ログインしてください</p></body></html>"
    images = DATA["images"]
    head = ""
    per_page = 20
    track = ""
    if kind == "search":
        words = word.split()
        hits = [i for i in images if all(any(w in t for t in [i["title"]] + i["tags"]) for w in words)]
        head = ('<div><a href="/search/%s?track=seiga_illust_keyword&target=illust">イラスト(%d)</a></div>'
                % (url_encode(word), len(hits)))
        track = "?track=seiga_illust_keyword"
    elif kind == "tag":
        hits = [i for i in images if word in i["tags"]]
        head = '<p>画像数：<strong class="search_total">%d件</strong></p>' % len(hits)
    else:
        hits = [i for i in images if i["user"] == word]
        per_page = 25
        if hits:
            name = html.escape(hits[0]["name"])
            head = '<a id="nicodic_user_%s" title="%s" href="/user/illust/%s">%s</a>' % (word, name, word, name)
        head += '<span class="title_text">このユーザーの投稿イラスト一覧&nbsp;(%d枚)</span>' % len(hits)
    shown = hits[(page - 1) * per_page:page * per_page]
    items = "\n".join('<li><a href="/seiga/im%s%s" ><img src="http://lohas.nicoseiga.jp/thumb/%sq?%d" alt=""></a></li>'
                      % (i["id"], track, i["id"], 1400000000 + int(i["id"])) for i in shown)
    if page * per_page >= len(hits):
        pager = '<span class="nolink">&nbsp;次の%d件&gt;&gt;</span>' % per_page
    else:
        pager = '<a href="?page=%d">&nbsp;次の%d件&gt;&gt;</a>' % (page + 1, per_page)
    return "<html><body>\n%s\n<ul>\n%s\n</ul>\n<div class=\"pager\">%s</div>\n</body></html>" % (head, items, pager)


class Handler(BaseHTTPRequestHandler):
    tunnel_host = None

    def answer(self, status, body=b"", content_type="text/html; charset=utf-8", headers=()):
        self.send_response(status)
        for name, value in headers:
            self.send_header(name, value)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_CONNECT(self):
        self.send_response(200, "Connection established")
        self.end_headers()
        self.wfile.flush()
        self.connection = self.server.tls.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb")
        self.tunnel_host = self.path.split(":")[0]
        self.handle_one_request()
        self.wfile.flush()

    def do_POST(self):
        length = int(self.headers.get("Content-Length", "0"))
        form = parse_qs(self.rfile.read(length).decode("ascii"))
        if self.tunnel_host != "secure.nicovideo.jp" or not self.path.startswith("/secure/login"):
            return self.answer(404)
        account = DATA["account"]
        headers = [("Location", "http://seiga.nicovideo.jp/")]
        if form.get("mail") == [account["mail"]] and form.get("password") == [account["password"]]:
            token = secrets.token_hex(16)
            SESSIONS.add(token)
            headers.append(("Set-Cookie", "user_session=%s; Domain=.nicovideo.jp; Path=/" % token))
        self.answer(302, headers=headers)

    def do_GET(self):
        url = urlsplit(self.path)
        host = url.hostname or self.tunnel_host
        parts = url.path.strip("/").split("/")
        if host == "lohas.nicoseiga.jp" and len(parts) == 2 and parts[0] == "thumb":
            found = [i for i in DATA["images"] if i["id"] + "i" == parts[1] and i["file"]]
            if not found:
                return self.answer(404)
            with open(os.path.join(HERE, found[0]["file"]), "rb") as f:
                return self.answer(200, f.read(), "image/jpeg")
        if host == "seiga.nicovideo.jp" and parts[0] in ("search", "tag", "user") and len(parts) >= 2:
            kind, word = ("user", parts[2]) if parts[0] == "user" else (parts[0], unquote_plus(parts[1]))
            page = int(parse_qs(url.query).get("page", ["1"])[0])
            cookies = [c.strip() for c in self.headers.get("Cookie", "").split(";")]
            signed_in = any(c.startswith("user_session=") and c[len("user_session="):] in SESSIONS for c in cookies)
            return self.answer(200, results_page(kind, word, page, signed_in).encode("utf-8"))
        self.answer(404)


def main():
    port = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get("SEIGA_STUB_PORT", "18080"))
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    server.tls = tls_context()
    print("seiga stub on 127.0.0.1:%d" % port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
