/*
 * Same JSON shape as RespostaApi, but the header property is named CabecalhoRetorno.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace INTEGRACOES.iMendes.Model
{
    public class RootRetorno
    {
        [JsonProperty("cabecalho")]
        public CabecalhoRetorno CabecalhoRetorno { get; set; }
        [JsonProperty("grupo")]
        public List<GrupoRetorno> Grupo { get; set; }
    }
}
