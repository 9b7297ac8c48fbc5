-- Tabelas usadas pela biblioteca INTEGRACOES (T-SQL)

CREATE TABLE produto (
    produto_id INT IDENTITY(1,1) PRIMARY KEY,
    ean_principal VARCHAR(14) NOT NULL,
    nome_produto VARCHAR(120) NOT NULL,
    cest VARCHAR(7),
    ncm VARCHAR(8),
    cod_ajuste_cbenef VARCHAR(10),
    cbenef VARCHAR(10),
    aliquota_FCP DECIMAL(18,2),
    inativo CHAR(1) NOT NULL DEFAULT 'N',
    imendes_status CHAR(1),
    imendes_codigo VARCHAR(20)
);

CREATE TABLE aliquota_ecf (
    aliquota_ecf_id INT IDENTITY(1,1) PRIMARY KEY,
    nome_aliquota_ecf VARCHAR(30),
    cod_cst VARCHAR(3),
    icms DECIMAL(18,2),
    reducao_base_calculo DECIMAL(18,2)
);

CREATE TABLE tipo_piscofins (
    tipo_piscofins_id INT IDENTITY(1,1) PRIMARY KEY,
    nome_tipo VARCHAR(30)
);

-- enviar_mercadapp: 'S' quando o preco mudou desde a ultima carga da Mercadapp
CREATE TABLE produto_custo (
    produto_id INT NOT NULL,
    empresa_id INT NOT NULL,
    aliquota_ecf_id INT,
    tipo_piscofins_id INT,
    cod_natureza_receita VARCHAR(3),
    valor_venda DECIMAL(18,2) NOT NULL DEFAULT 0,
    enviar_mercadapp CHAR(1) NOT NULL DEFAULT 'S'
);

CREATE TABLE produto_estoque (
    produto_id INT NOT NULL,
    local_estoque_id INT NOT NULL,
    quantidade DECIMAL(18,4) NOT NULL
);

-- Estoque enviado na ultima carga da Mercadapp
CREATE TABLE produto_estoque_snapshot_mercadapp (
    produto_id INT NOT NULL,
    local_estoque_id INT NOT NULL,
    quantidade DECIMAL(18,4) NOT NULL
);

-- Dias da semana em que a promocao vale: 'S' ou 'N'
CREATE TABLE produto_promocao (
    produto_promocao_id INT IDENTITY(1,1) PRIMARY KEY,
    produto_id INT NOT NULL,
    empresa_id INT NOT NULL,
    valor_promocao DECIMAL(18,2) NOT NULL,
    data_inicio DATETIME NOT NULL,
    data_fim DATETIME NOT NULL,
    domingo CHAR(1) NOT NULL DEFAULT 'S',
    segunda CHAR(1) NOT NULL DEFAULT 'S',
    terca CHAR(1) NOT NULL DEFAULT 'S',
    quarta CHAR(1) NOT NULL DEFAULT 'S',
    quinta CHAR(1) NOT NULL DEFAULT 'S',
    sexta CHAR(1) NOT NULL DEFAULT 'S',
    sabado CHAR(1) NOT NULL DEFAULT 'S',
    enviar_mercadapp CHAR(1) NOT NULL DEFAULT 'S'
);

CREATE TABLE configuracao_sistema (
    parametro VARCHAR(60) NOT NULL,
    valor_parametro VARCHAR(250),
    empresa_id INT NOT NULL
);

CREATE TABLE transacao_pix (
    transacao_pix_id INT IDENTITY(1,1) PRIMARY KEY,
    empresa_id INT NOT NULL,
    terminal_id INT NOT NULL,
    nf_saida_id INT NOT NULL DEFAULT 0,
    integradora VARCHAR(30),
    valor DECIMAL(18,2) NOT NULL,
    data_cadastro DATETIME NOT NULL,
    data_aprovacao DATETIME,
    sincronizado CHAR(1) NOT NULL DEFAULT 'N',
    status_transacao_local CHAR(1) NOT NULL,
    status VARCHAR(2),
    transacao_uuid VARCHAR(60) NOT NULL
);

CREATE TABLE nf_saida (
    nf_saida_id INT IDENTITY(1,1) PRIMARY KEY,
    serie VARCHAR(3),
    numero_nota INT
);

CREATE TABLE auditoria (
    auditoria_id INT IDENTITY(1,1) PRIMARY KEY,
    data DATETIME NOT NULL,
    origem VARCHAR(60),
    operador_id INT,
    modulo VARCHAR(30),
    chave VARCHAR(2000)
);
