namespace PixGateway.Entity.RedeShiPay
{
    /// <summary>
    /// Classe que representa o Token
    /// </summary>
    public class TokenRede
    {
        /// <summary>
        /// Token De Acesso
        /// </summary>
        public string access_token { get; set; }

        /// <summary>
        /// Token de Atualização
        /// </summary>
        public string refresh_token { get; set; }

        /// <summary>
        /// Data De Expiração Do Token
        /// </summary>
        public string date_expiration { get; set; }
    }
}
