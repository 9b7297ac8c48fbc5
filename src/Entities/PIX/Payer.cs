namespace PixGateway.Entity
{
    /// <summary>
    /// Classe com os dados do pagador
    /// </summary>
    public class Payer
    {
        public string email { get; set; }
        public string nome { get; set; }
        public string cpf { get; set; }
    }
}
