/*
 * Request body for the tax lookup. It holds a header describing the company (CNPJ, CNAE, CRT,
 * special and tax regimes, taxpayer flag, environment), the list of states and the products.
 * ApiService.EnviarJsonParaApiAsync serializes it with these JsonProperty names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace INTEGRACOES.iMendes.Model
{
    public class CabecalhoEnvio
    {
        [JsonProperty("cnpj")]
        public string Cnpj { get; set; }

        [JsonProperty("cnae")]
        public string Cnae { get; set; }

        /// <summary>
        /// Crt, Contribuinte and Amb are serialized as JSON numbers, and the other header fields as
        /// strings.
        /// </summary>
        [JsonProperty("crt")]
        public int Crt { get; set; }

        [JsonProperty("regimeEspecial")]
        public string RegimeEspecial { get; set; }

        [JsonProperty("codFaixa")]
        public string CodFaixa { get; set; }

        [JsonProperty("regimeTrib")]
        public string RegimeTrib { get; set; }

        [JsonProperty("contribuinte")]
        public int Contribuinte { get; set; }

        [JsonProperty("amb")]
        public int Amb { get; set; }
    }

    public class RootEnvio
    {
        [JsonProperty("cabecalho")]
        public CabecalhoEnvio Cabecalho { get; set; }

        /// <summary>
        /// States are sent as a list of strings.
        /// </summary>
        [JsonProperty("uf")]
        public List<string> Uf { get; set; }

        [JsonProperty("produto")]
        public List<Produto> Produto { get; set; }
    }
}
