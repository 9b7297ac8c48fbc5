#!/usr/bin/env python3
"""Stand-in for the PixGateway notification server (pagamentos.example:9000).

A websocket at / that registers each client by its {"type": "client_id", "data": ...} message,
and POST /webhooks/ (the notification URL given to ShiPay), relayed as a text message to every
registered client, in frames of at most 32 bytes (a text frame and its continuations), as a server
may fragment a message.

    python3 stubs/pixgateway.py address port
"""
import base64
import hashlib
import json
import struct
import threading

from comum import Manipulador, serve

CLIENTES = {}
TRAVA = threading.Lock()


def quadros(texto, tamanho=32):
    dados = texto.encode("utf-8")
    partes = [dados[i:i + tamanho] for i in range(0, len(dados), tamanho)] or [b""]
    return b"".join(bytes([(0x80 if n == len(partes) - 1 else 0) | (0x0 if n else 0x1), len(parte)]) + parte
                    for n, parte in enumerate(partes))


class PixGateway(Manipulador):
    def trata(self, metodo):
        if metodo == "GET" and (self.headers.get("Upgrade") or "").lower() == "websocket":
            return self.websocket()
        if metodo == "POST" and self.path.rstrip("/") == "/webhooks":
            texto = self.bruto.decode("utf-8")
            json.loads(texto)
            with TRAVA:
                destinos = list(CLIENTES.items())
            for conexao, (_, trava) in destinos:
                with trava:
                    conexao.sendall(quadros(texto))
            return self.responde(200, {"entregue": len(destinos)})
        self.responde(404, {"message": "Not Found"})

    def websocket(self):
        chave = self.headers["Sec-WebSocket-Key"] + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11"
        self.send_response(101)
        self.send_header("Upgrade", "websocket")
        self.send_header("Connection", "Upgrade")
        self.send_header("Sec-WebSocket-Accept", base64.b64encode(hashlib.sha1(chave.encode()).digest()).decode())
        self.end_headers()
        self.wfile.flush()
        trava = threading.Lock()
        try:
            while True:
                codigo, dados = self.le_quadro()
                if codigo == 0x8:
                    with trava:
                        self.connection.sendall(b"\x88\x00")
                    return
                if codigo == 0x9:
                    with trava:
                        self.connection.sendall(bytes([0x8A, len(dados)]) + dados)
                if codigo == 0x1:
                    mensagem = json.loads(dados.decode("utf-8"))
                    if mensagem.get("type") == "client_id":
                        with TRAVA:
                            CLIENTES[self.connection] = (mensagem.get("data"), trava)
        except (ConnectionError, OSError, ValueError):
            pass
        finally:
            with TRAVA:
                CLIENTES.pop(self.connection, None)
            self.close_connection = True

    def le_quadro(self):
        cabecalho = self.rfile.read(2)
        if len(cabecalho) < 2:
            raise ConnectionError("fechado")
        tamanho = cabecalho[1] & 0x7F
        if tamanho == 126:
            tamanho = struct.unpack(">H", self.rfile.read(2))[0]
        elif tamanho == 127:
            tamanho = struct.unpack(">Q", self.rfile.read(8))[0]
        mascara = self.rfile.read(4) if cabecalho[1] & 0x80 else b"\x00" * 4
        dados = self.rfile.read(tamanho)
        return cabecalho[0] & 0x0F, bytes(b ^ mascara[i % 4] for i, b in enumerate(dados))


if __name__ == "__main__":
    serve(PixGateway, tls=True)
