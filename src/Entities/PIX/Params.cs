/*
 * Holds the inputs for creating a payment as a plain settable property bag: payer and amount data
 * sit alongside per-integrator credentials, endpoints and keys, and the class has no logic of its
 * own.
 */
namespace PixGateway.Entity
{
    /// <summary>
    /// Classe com parâmetros de criação de pagamento
    /// </summary>
    public class Params
    {
        public string integradora { get; set; }
        public string token { get; set; }
        public string tokenBasic { get; set; }
        public string tokenAppKey { get; set; }
        public string id { get; set; }
        public string description { get; set; }
        public decimal installments { get; set; }
        public Payer payer { get; set; }
        public string payment_method_id { get; set; }
        public decimal transaction_amount { get; set; }
        public int dateTime_expiration { get; set; }
        public string status { get; set; }
        public string chavePix { get; set; }
        public string cnpj { get; set; }
        public string terminal { get; set; }
        public string url_base { get; set; }
        public string access_key { get; set; }
        public string secret_key { get; set; }
        public string client_id { get; set; }
        public string tipoToken { get; set; }
        public string url_webhook { get; set; }
        /// <summary>
        /// Starts as false on a new instance until something sets it.
        /// </summary>
        public bool campos_validados { get; set; }
        /// <summary>
        /// Unlike the other properties, only code in the same assembly can assign this, so outside
        /// callers can read it but not set it.
        /// </summary>
        public string wallet { get; internal set; }
    }
}
