using System.Linq;
using POJOS;

namespace UTEIS
{
    public static class UteisNfe
    {
        /// <summary>
        /// Valida o digito verificador de um GTIN (EAN-8, 12, 13 ou 14)
        /// </summary>
        public static bool ValidaEAN(string codigo)
        {
            if (string.IsNullOrEmpty(codigo) || !codigo.All(char.IsDigit) || !new[] { 8, 12, 13, 14 }.Contains(codigo.Length))
            {
                return false;
            }

            int soma = 0;
            for (int i = codigo.Length - 2, peso = 3; i >= 0; i--, peso = 4 - peso)
            {
                soma += (codigo[i] - '0') * peso;
            }
            return (10 - soma % 10) % 10 == codigo[codigo.Length - 1] - '0';
        }

        /// <summary>
        /// CRT da NF-e: "1" Simples Nacional, "3" regime normal
        /// </summary>
        public static string RetornaCRT()
        {
            return (ConfiguracaoSistema.TipoEmpresa == "0" || ConfiguracaoSistema.TipoEmpresa == "1") ? "3" : "1";
        }
    }
}
