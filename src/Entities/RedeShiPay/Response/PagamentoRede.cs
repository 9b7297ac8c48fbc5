/*
 * Carries one payment record with nested buyer data, the QR code text and status fields. Dates
 * stay as strings, so any parsing or formatting is left to whoever reads them.
 */
namespace PixGateway.Entity.RedeShiPay
{
    public class PagamentoRede
    {
        public string order_id { get; set; }
        public string status { get; set; }
        public string created_at { get; set; }
        public string expiration_date { get; set; }
        public string pix_psp { get; set; }
        public string qr_code_text { get; set; }
        public string wallet { get; set; }
        public Buyer buyer_info { get; set; }
        public string payment_date { get; set; }
        public string external_id { get; set; }
        /// <summary>
        /// Decimal keeps the order total exact rather than approximating it in binary floating
        /// point.
        /// </summary>
        public decimal total_order { get; set; }
        public string updated_at { get; set; }
        public string wallet_payment_id { get; set; }
        public string message { get; set; }
        public string statusCode { get; set; }
        public string statusRequest { get; set; }
    }
}
