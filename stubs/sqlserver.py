#!/usr/bin/env python3
"""Stand-in for SQL Server, the point of sale's database server.

A TDS 7.4 server over one SQLite file made fresh from src/DB/schema.sql. It answers PRELOGIN
(no encryption), LOGIN7, SQL batches and sp_executesql RPCs, translates the T-SQL that the
library sends ((NOLOCK) hints, TOP n, GETDATE(), ISNULL, IDENTITY) and reports SQLite errors as
TDS errors, so that SqlClient throws SqlException.

    python3 stubs/sqlserver.py [address] [port] [database file]
"""
import datetime
import decimal
import os
import re
import socketserver
import sqlite3
import struct
import sys
import tempfile

RAIZ = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
TAMANHO_PACOTE = 4096
COLACAO = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
DIA_ZERO = datetime.datetime(1900, 1, 1)
DATA_TEXTO = re.compile(r"^\d{4}-\d\d-\d\d( \d\d:\d\d:\d\d(\.\d+)?)?$")


def agora():
    return datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S.%f")[:23]


def traduz(sql):
    """T-SQL that the library sends, as SQLite reads it; a date literal becomes the datetime text the stand-in stores."""
    sql = re.sub(r"(?i)\bwith\s*\(\s*nolock\s*\)|\(\s*nolock\s*\)", " ", sql)
    sql = re.sub(r"(?i)\bisnull\s*\(", "IFNULL(", sql)
    sql = re.sub(r"'(\d{4}-\d\d-\d\d)'", r"'\1 00:00:00.000'", sql)
    sql = re.sub(r"(?i)\bint\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)\s+primary\s+key", "INTEGER PRIMARY KEY AUTOINCREMENT", sql)
    topo = re.match(r"(?is)^\s*select\s+top\s*\(?\s*(\d+)\s*\)?\s+(.*)$", sql)
    if topo:
        sql = "SELECT " + topo.group(2).rstrip().rstrip(";") + " LIMIT " + topo.group(1)
    return sql


def divide(lote):
    """Statements of a batch, split on the semicolons outside quotes."""
    partes, atual, aspas = [], "", None
    for c in lote:
        if aspas:
            aspas = None if c == aspas else aspas
        elif c in "'\"":
            aspas = c
        elif c == ";":
            partes.append(atual)
            atual = ""
            continue
        atual += c
    partes.append(atual)
    return [p for p in partes if p.strip()]


def b_varchar(texto):
    dados = texto.encode("utf-16-le")
    return bytes([len(texto)]) + dados


def us_varchar(texto):
    return struct.pack("<H", len(texto)) + texto.encode("utf-16-le")


def token_done(token, status, contagem):
    return struct.pack("<BHHQ", token, status, 0, contagem)


def token_erro(mensagem, numero=50000):
    corpo = struct.pack("<iBB", numero, 1, 16) + us_varchar(mensagem[:2000]) + b_varchar("sqlserver-stub") + b_varchar("") + struct.pack("<i", 1)
    return b"\xAA" + struct.pack("<H", len(corpo)) + corpo


def token_envchange(tipo, novo, antigo):
    corpo = bytes([tipo]) + novo + antigo
    return b"\xE3" + struct.pack("<H", len(corpo)) + corpo


class Banco:
    """The SQLite file and the declared SQL Server type of each column of the schema."""

    def __init__(self, arquivo):
        self.arquivo = arquivo
        with open(os.path.join(RAIZ, "src", "DB", "schema.sql"), encoding="utf-8") as f:
            esquema = f.read()
        con = sqlite3.connect(arquivo)
        con.executescript(traduz(esquema))
        self.tipos = {}
        for (tabela,) in con.execute("SELECT name FROM sqlite_master WHERE type = 'table'").fetchall():
            for coluna in con.execute("PRAGMA table_info(%s)" % tabela).fetchall():
                self.tipos[coluna[1].lower()] = coluna[2].upper()
        con.close()

    def conecta(self):
        con = sqlite3.connect(self.arquivo, timeout=30, isolation_level=None, check_same_thread=False)
        con.create_function("GETDATE", 0, agora)
        return con


