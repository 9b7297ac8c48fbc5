/*
 * Request body made of a service name and one data string, serialized as nomeServico and dados.
 */
using Newtonsoft.Json;

namespace INTEGRACOES.iMendes.Model
{
    // Requisição para HISTORICO_ACESSO
    public class HistoricoAcessoRequest
    {
        [JsonProperty("nomeServico")]
        public string NomeServico { get; set; }

        [JsonProperty("dados")]
        public string Dados { get; set; }
    }
}
