/*
 * Models the HISTORICO_ACESSO reply that ApiService.TratarRespostaHistoricoAcesso yields for
 * iMendesController.ConsultaHistorico. It has a summary, per-access details and the returned
 * products. Every date stays a string, so parsing imposes no date format.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace INTEGRACOES.iMendes.Model
{
    // Resumo do histórico de acesso
    public class ResumoHistorico
    {
        [JsonProperty("dataPrimeiroConsumo")]
        public string DataPrimeiroConsumo { get; set; }

        [JsonProperty("dataUltimoConsumo")]
        public string DataUltimoConsumo { get; set; }

        /// <summary>
        /// The counts are non-nullable ints: a missing key leaves 0, while an explicit JSON null
        /// makes Newtonsoft.Json throw.
        /// </summary>
        [JsonProperty("produtosPendentes_Interno")]
        public int ProdutosPendentesInterno { get; set; }

        [JsonProperty("produtosPendentes_EAN")]
        public int ProdutosPendentesEAN { get; set; }

        [JsonProperty("produtosPendentes_Devolvidos")]
        public int ProdutosPendentesDevolvidos { get; set; }

        [JsonProperty("produtosPendentes_DataInicio")]
        public string ProdutosPendentesDataInicio { get; set; }
    }

    // Detalhes dos acessos
    public class DetalhesHistorico
    {
        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("metodo")]
        public string Metodo { get; set; }

        /// <summary>
        /// The JSON key msg maps to Mensagem.
        /// </summary>
        [JsonProperty("msg")]
        public string Mensagem { get; set; }

        [JsonProperty("requisicoes")]
        public int Requisicoes { get; set; }

        [JsonProperty("enviados")]
        public int Enviados { get; set; }

        [JsonProperty("retornados")]
        public int Retornados { get; set; }
    }

    // Produto devolvido
    public class ProdutoDevolvido
    {
        /// <summary>
        /// Id is a string here, while RemoverDevolvidos takes long ids, so each one must be parsed
        /// to long before it is sent back.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("codigo")]
        public string Codigo { get; set; }

        [JsonProperty("descricao")]
        public string Descricao { get; set; }

        [JsonProperty("dtinclusao")]
        public string DtInclusao { get; set; }

        [JsonProperty("dtdevolucao")]
        public string DtDevolucao { get; set; }

        [JsonProperty("motivodevolucao")]
        public string MotivoDevolucao { get; set; }
    }

    // Retorno final do HISTORICO_ACESSO
    public class HistoricoAcessoResponse
    {
        [JsonProperty("resumo")]
        public ResumoHistorico Resumo { get; set; }

        [JsonProperty("detalhes")]
        public List<DetalhesHistorico> Detalhes { get; set; }

        [JsonProperty("prodDevolvidos")]
        public List<ProdutoDevolvido> ProdutosDevolvidos { get; set; }
    }
}
