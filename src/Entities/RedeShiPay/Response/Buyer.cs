namespace PixGateway.Entity.RedeShiPay
{
    /// <summary>
    /// Dados do pagador de um pedido ShiPay
    /// </summary>
    public class Buyer
    {
        public string name { get; set; }
        public string cpf_cnpj { get; set; }
        public string email { get; set; }
    }
}
