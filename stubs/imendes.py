#!/usr/bin/env python3
"""Stand-in for the iMendes tax API (consultatributos.com.br:8080).

Checks the login and senha headers. SaneamentoGrades classifies the products it knows from the
small tax table of dados.json (groups by NCM with their rule for each UF asked) and keeps the
ones it does not know as returned (devolvidos). EnviaRecebeDados answers DESCRPRODUTOS,
ALTERADOS, HISTORICO_ACESSO, REMOVE_DEVOLVIDOS and STATUS_CLIENTE from what it holds and what
it has received. POST /stub/revisa/{ncm} stands for iMendes revising the rules of a group.

    python3 stubs/imendes.py address port
"""
import copy
import datetime
import json
import re
import threading

from comum import DADOS, Manipulador, serve

CONFIG = DADOS["imendes"]
GRUPOS = {grupo["ncm"]: grupo for grupo in copy.deepcopy(CONFIG["grupos"])}
CLIENTES = {}
TRAVA = threading.Lock()


def agora():
    return datetime.datetime.now().strftime("%Y-%m-%dT%H:%M:%S.%f")


def cliente(cnpj):
    return CLIENTES.setdefault(cnpj, {"historico": [], "consultas": {}, "devolvidos": {}, "proximo_id": 1})


def produto_conhecido(codigo, codigo_imendes):
    for produto in CONFIG["produtos"]:
        if produto["ean"] == (codigo or "").lstrip("0") or str(produto["id"]) == (codigo_imendes or ""):
            return produto
    return None


