"""Shared by the HTTP stand-ins of stubs/: the seed data of dados.json, a threaded HTTP(S) server
(certificate from STUB_CERT and STUB_KEY, set by stubs/run) and JSON replies."""
import json
import os
import ssl
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

DADOS = json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "dados.json"), encoding="utf-8"))


class Manipulador(BaseHTTPRequestHandler):
    """Subclasses write trata(metodo); the request body is read once into self.bruto."""
    protocol_version = "HTTP/1.1"

    def log_message(self, formato, *args):
        sys.stderr.write("%s %s\n" % (self.address_string(), formato % args))

    def json(self):
        return json.loads(self.bruto) if self.bruto else {}

    def responde(self, status, dados, tipo="application/json"):
        corpo = dados if isinstance(dados, bytes) else json.dumps(dados).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", tipo)
        self.send_header("Content-Length", str(len(corpo)))
        self.end_headers()
        self.wfile.write(corpo)

    def _trata(self):
        self.bruto = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        try:
            self.trata(self.command)
        except (ValueError, KeyError, TypeError) as erro:
            self.responde(400, {"message": "requisicao invalida: %s" % erro})

    do_GET = do_POST = do_PUT = do_PATCH = do_DELETE = _trata


def serve(manipulador, tls):
    """Serves on the address and port of the command line."""
    servidor = ThreadingHTTPServer((sys.argv[1], int(sys.argv[2])), manipulador)
    servidor.daemon_threads = True
    if tls:
        contexto = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        contexto.load_cert_chain(os.environ["STUB_CERT"], os.environ["STUB_KEY"])
        servidor.socket = contexto.wrap_socket(servidor.socket, server_side=True)
    print("%s on %s:%s" % (manipulador.__name__, sys.argv[1], sys.argv[2]), flush=True)
    servidor.serve_forever()
