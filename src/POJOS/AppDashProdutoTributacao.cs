/*
 * A flat row of product tax fields filled by Mapeador from the caller's SQL in
 * ListaProdutosPendentesImendes. Columns the query lacks, or that come back NULL, leave strings
 * null and decimals at 0.
 */
namespace POJOS
{
    public class AppDashProdutoTributacao
    {
        public int produto_id { get; set; }
        public string ean_principal { get; set; }
        public string nome_produto { get; set; }
        public string cest { get; set; }
        public string ncm { get; set; }
        public string nome_aliquota_ecf { get; set; }
        public string cod_cst { get; set; }
        public decimal icms { get; set; }
        public decimal reducao_base_calculo { get; set; }
        public string nome_tipo { get; set; }
        public string cod_natureza_receita { get; set; }
        public string cod_ajuste_cbenef { get; set; }
        public string cbenef { get; set; }
        public decimal aliquota_FCP { get; set; }
        public string imendes_status { get; set; }
    }
}
