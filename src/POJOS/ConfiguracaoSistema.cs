namespace POJOS
{
    /// <summary>
    /// Registro da tabela configuracao_sistema e parametros do sistema preenchidos pelo programa na inicializacao
    /// </summary>
    public class ConfiguracaoSistema
    {
        public string Parametro { get; set; }
        public string ValorParametro { get; set; }
        public int IdEmpresa { get; set; }

        /// <summary>
        /// "0" Lucro Presumido, "1" Lucro Real, outro Simples Nacional
        /// </summary>
        public static string TipoEmpresa = "";
        public static string regime_especial_imendes = "";
        public static string client_id_mercadapp = "";
        public static string user_name_mercadapp = "";
        public static string password_mercadapp = "";
        public static string ultima_carga_semanal_mercadapp = "";
        public static int IdLocalEstoqueSaida;
        /// <summary>
        /// Tempo de espera do pagamento PIX em segundos
        /// </summary>
        public static string pix_timeout = "";
        public static string pix_integradora = "";
        public static string access_key_pix = "";
        public static string secret_key_pix = "";
    }
}
