/*
 * Plain data objects for product records and stock quantities; Mercadapp_csv_stock adds an EAN to
 * the inherited Quantidade to form one stock line.
 */
namespace POJOS
{
    public class Produto
    {
        public int produto_id { get; set; }
        public string ean_principal { get; set; }
        public string nome_produto { get; set; }
        public string referencia { get; set; }
        public decimal valor_venda { get; set; }
    }

    public class ProdutoEstoque
    {
        public decimal Quantidade { get; set; }
    }

    /// <summary>
    /// Linha da carga de estoque da Mercadapp
    /// </summary>
    public class Mercadapp_csv_stock : ProdutoEstoque
    {
        /// <summary>
        /// Together with the inherited Quantidade, this identifies which product the stock line
        /// refers to.
        /// </summary>
        public string ean_principal { get; set; }
    }
}
