/*
 * Parsed reply to the product send: a header plus the list of GrupoRetorno groups.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace INTEGRACOES.iMendes.Model
{
    public class RespostaApi
    {
        [JsonProperty("cabecalho")]
        public CabecalhoRetorno Cabecalho { get; set; }

        [JsonProperty("grupo")]
        public List<GrupoRetorno> Grupo { get; set; }
    }
}