def tipo_da_coluna(declarado, valores):
    """(kind, scale) of a result column: from the schema, or else from its values."""
    if declarado:
        escala = re.search(r"\(\s*\d+\s*,\s*(\d+)\s*\)", declarado)
        for chave, tipo in (("BIGINT", "bigint"), ("INT", "int"), ("BIT", "bit"), ("DATE", "datetime"),
                            ("FLOAT", "float"), ("REAL", "float"), ("DECIMAL", "decimal"), ("NUMERIC", "decimal")):
            if chave in declarado:
                return tipo, int(escala.group(1)) if escala else 0
        return "nvarchar", 0
    presentes = [v for v in valores if v is not None]
    if presentes and all(isinstance(v, int) for v in presentes):
        return ("int" if all(-2 ** 31 <= v < 2 ** 31 for v in presentes) else "bigint"), 0
    if presentes and all(isinstance(v, (int, float)) for v in presentes):
        return "float", 0
    if presentes and all(isinstance(v, str) and DATA_TEXTO.match(v) for v in presentes):
        return "datetime", 0
    return "nvarchar", 0


def le_data(valor):
    if isinstance(valor, str):
        valor = valor.replace("T", " ")
        for formato in ("%Y-%m-%d %H:%M:%S.%f", "%Y-%m-%d %H:%M:%S", "%Y-%m-%d"):
            try:
                return datetime.datetime.strptime(valor, formato)
            except ValueError:
                pass
    raise ValueError("data invalida: %r" % (valor,))


def metadados(tipo, escala, longo):
    if tipo == "int":
        return b"\x26\x04"
    if tipo == "bigint":
        return b"\x26\x08"
    if tipo == "bit":
        return b"\x68\x01"
    if tipo == "float":
        return b"\x6D\x08"
    if tipo == "decimal":
        return bytes([0x6A, 17, 38, escala])
    if tipo == "datetime":
        return b"\x6F\x08"
    return b"\xE7" + (b"\xFF\xFF" if longo else struct.pack("<H", 8000)) + COLACAO


def valor_tds(tipo, escala, longo, valor):
    if valor is None:
        if tipo == "nvarchar":
            return b"\xFF" * 8 if longo else b"\xFF\xFF"
        return b"\x00"
    if tipo == "int":
        return b"\x04" + struct.pack("<i", int(valor))
    if tipo == "bigint":
        return b"\x08" + struct.pack("<q", int(valor))
    if tipo == "bit":
        return b"\x01" + bytes([1 if int(valor) else 0])
    if tipo == "float":
        return b"\x08" + struct.pack("<d", float(valor))
    if tipo == "decimal":
        inteiro = int(decimal.Decimal(str(valor)).scaleb(escala).to_integral_value(decimal.ROUND_HALF_UP))
        return bytes([17, 1 if inteiro >= 0 else 0]) + abs(inteiro).to_bytes(16, "little")
    if tipo == "datetime":
        data = le_data(valor)
        meia_noite = data.replace(hour=0, minute=0, second=0, microsecond=0)
        tiques = round((data - meia_noite).total_seconds() * 300)
        return b"\x08" + struct.pack("<iI", (meia_noite - DIA_ZERO).days, tiques)
    dados = str(valor).encode("utf-16-le")
    if longo:
        return struct.pack("<Q", len(dados)) + (struct.pack("<I", len(dados)) + dados if dados else b"") + b"\x00\x00\x00\x00"
    return struct.pack("<H", len(dados)) + dados


def resultado(banco, cursor):
    """COLMETADATA and ROW tokens of the cursor's rows; returns (tokens, row count)."""
    linhas = cursor.fetchall()
    colunas = []
    for i, descricao in enumerate(cursor.description):
        valores = [linha[i] for linha in linhas]
        tipo, escala = tipo_da_coluna(banco.tipos.get(descricao[0].lower()), valores)
        longo = tipo == "nvarchar" and any(len(str(v)) > 4000 for v in valores if v is not None)
        colunas.append((descricao[0], tipo, escala, longo))
    saida = b"\x81" + struct.pack("<H", len(colunas))
    for nome, tipo, escala, longo in colunas:
        saida += struct.pack("<IH", 0, 0x0001) + metadados(tipo, escala, longo) + b_varchar(nome)
    for linha in linhas:
        saida += b"\xD1" + b"".join(valor_tds(t, e, l, v) for (_, t, e, l), v in zip(colunas, linha))
    return saida, len(linhas)


