/*
 * Json.NET request and response shapes for a product-change query: a request holding a service
 * name and a data string, and a reply holding a header with counts and a message, plus a list of
 * products.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class RequisicaoApi
{
    [JsonProperty("nomeServico")]
    public string NomeServico { get; set; }

    [JsonProperty("dados")]
    public string Dados { get; set; }
}

public class CabecalhoResposta
{
    [JsonProperty("CNPJ")]
    public string Cnpj { get; set; }

    [JsonProperty("UF")]
    public string Uf { get; set; }

    [JsonProperty("produtosRetornados")]
    public int ProdutosRetornados { get; set; }

    [JsonProperty("mensagem")]
    public string Mensagem { get; set; }
}

public class ProdutoRetorno
{
    [JsonProperty("codigo")]
    public string Codigo { get; set; }

    /// <summary>
    /// Json.NET parses these fields into DateTime, so a date text it cannot read fails the whole
    /// deserialization.
    /// </summary>
    [JsonProperty("dtultcons")]
    public DateTime DtUltCons { get; set; }

    [JsonProperty("dtrev")]
    public DateTime DtRev { get; set; }
}

public class RetornoAlteradosApi
{
    [JsonProperty("cabecalho")]
    public CabecalhoResposta Cabecalho { get; set; }

    [JsonProperty("produto")]
    public List<ProdutoRetorno> Produto { get; set; }
}
