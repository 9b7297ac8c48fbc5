/*
 * Header of a tax service reply: a message, the number of products returned, and the codes that
 * were not returned.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace INTEGRACOES.iMendes.Model
{
    public class CabecalhoRetorno
    {
        [JsonProperty("mensagem")]
        public string Mensagem { get; set; }

        [JsonProperty("produtosRetornados")]
        public int ProdutosRetornados { get; set; }

        [JsonProperty("prodNaoRetornados")]
        public List<string> ProdutosNaoRetornados { get; set; }
    }
}
