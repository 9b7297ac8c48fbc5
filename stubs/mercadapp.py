#!/usr/bin/env python3
"""Stand-in for the Mercadapp API (www.merconnect.com.br).

Password grant against the client of dados.json, bearer tokens, the online orders of dados.json
(PATCH stores code_erp), and batches: a multipart kind and CSV attachment, kept and served back
at the attachment url; an unknown kind is rejected.

    python3 stubs/mercadapp.py address port
"""
import copy
import email.parser
import re
import threading
import uuid

from comum import DADOS, Manipulador, serve

CONFIG = DADOS["mercadapp"]
TIPOS = ("csv_set_no_longer_sold", "csv_create_products", "csv_offer_schedule", "csv_msc_offer_schedule",
         "csv_price", "csv_msc_price", "csv_stock", "csv_msc_stock")
TOKENS, LOTES = set(), {}
PEDIDOS = {pedido["id"]: pedido for pedido in copy.deepcopy(CONFIG["pedidos"])}
TRAVA = threading.Lock()


def partes(tipo_conteudo, corpo):
    """Fields of a multipart/form-data body: name -> bytes."""
    mensagem = email.parser.BytesParser().parsebytes(b"Content-Type: " + tipo_conteudo.encode() + b"\r\n\r\n" + corpo)
    return {parte.get_param("name", header="content-disposition"): parte.get_payload(decode=True) for parte in mensagem.get_payload()}


class Mercadapp(Manipulador):
    def trata(self, metodo):
        caminho = self.path.split("?")[0]
        if metodo == "POST" and caminho == "/oauth/token":
            corpo = self.json()
            if corpo.get("grant_type") == "password" and all(corpo.get(c) == CONFIG[c] for c in ("client_id", "username", "password")):
                token = uuid.uuid4().hex
                with TRAVA:
                    TOKENS.add(token)
                return self.responde(200, {"access_token": token, "token_type": "Bearer", "expires_in": 7200})
            return self.responde(401, {"error": "invalid_grant", "error_description": "usuario ou senha invalidos"})
        lote = re.match(r"^/apicli/v2/batches/([0-9a-f]+)/attachment$", caminho)
        if metodo == "GET" and lote:
            with TRAVA:
                anexo = LOTES.get(lote.group(1))
            return self.responde(200, anexo["csv"], "text/csv") if anexo else self.responde(404, {"error": "not_found"})
        if (self.headers.get("Authorization") or "").replace("Bearer ", "", 1) not in TOKENS:
            return self.responde(401, {"error": "invalid_token"})
        if metodo == "GET" and caminho == "/apicli/v2/orders":
            with TRAVA:
                return self.responde(200, {"orders": [{"order": pedido} for pedido in PEDIDOS.values()]})
        pedido = re.match(r"^/apicli/v2/orders/(\d+)$", caminho)
        if metodo == "PATCH" and pedido:
            with TRAVA:
                encontrado = PEDIDOS.get(int(pedido.group(1)))
                if encontrado is None:
                    return self.responde(404, {"error": "order_not_found"})
                encontrado["code_erp"] = str(self.json()["order"]["code_erp"])
                return self.responde(200, {"id": encontrado["id"], "code_erp": encontrado["code_erp"]})
        if metodo == "POST" and caminho == "/apicli/v2/batches":
            return self.recebe_lote(partes(self.headers.get("Content-Type"), self.bruto))
        self.responde(404, {"error": "not_found"})

    def recebe_lote(self, campos):
        tipo = (campos.get("batch[kind]") or b"").decode()
        if tipo not in TIPOS or "batch[attachment]" not in campos:
            return self.responde(422, {"errors": {"kind": ["%s nao e um tipo de carga valido" % tipo]}})
        lote_id = uuid.uuid4().hex
        with TRAVA:
            LOTES[lote_id] = {"kind": tipo, "csv": campos["batch[attachment]"]}
        self.responde(201, {"id": lote_id, "kind": tipo, "status": "pending",
                            "attachment": {"url": "https://%s/apicli/v2/batches/%s/attachment" % (self.headers.get("Host"), lote_id)}})


if __name__ == "__main__":
    serve(Mercadapp, tls=True)