class Leitor:
    def __init__(self, dados):
        self.dados, self.pos = dados, 0

    def pega(self, n):
        parte = self.dados[self.pos:self.pos + n]
        self.pos += n
        return parte

    def num(self, formato):
        return struct.unpack("<" + formato, self.pega(struct.calcsize("<" + formato)))[0]

    def texto(self, caracteres):
        return self.pega(caracteres * 2).decode("utf-16-le")

    def parametro(self):
        """One RPC parameter: (name, Python value)."""
        nome = self.texto(self.num("B"))
        self.num("B")
        tipo = self.num("B")
        if tipo in (0x26, 0x68, 0x6D):
            self.num("B")
            n = self.num("B")
            bruto = self.pega(n)
            if n == 0:
                return nome, None
            if tipo == 0x6D:
                return nome, struct.unpack("<d" if n == 8 else "<f", bruto)[0]
            return nome, int.from_bytes(bruto, "little", signed=tipo == 0x26)
        if tipo in (0x6A, 0x6C):
            self.num("B")
            self.num("B")
            escala = self.num("B")
            n = self.num("B")
            if n == 0:
                return nome, None
            sinal = self.num("B")
            inteiro = int.from_bytes(self.pega(n - 1), "little")
            return nome, float(decimal.Decimal(inteiro if sinal else -inteiro).scaleb(-escala))
        if tipo == 0x6F:
            self.num("B")
            if self.num("B") == 0:
                return nome, None
            dias, tiques = self.num("i"), self.num("I")
            return nome, (DIA_ZERO + datetime.timedelta(days=dias, seconds=tiques / 300)).strftime("%Y-%m-%d %H:%M:%S.%f")[:23]
        if tipo == 0x2A:
            escala = self.num("B")
            n = self.num("B")
            if n == 0:
                return nome, None
            unidades = int.from_bytes(self.pega(n - 3), "little")
            dias = int.from_bytes(self.pega(3), "little")
            data = datetime.datetime(1, 1, 1) + datetime.timedelta(days=dias, seconds=unidades / 10 ** escala)
            return nome, data.strftime("%Y-%m-%d %H:%M:%S.%f")[:23]
        if tipo in (0xE7, 0xA7, 0xEF, 0xAF):
            largura = 2 if tipo in (0xE7, 0xEF) else 1
            maximo = self.num("H")
            self.pega(5)
            if maximo == 0xFFFF:
                total = self.num("Q")
                if total == 0xFFFFFFFFFFFFFFFF:
                    return nome, None
                bruto = b""
                while True:
                    n = self.num("I")
                    if n == 0:
                        break
                    bruto += self.pega(n)
            else:
                n = self.num("H")
                if n == 0xFFFF:
                    return nome, None
                bruto = self.pega(n)
            return nome, bruto.decode("utf-16-le" if largura == 2 else "latin-1")
        raise ValueError("tipo de parametro TDS nao suportado: 0x%02X" % tipo)


