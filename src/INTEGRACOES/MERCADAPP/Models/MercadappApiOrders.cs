/*
 * Reply types for the online store's order API.
 */
using System.Collections.Generic;

namespace MERCADAPP
{
    public class MercadappApiPostOrdersResponse
    {
        /// <summary>
        /// Each list element is a dictionary from a string key to one order's data.
        /// </summary>
        public List<Dictionary<string, MercadappApiOrderData>> orders { get; set; }
    }

    /// <summary>
    /// Pedido da loja online; valores como texto no formato "12.50"
    /// </summary>
    public class MercadappApiOrderData
    {
        public long id { get; set; }
        /// <summary>
        /// Amounts arrive as text with a dot, so parse them with CultureInfo.InvariantCulture.
        /// Under pt-BR, decimal.Parse("12.50") reads the dot as a thousands separator and gives
        /// 1250.
        /// </summary>
        public string subtotal { get; set; }
        public string total_price { get; set; }
        public string pdv_subtotal_with_unitary_price_and_amount { get; set; }
        public string total_price_using_new_subtotal { get; set; }
        public string total_discounts { get; set; }
        public string order_total_difference { get; set; }
        public string delivery_tax { get; set; }
        public string service_tax { get; set; }
        public string total_taxes { get; set; }
        public string delivery_type { get; set; }
    }

    /// <summary>
    /// Resposta do PATCH do pedido
    /// </summary>
    public class send_number_order
    {
        public long id { get; set; }
        /// <summary>
        /// code_erp holds the code sent back in the PATCH of the order.
        /// </summary>
        public string code_erp { get; set; }
    }
}
