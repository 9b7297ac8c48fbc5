namespace UTEIS
{
    /// <summary>
    /// Dados da empresa, preenchidos pelo programa na inicializacao
    /// </summary>
    public static class UteisEmpresa
    {
        public static int IdEmpresa;
        public static string Cnpj = "";
        /// <summary>
        /// UF da empresa
        /// </summary>
        public static string Estado = "";
        public static string Cnae = "";
        public static string NomeEmpresa = "";
        /// <summary>
        /// "1" producao, outro homologacao
        /// </summary>
        public static string NFEAMBIENTE = "";
    }
}
