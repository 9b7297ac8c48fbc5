/*
 * Tax blocks from the tax service reply for PIS/COFINS, IPI and CBS, holding CSTs, classification
 * and rates as doubles.
 */
using Newtonsoft.Json;

namespace INTEGRACOES.iMendes.Model
{
    public class Piscofins
    {
        [JsonProperty("cstEnt")]
        public string CstEnt { get; set; }

        [JsonProperty("cstSai")]
        public string CstSai { get; set; }

        [JsonProperty("aliqPis")]
        public double AliqPis { get; set; }

        [JsonProperty("aliqCofins")]
        public double AliqCofins { get; set; }
    }

    public class Ipi
    {
        [JsonProperty("cstEnt")]
        public string CstEnt { get; set; }

        [JsonProperty("cstSai")]
        public string CstSai { get; set; }

        /// <summary>
        /// The JSON name is all lowercase, "aliqipi", while the property is AliqIpi.
        /// </summary>
        [JsonProperty("aliqipi")]
        public double AliqIpi { get; set; }
    }

    public class cbs
    {
        [JsonProperty("cst")]
        public string Cst { get; set; }

        [JsonProperty("cClassTrib")]
        public string CClassTrib { get; set; }

        [JsonProperty("aliquota")]
        public double Aliquota { get; set; }
    }
}
