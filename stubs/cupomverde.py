#!/usr/bin/env python3
"""Stand-in for the Cupom Verde API (api.cupomverde.com.br, under /api/hom and /api/prod).

Checks x-api-key; answers the consumer look-up by whether the CPF is a registered consumer of
dados.json; keeps each uploaded NFC-e by its access key, and takes the signed XML and the
cancellation of a note it has received (404 otherwise).

    python3 stubs/cupomverde.py address port
"""
import base64
import re
import threading
import xml.etree.ElementTree as ET

from comum import DADOS, Manipulador, serve

CONFIG = DADOS["cupomverde"]
NOTAS = {}
TRAVA = threading.Lock()


def impressao(cpf):
    return "NAO_IMPRIMIR" if cpf in CONFIG["consumidores"] else "REDUZIDO"


def chave_da_nota(xml):
    """Access key of an NFC-e: the Id of infNFe without its "NFe" prefix."""
    for elemento in ET.fromstring(xml).iter():
        if elemento.tag.split("}")[-1] == "infNFe" and re.match(r"^NFe\d{44}$", elemento.get("Id", "")):
            return elemento.get("Id")[3:]
    raise ValueError("XML sem infNFe com chave de acesso")


class CupomVerde(Manipulador):
    def trata(self, metodo):
        if self.headers.get("x-api-key") != CONFIG["api_key"]:
            return self.responde(401, {"name": "Unauthorized", "message": "x-api-key invalida"})
        rota = re.match(r"^/api/(hom|prod)/v2/integracao/(usuarios|upload|assinatura|cancelamentos)(?:/(\d{44}))?$", self.path)
        if metodo != "POST" or not rota:
            return self.responde(404, {"name": "NotFound", "message": "rota inexistente"})
        servico, chave = rota.group(2), rota.group(3)
        if servico == "usuarios":
            documento = self.json().get("documento") or ""
            return self.responde(200, {"impressao": impressao(documento), "documento": documento,
                                       "cupomSempreVerde": documento in CONFIG["consumidores"],
                                       "mensagem": "Consumidor cadastrado" if documento in CONFIG["consumidores"] else "Consumidor sem cadastro"})
        if servico == "upload":
            return self.upload(self.json())
        with TRAVA:
            nota = NOTAS.get(chave)
            if nota is None:
                return self.responde(404, {"name": "NotFound", "message": "nota %s nao recebida" % chave})
            if servico == "assinatura":
                nota["assinado"] = base64.b64decode(self.json()["xml"]).decode("utf-8")
                return self.responde(200, {"mensagem": "XML assinado da nota %s recebido" % chave})
            nota["cancelada"] = True
        self.responde(200, {"mensagem": "Nota %s cancelada" % chave})

    def upload(self, corpo):
        xml = base64.b64decode(corpo["xml"]).decode("utf-8")
        chave = chave_da_nota(xml)
        comprovantes = corpo.get("comprovantesPagamento") or []
        cpf = corpo.get("cpf")
        with TRAVA:
            NOTAS[chave] = {"xml": xml, "cpf": cpf, "codigoOperador": corpo.get("codigoOperador"), "comprovantes": comprovantes}
        total = sum(float(c.get("valorTotal") or 0) for c in comprovantes)
        self.responde(200, {"impressao": impressao(cpf), "qrCode": "https://%s/nfce/%s" % (self.headers.get("Host"), chave),
                            "mensagem": "Nota %s recebida do operador %s com %d comprovante(s) somando %.2f"
                                        % (chave, corpo.get("codigoOperador"), len(comprovantes), total)})


if __name__ == "__main__":
    serve(CupomVerde, tls=True)
