/*
 * Process-wide static state of the checkout terminal and its PIX session. Program reads
 * TransacaoPixConfirmada to decide its exit code.
 */
using System;

namespace POJOS
{
    /// <summary>
    /// Estado do terminal da frente de caixa
    /// </summary>
    public static class ConfigFrenteCaixa
    {
        public static string Token_pix;
        public static DateTime Token_pix_expiration;
        public static bool TransacaoPixConfirmada;
        public static string SerieNfce = "";
        public static string Client_id_pix = "";
        public static int IdTerminal;
        public static string NomeOperador = "";
        public static int IdOperador;
        public static string UuidTransacaoPix = "";
    }
}
