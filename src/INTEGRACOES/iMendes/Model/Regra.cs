/*
 * One rule of a returned group; GrupoRetorno.Regra holds a list of them. Numeric fields are
 * non-nullable double or int and the validity dates are DateTime. A missing key therefore leaves 0
 * or DateTime.MinValue, while an explicit JSON null makes Newtonsoft.Json throw. Code fields such
 * as Cst, Csosn and CodBenef are strings, so their leading zeros survive.
 */
using Newtonsoft.Json;

namespace INTEGRACOES.iMendes.Model
{
    public class Regra
    {
        [JsonProperty("codigo")]
        public int Codigo { get; set; }

        [JsonProperty("uf")]
        public string Uf { get; set; }

        [JsonProperty("excecao")]
        public int Excecao { get; set; }

        [JsonProperty("pICMSPDV")]
        public double PICMSPDV { get; set; }

        [JsonProperty("simbPDV")]
        public string SimbPDV { get; set; }

        [JsonProperty("cst")]
        public string Cst { get; set; }

        [JsonProperty("csosn")]
        public string Csosn { get; set; }

        [JsonProperty("aliqicms")]
        public double AliqIcms { get; set; }

        [JsonProperty("reducaobcicms")]
        public double ReducaoBcIcms { get; set; }

        [JsonProperty("reducaobcicmsst")]
        public double ReducaoBcIcmsSt { get; set; }

        [JsonProperty("aliqicmsst")]
        public double AliqIcmsSt { get; set; }

        [JsonProperty("iva")]
        public double Iva { get; set; }

        [JsonProperty("fcp")]
        public double Fcp { get; set; }

        [JsonProperty("codBenef")]
        public string CodBenef { get; set; }

        [JsonProperty("pDifer")]
        public double PDifer { get; set; }

        [JsonProperty("antecipado")]
        public string Antecipado { get; set; }

        /// <summary>
        /// CfopCompra and CfopVenda are ints, so any leading zero in the reply is lost.
        /// </summary>
        [JsonProperty("cfopCompra")]
        public int CfopCompra { get; set; }

        [JsonProperty("cfopVenda")]
        public int CfopVenda { get; set; }

        [JsonProperty("desonerado")]
        public string Desonerado { get; set; }

        [JsonProperty("icmsdeson")]
        public double IcmsDeson { get; set; }

        [JsonProperty("pICMSEfet")]
        public double PICMSEfet { get; set; }

        [JsonProperty("pRedBCEfet")]
        public double PRedBCEfet { get; set; }

        [JsonProperty("percIsencao")]
        public double PercIsencao { get; set; }

        [JsonProperty("estd_finalidade")]
        public string EstdFinalidade { get; set; }

        /// <summary>
        /// Newtonsoft.Json parses these from the reply's text; a value it cannot read as a date
        /// fails the whole deserialization.
        /// </summary>
        [JsonProperty("dtVigIni")]
        public System.DateTime DtVigIni { get; set; }

        [JsonProperty("dtVigFin")]
        public System.DateTime DtVigFin { get; set; }

        [JsonProperty("ampLegal")]
        public string AmpLegal { get; set; }

        [JsonProperty("IndicDeduzDesonerado")]
        public string IndicDeduzDesonerado { get; set; }
    }
}
