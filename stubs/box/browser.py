#!/usr/bin/env python3
"""Stand-in web browser for the Box sign-in (not a browser): registered in
HKCR\\htmlfile\\shell\\open\\command, BrowserLauncher starts it as `browser.py -nomerge URL`. It loads
the page and follows its redirects, as a user who allows the app would, until a page answers or the
agent ends it. It trusts the Box stand-in's CA ($BOX_STAND_IN_DIR, else /tmp/box-stand-in)."""
import http.client, os, ssl, sys, urllib.parse

url = sys.argv[-1]
context = ssl.create_default_context(cafile=os.path.join(os.environ.get("BOX_STAND_IN_DIR", "/tmp/box-stand-in"), "ca.crt"))
try:
    for _ in range(10):
        part = urllib.parse.urlsplit(url)
        if part.scheme == "https":
            connection = http.client.HTTPSConnection(part.hostname, part.port, timeout=60, context=context)
        else:
            connection = http.client.HTTPConnection(part.hostname, part.port, timeout=60)
        connection.request("GET", part.path + ("?" + part.query if part.query else ""))
        page = connection.getresponse()
        page.read()
        print(page.status, url, flush=True)
        if page.status not in (301, 302, 303, 307, 308):
            break
        url = urllib.parse.urljoin(url, page.getheader("Location"))
except Exception as e:
    print(url, e, flush=True)