class IMendes(Manipulador):
    def trata(self, metodo):
        if self.headers.get("login") != CONFIG["login"] or self.headers.get("senha") != CONFIG["senha"]:
            return self.responde(401, {"mensagem": "login ou senha invalidos"})
        revisao = re.match(r"^/stub/revisa/(\d+)$", self.path)
        if metodo == "POST" and revisao and revisao.group(1) in GRUPOS:
            with TRAVA:
                GRUPOS[revisao.group(1)]["dtrev"] = agora()
            return self.responde(200, {"mensagem": "grupo revisado"})
        corpo = self.json()
        with TRAVA:
            if metodo == "POST" and self.path == "/api/v1/public/SaneamentoGrades":
                return self.responde(200, self.saneamento(corpo))
            if metodo == "POST" and self.path == "/api/v1/public/EnviaRecebeDados":
                servico = {"DESCRPRODUTOS": self.descricao, "ALTERADOS": self.alterados, "HISTORICO_ACESSO": self.historico,
                           "REMOVE_DEVOLVIDOS": self.remove_devolvidos, "STATUS_CLIENTE": self.status_cliente}.get(corpo["nomeServico"])
                if servico:
                    return self.responde(200, servico(corpo["dados"]))
                return self.responde(400, {"mensagem": "servico %s desconhecido" % corpo["nomeServico"]})
        self.responde(404, {"mensagem": "rota inexistente"})

    def registra(self, dados_cliente, metodo, enviados, retornados):
        dados_cliente["historico"].append({"data": agora(), "metodo": metodo, "msg": "OK", "requisicoes": 1,
                                           "enviados": enviados, "retornados": retornados})

    def saneamento(self, corpo):
        cnpj, ufs = corpo["cabecalho"]["cnpj"], corpo.get("uf") or []
        dados_cliente = cliente(cnpj)
        grupos, devolvidos = {}, []
        for enviado in corpo.get("produto") or []:
            produto = produto_conhecido(enviado.get("codigo"), enviado.get("codigoImendes"))
            if produto is None:
                devolvidos.append(enviado["codigo"])
                devolvido = {"id": str(dados_cliente["proximo_id"]), "codigo": enviado["codigo"], "descricao": enviado.get("descricao"),
                             "dtinclusao": agora(), "dtdevolucao": agora(), "motivodevolucao": "Produto nao localizado na base"}
                dados_cliente["devolvidos"][devolvido["id"]] = devolvido
                dados_cliente["proximo_id"] += 1
                continue
            dados_cliente["consultas"][enviado["codigo"]] = agora()
            grupo = GRUPOS[produto["ncm"]]
            if grupo["codigo"] not in grupos:
                grupos[grupo["codigo"]] = dict({k: v for k, v in grupo.items() if k not in ("regras", "dtrev", "descricao")},
                                               regra=[dict(grupo["regras"][uf], uf=uf) for uf in ufs if uf in grupo["regras"]], produto=[])
            grupos[grupo["codigo"]]["produto"].append(enviado["codigo"])
        retornados = sum(len(g["produto"]) for g in grupos.values())
        self.registra(dados_cliente, "SaneamentoGrades", len(corpo.get("produto") or []), retornados)
        return {"cabecalho": {"mensagem": "%d produto(s) classificado(s), %d devolvido(s)" % (retornados, len(devolvidos)),
                              "produtosRetornados": retornados, "prodNaoRetornados": devolvidos},
                "grupo": list(grupos.values())}

    def descricao(self, dados):
        cnpj, texto = dados.split("|")[:2]
        palavras = texto.upper().split()
        achados = [p for p in CONFIG["produtos"] if palavras and all(w in p["descricao"].upper() for w in palavras)]
        self.registra(cliente(cnpj), "DESCRPRODUTOS", 1, len(achados))
        return {"cabecalho": {"CNPJ": cnpj, "UF": "", "produtosRetornados": len(achados), "mensagem": "OK"},
                "produto": [{"id": str(p["id"]), "descricao": p["descricao"], "ean": p["ean"], "ncm": p["ncm"],
                             "cest": GRUPOS[p["ncm"]]["cest"], "descricaoGrupo": GRUPOS[p["ncm"]]["descricao"]} for p in achados]}

    def alterados(self, dados):
        cnpj, uf = dados.split("|")[:2]
        dados_cliente = cliente(cnpj)
        produtos = []
        for codigo, consulta in dados_cliente["consultas"].items():
            grupo = GRUPOS[produto_conhecido(codigo, None)["ncm"]]
            if grupo["dtrev"] > consulta:
                produtos.append({"codigo": codigo, "dtultcons": consulta, "dtrev": grupo["dtrev"]})
        self.registra(dados_cliente, "ALTERADOS", 0, len(produtos))
        return {"cabecalho": {"CNPJ": cnpj, "UF": uf, "produtosRetornados": len(produtos), "mensagem": "OK"}, "produto": produtos}

    def historico(self, cnpj):
        dados_cliente = cliente(cnpj)
        acessos = dados_cliente["historico"]
        devolvidos = list(dados_cliente["devolvidos"].values())
        return {"resumo": {"dataPrimeiroConsumo": acessos[0]["data"] if acessos else None,
                           "dataUltimoConsumo": acessos[-1]["data"] if acessos else None,
                           "produtosPendentes_Interno": 0, "produtosPendentes_EAN": 0,
                           "produtosPendentes_Devolvidos": len(devolvidos),
                           "produtosPendentes_DataInicio": devolvidos[0]["dtinclusao"] if devolvidos else None},
                "detalhes": acessos, "prodDevolvidos": devolvidos}

    def remove_devolvidos(self, dados):
        pedido = json.loads(dados)
        dados_cliente = cliente(pedido["cnpj"])
        removidos = [p["id"] for p in pedido.get("produtos") or [] if dados_cliente["devolvidos"].pop(str(p["id"]), None)]
        self.registra(dados_cliente, "REMOVE_DEVOLVIDOS", len(pedido.get("produtos") or []), len(removidos))
        return {"sucesso": bool(removidos), "mensagem": "%d produto(s) removido(s)" % len(removidos)}

    def status_cliente(self, cnpj):
        if cnpj in CONFIG["clientes"]:
            return {"sucesso": True, "mensagem": "Cliente ativo: %s" % CONFIG["clientes"][cnpj]}
        return {"sucesso": False, "mensagem": "CNPJ %s nao cadastrado" % cnpj}


if __name__ == "__main__":
    serve(IMendes, tls=False)