class Sessao(socketserver.BaseRequestHandler):
    def le_mensagem(self):
        tipo, corpo = None, b""
        while True:
            cabecalho = self.recebe(8)
            if not cabecalho:
                return None, None
            tipo, status, tamanho = struct.unpack(">BBH", cabecalho[:4])
            corpo += self.recebe(tamanho - 8)
            if status & 0x01:
                return tipo, corpo

    def recebe(self, n):
        dados = b""
        while len(dados) < n:
            parte = self.request.recv(n - len(dados))
            if not parte:
                return b""
            dados += parte
        return dados

    def envia(self, corpo, tipo=0x04):
        pacotes = [corpo[i:i + TAMANHO_PACOTE - 8] for i in range(0, len(corpo), TAMANHO_PACOTE - 8)] or [b""]
        for i, pacote in enumerate(pacotes):
            fim = 0x01 if i == len(pacotes) - 1 else 0x00
            self.request.sendall(struct.pack(">BBHHBB", tipo, fim, len(pacote) + 8, 0, (i + 1) % 256, 0) + pacote)

    def handle(self):
        banco = self.server.banco
        con = banco.conecta()
        try:
            while True:
                tipo, corpo = self.le_mensagem()
                if tipo is None:
                    return
                if tipo == 0x12:
                    self.envia(self.prelogin())
                elif tipo == 0x10:
                    self.envia(self.login())
                elif tipo == 0x01:
                    leitor = Leitor(corpo)
                    leitor.pega(leitor.num("I") - 4)
                    self.envia(self.executa(banco, con, leitor.texto((len(corpo) - leitor.pos) // 2), {}, False))
                elif tipo == 0x03:
                    self.envia(self.rpc(banco, con, corpo))
                elif tipo == 0x06:
                    self.envia(token_done(0xFD, 0x20, 0))
                else:
                    self.envia(token_done(0xFD, 0x00, 0))
        except (ConnectionError, OSError):
            pass
        finally:
            con.close()

    def prelogin(self):
        opcoes = [(0x00, bytes([15, 0, 0x07, 0xD0, 0, 0])), (0x01, b"\x02"), (0x02, b"\x00"), (0x03, b""), (0x04, b"\x00")]
        deslocamento = len(opcoes) * 5 + 1
        cabecalho, dados = b"", b""
        for codigo, valor in opcoes:
            cabecalho += struct.pack(">BHH", codigo, deslocamento + len(dados), len(valor))
            dados += valor
        return cabecalho + b"\xFF" + dados

    def login(self):
        tamanho = str(TAMANHO_PACOTE)
        saida = token_envchange(1, b_varchar("integracoes"), b_varchar("master"))
        saida += token_envchange(7, bytes([5]) + COLACAO, b"\x00")
        saida += token_envchange(4, b_varchar(tamanho), b_varchar(tamanho))
        ack = b"\x01" + bytes([0x74, 0x00, 0x00, 0x04]) + b_varchar("Microsoft SQL Server") + bytes([15, 0, 0x07, 0xD0])
        saida += b"\xAD" + struct.pack("<H", len(ack)) + ack
        return saida + token_done(0xFD, 0x00, 0)

    def rpc(self, banco, con, corpo):
        leitor = Leitor(corpo)
        leitor.pega(leitor.num("I") - 4)
        tamanho_nome = leitor.num("H")
        if tamanho_nome == 0xFFFF:
            leitor.num("H")
        else:
            leitor.texto(tamanho_nome)
        leitor.num("H")
        try:
            parametros = []
            while leitor.pos < len(corpo) and corpo[leitor.pos] not in (0x80, 0xFF):
                parametros.append(leitor.parametro())
        except ValueError as erro:
            return token_erro(str(erro)) + token_done(0xFE, 0x02, 0)
        valores = {nome.lstrip("@"): valor for nome, valor in parametros[2:]}
        return self.executa(banco, con, parametros[0][1], valores, True)

    def executa(self, banco, con, lote, valores, procedimento):
        """Runs each statement of the batch; the tokens of their results, ending in DONE or DONEPROC."""
        saida = b""
        fim_ok = 0xFE if procedimento else 0xFD
        for sql in divide(lote):
            try:
                cursor = con.execute(traduz(sql), valores)
                if cursor.description:
                    tokens, contagem = resultado(banco, cursor)
                    saida += tokens
                else:
                    contagem = max(cursor.rowcount, 0)
            except (sqlite3.Error, ValueError, OverflowError) as erro:
                return saida + token_erro(str(erro)) + token_done(fim_ok, 0x02, 0)
            saida += token_done(0xFF if procedimento else 0xFD, 0x11, contagem)
        if procedimento:
            return saida + b"\x79" + struct.pack("<i", 0) + token_done(0xFE, 0x00, 0)
        return saida + token_done(0xFD, 0x00, 0)


class Servidor(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    endereco = sys.argv[1] if len(sys.argv) > 1 else "127.0.0.1"
    porta = int(sys.argv[2]) if len(sys.argv) > 2 else 1433
    arquivo = sys.argv[3] if len(sys.argv) > 3 else os.path.join(tempfile.mkdtemp(), "integracoes.db")
    servidor = Servidor((endereco, porta), Sessao)
    servidor.banco = Banco(arquivo)
    print("sqlserver stand-in on %s:%d (%s)" % (endereco, porta, arquivo), flush=True)
    servidor.serve_forever()
