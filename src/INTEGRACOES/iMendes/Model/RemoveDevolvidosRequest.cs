/*
 * Models for asking the service to remove returned products by numeric id, grouped under the
 * company's CNPJ.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace INTEGRACOES.iMendes.Model
{
    public class ProdutoRemovido
    {
        [JsonProperty("id")]
        public long Id { get; set; }
    }

    public class DadosRemocao
    {
        [JsonProperty("cnpj")]
        public string Cnpj { get; set; }

        [JsonProperty("produtos")]
        public List<ProdutoRemovido> Produtos { get; set; }
    }

    public class RemoveDevolvidosRequest
    {
        [JsonProperty("nomeServico")]
        public string NomeServico { get; set; }

        /// <summary>
        /// Dados is a plain string, so a DadosRemocao has to be serialized to text before it can be
        /// placed here.
        /// </summary>
        [JsonProperty("dados")]
        public string Dados { get; set; }
    }
}
