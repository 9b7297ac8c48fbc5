#!/usr/bin/env python3
"""Stand-in for the Rede ShiPay PIX API (api-staging.shipay.com.br and api-conexaoitau.shipay.com.br).

Tokens for the keys of dados.json, orders with a PIX copy-and-paste text, query, cancel and
refund. The sandbox wallet pays by itself some seconds after the order is made, as ShiPay's
staging does; any other wallet stays pending until cancelled. Each change of an order's status is
POSTed as {"order_id", "status"} to the order's urlNotification.

    python3 stubs/shipay.py address port
"""
import datetime
import json
import os
import re
import ssl
import sys
import threading
import urllib.request
import uuid

from comum import DADOS, Manipulador, serve

CONFIG = DADOS["shipay"]
TOKENS, RENOVACAO, PEDIDOS = set(), set(), {}
TRAVA = threading.Lock()


def campo(codigo, valor):
    return "%s%02d%s" % (codigo, len(valor), valor)


def crc16(texto):
    crc = 0xFFFF
    for byte in texto.encode("utf-8"):
        crc ^= byte << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021 if crc & 0x8000 else crc << 1) & 0xFFFF
    return "%04X" % crc


def qr_code_pix(host, pedido_id, valor):
    """PIX copy-and-paste text (BR Code) of a dynamic charge."""
    texto = (campo("00", "01") + campo("01", "12") +
             campo("26", campo("00", "br.gov.bcb.pix") + campo("25", "%s/pix/%s" % (host, pedido_id))) +
             campo("52", "0000") + campo("53", "986") + campo("54", "%.2f" % valor) + campo("58", "BR") +
             campo("59", CONFIG["recebedor"]) + campo("60", CONFIG["cidade"]) +
             campo("62", campo("05", pedido_id.replace("-", "")[:25])) + "6304")
    return texto + crc16(texto)


def agora_utc():
    return datetime.datetime.utcnow().strftime("%Y-%m-%d %H:%M:%S.%f")


def notifica(url, corpo):
    try:
        contexto = ssl.create_default_context(cafile=os.environ["STUB_CERT"])
        requisicao = urllib.request.Request(url, json.dumps(corpo).encode("utf-8"), {"Content-Type": "application/json"})
        urllib.request.urlopen(requisicao, timeout=10, context=contexto).close()
    except (OSError, ValueError) as erro:
        sys.stderr.write("notificacao de %s para %s falhou: %s\n" % (corpo["order_id"], url, erro))


def muda_status(pedido, status, **campos):
    """Changes the status and POSTs it to the order's urlNotification, if it has one."""
    pedido.update(status=status, updated_at=agora_utc(), **campos)
    if pedido["_notificacao"]:
        threading.Thread(target=notifica, args=(pedido["_notificacao"], {"order_id": pedido["order_id"], "status": status}), daemon=True).start()


def paga(pedido):
    """The sandbox payer pays, at its time, an order still pending."""
    with TRAVA:
        if pedido["status"] == "pending":
            muda_status(pedido, "approved", payment_date=agora_utc(), buyer_info=CONFIG["pagador"])


def publico(pedido, **extra):
    return dict({k: v for k, v in pedido.items() if not k.startswith("_")}, **extra)


class ShiPay(Manipulador):
    def trata(self, metodo):
        caminho = self.path.split("?")[0]
        if metodo == "POST" and caminho == "/pdvauth":
            corpo = self.json()
            if all(corpo.get(chave) == CONFIG[chave] for chave in ("access_key", "secret_key", "client_id")):
                return self.responde(200, self.novo_token())
            return self.responde(403, {"message": "access_key, secret_key ou client_id invalidos"})
        if metodo == "POST" and caminho == "/refresh-token":
            with TRAVA:
                valido = self.bearer() in RENOVACAO
                if valido:
                    RENOVACAO.discard(self.bearer())
            return self.responde(200, self.novo_token()) if valido else self.responde(403, {"message": "refresh_token invalido"})
        if self.bearer() not in TOKENS:
            return self.responde(401, {"message": "Unauthorized"})
        if metodo == "POST" and caminho in ("/order", "/orderv"):
            return self.cria_pedido(self.json())
        rota = re.match(r"^/order/([\w-]+)(/refund)?$", caminho)
        if not rota:
            return self.responde(404, {"message": "Not Found"})
        with TRAVA:
            pedido = PEDIDOS.get(rota.group(1))
            if pedido is None:
                return self.responde(404, {"message": "pedido nao encontrado"})
            if metodo == "GET" and pedido["status"] == "refund_pending":  # a refund shows as done on the next query
                muda_status(pedido, "refunded")
            if metodo == "GET" and not rota.group(2):
                return self.responde(200, publico(pedido))
            if metodo == "DELETE" and not rota.group(2):
                return self.muda(pedido, "pending", "cancelled")
            if metodo == "DELETE":
                return self.muda(pedido, "approved", "refund_pending")
        self.responde(405, {"message": "Method Not Allowed"})

    def bearer(self):
        return (self.headers.get("Authorization") or "").replace("Bearer ", "", 1)

    def novo_token(self):
        token = {"access_token": uuid.uuid4().hex, "refresh_token": uuid.uuid4().hex,
                 "date_expiration": (datetime.datetime.utcnow() + datetime.timedelta(hours=3, minutes=30)).isoformat()}
        with TRAVA:
            TOKENS.add(token["access_token"])
            RENOVACAO.add(token["refresh_token"])
        return token

    def cria_pedido(self, corpo):
        valor = float(corpo["totalAmount"])
        if valor <= 0 or not corpo.get("items"):
            return self.responde(400, {"message": "totalAmount e items sao obrigatorios"})
        pedido_id = str(uuid.uuid4())
        pedido = {"order_id": pedido_id, "status": "pending", "created_at": agora_utc(), "updated_at": agora_utc(),
                  "wallet": corpo.get("payer") or "pix", "pix_psp": CONFIG["psp"], "total_order": valor,
                  "external_id": corpo.get("merchantOrderNumber"), "qr_code_text": qr_code_pix(self.headers.get("Host"), pedido_id, valor),
                  "payment_date": None, "buyer_info": None, "_notificacao": corpo.get("urlNotification")}
        with TRAVA:
            PEDIDOS[pedido_id] = pedido
        if pedido["wallet"] == CONFIG["carteira_sandbox"]:
            pagamento = threading.Timer(CONFIG["paga_apos_segundos"], paga, (pedido,))
            pagamento.daemon = True
            pagamento.start()
        self.responde(201, publico(pedido))

    def muda(self, pedido, de, para):
        if pedido["status"] != de:
            return self.responde(409, publico(pedido, message="pedido %s nao pode passar a %s" % (pedido["status"], para)))
        muda_status(pedido, para)
        self.responde(200, publico(pedido))


if __name__ == "__main__":
    serve(ShiPay, tls=True)
