/*
 * Holds one group of the product-send reply, deserialized by Newtonsoft.Json through the
 * JsonProperty names. A group has shared classification codes, its Piscofins, Ipi and cbs
 * sections, a list of Regra entries, and the group's products as plain strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace INTEGRACOES.iMendes.Model
{
    public class GrupoRetorno
    {
        [JsonProperty("codigo")]
        public string Codigo { get; set; }

        [JsonProperty("ncm")]
        public string Ncm { get; set; }

        [JsonProperty("cest")]
        public string Cest { get; set; }

        [JsonProperty("lista")]
        public string Lista { get; set; }
        [JsonProperty("tipo")]
        public string Tipo { get; set; }
        [JsonProperty("codanp")]
        public string Codanp { get; set; }
        [JsonProperty("piscofins")]
        public Piscofins Piscofins { get; set; }
        [JsonProperty("ipi")]
        public Ipi Ipi { get; set; }
        [JsonProperty("cbs")]
        public cbs cbs { get; set; }
        [JsonProperty("regra")]
        public List<Regra> Regra { get; set; }

        [JsonProperty("produto")]
        public List<string> Produto { get; set; }
    }
}
