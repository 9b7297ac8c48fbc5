using PixGateway.Entity.RedeShiPay;

namespace PixGateway.Entity
{
    /// <summary>
    /// Classe padronizada de reposta das integradoras da o PIX Dinâmico
    /// </summary>
    public class Response
    {
        public string uuid { get; set; }
        public string status { get; set; }
        public string status_detail { get; set; }
        /// <summary>
        /// Descrição Do Pagamento
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// Data De Criação Do Pagamento
        /// </summary>
        public string date_created { get; set; }
        /// <summary>
        /// Data Que Pagamento Foi Aprovado
        /// </summary>
        public string date_approved { get; set; }
        /// <summary>
        /// Data Da Última Atualização Do Pagamento
        /// </summary>
        public string date_last_updated { get; set; }
        /// <summary>
        /// Data De Vencimento
        /// </summary>
        public string date_of_expiration { get; set; }
        /// <summary>
        /// Valor Total
        /// </summary>
        public decimal transaction_amount { get; set; }
        /// <summary>
        /// QrCode PIX
        /// </summary>
        public string qr_code { get; set; }
        /// <summary>
        /// Status de Retorno da API
        /// </summary>
        public string status_code { get; set; }
        public string status_request { get; set; }
        /// <summary>
        /// Mensagem de erro
        /// </summary>
        public string message { get; set; }
        public string error { get; set; }
        /// <summary>
        /// Uses the Buyer type from the RedeShiPay namespace, which is why that using is needed; it
        /// is the same type as PagamentoRede.buyer_info.
        /// </summary>
        public Buyer infoPagador { get; set; }
        public string PSP { get; set; }
        public string wallet { get; set; }
        /// <summary>
        /// Reads as zero when left unset, so zero cannot be told apart from a missing value.
        /// </summary>
        public int nf_saida_id { get; set; }
        public string integradora { get; set; }
        /// <summary>
        /// Kept apart from transaction_amount; both are decimal and both read as zero when unset.
        /// </summary>
        public decimal valor { get; set; }
        public string serie { get; set; }
        public string nf_saida_numero { get; set; }
    }
}
