# Stand-in for the update portal, which is the licence server: this machine can't reach the real one.
# As a licence server's stand-in it accepts no licence: every request is answered 403 "Licence refused".
# Usage: python3 stubs/portal.py PORT  (listens on 127.0.0.1)
import http.server, sys


class Portal(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        self.send_error(403, "Licence refused")


http.server.HTTPServer(("127.0.0.1", int(sys.argv[1])), Portal).serve_forever()
