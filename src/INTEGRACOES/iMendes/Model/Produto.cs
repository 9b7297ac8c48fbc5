/*
 * One product in a tax service request, with JSON names set by JsonProperty. CodigoImendes holds
 * the service's own product code.
 */
using Newtonsoft.Json;

namespace INTEGRACOES.iMendes.Model
{
    public class Produto
    {
        [JsonProperty("codigo")]
        public string Codigo { get; set; }

        [JsonProperty("descricao")]
        public string Descricao { get; set; }

        [JsonProperty("tipoCodigo")]
        public int TipoCodigo { get; set; }

        [JsonProperty("refeicao")]
        public string Refeicao { get; set; }

        [JsonProperty("codigoImendes")]
        public string CodigoImendes { get; set; }
    }
}
