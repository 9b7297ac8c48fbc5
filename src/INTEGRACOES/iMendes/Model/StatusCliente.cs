/*
 * Reply of the client status check: a success flag and a message.
 */
using Newtonsoft.Json;

namespace INTEGRACOES.iMendes.Model
{
    public class StatusCliente
    {
        [JsonProperty("sucesso")]
        public bool Sucesso { get; set; }
        [JsonProperty("mensagem")]
        public string Mensagem { get; set; }
    }

}
