/*
 * Parsed reply of the description search run by iMendesController.ConsultaDescricaoProduto. It
 * holds a header with CNPJ, state, returned count and message, and the list of matching products
 * with their codes and classification.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace INTEGRACOES.iMendes.Model
{
    public class RetornoConsultaDescricao
        {
            [JsonProperty("CNPJ")]
            public string Cnpj { get; set; }

            [JsonProperty("UF")]
            public string Uf { get; set; }

            /// <summary>
            /// This is the count the service reports, not one computed from the length of Produto.
            /// </summary>
            [JsonProperty("produtosRetornados")]
            public int ProdutosRetornados { get; set; }

            [JsonProperty("mensagem")]
            public string Mensagem { get; set; }
        }

    public class ProdutoRetornoCosulta
    {
        /// <summary>
        /// The JSON key id lands in Codigo, not in a property named Id.
        /// </summary>
        [JsonProperty("id")]
        public string Codigo { get; set; }

        [JsonProperty("descricao")]
        public string Descricao { get; set; }

        [JsonProperty("ean")]
        public string Ean { get; set; }

        [JsonProperty("ncm")]
        public string Ncm { get; set; }

        [JsonProperty("cest")]
        public string Cest { get; set; }

        [JsonProperty("descricaoGrupo")]
        public string DescricaoGrupo { get; set; }
     
    }

    public class RetornoConsultaDescricaoApi
    {
        [JsonProperty("cabecalho")]
        public RetornoConsultaDescricao Cabecalho { get; set; }

        [JsonProperty("produto")]
        public List<ProdutoRetornoCosulta> Produto { get; set; }
    }
    
}
