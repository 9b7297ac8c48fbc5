/*
 * Converts PIX status codes to descriptions and back. ConverterStatusRede picks the conversion by
 * tipo: 0 uses ConvertToResponse's two-character conversion, 1 uses a local table, and any other
 * value uses normalizeStatus. ConverterStatusTransacao describes local transaction codes and does
 * not read its tipo.
 */
using System.Collections.Generic;
using PixGateway.Service;

namespace INTEGRACOES.PixGateway
{
    public static class PixStatus
    {
        /// <summary>
        /// tipo 0: descricao para codigo de dois caracteres; tipo 1: codigo para descricao; tipo 2: status ShiPay para descricao
        /// </summary>
        public static string ConverterStatusRede(int tipo, string status)
        {
            // The converter is created on every call, even for tipo 1, which does not use it.
            ConvertToResponse convertToResponse = new ConvertToResponse();

            if (tipo == 0)
            {
                return convertToResponse.converterStatusParaDoisCaracteres(status);
            }
            else if (tipo == 1)
            {
                // The table is rebuilt on each call. For example, "RP" gives "Reembolso Pendente",
                // and an unknown code throws KeyNotFoundException.
                var convertStatus = new Dictionary<string, string> {
                    { "P", "Pendente" },
                    { "CP", "Cancelamento Pendente" },
                    { "A", "Aprovado" },
                    { "R", "Reembolsado" },
                    { "RP", "Reembolso Pendente" },
                    { "E", "Expirado" },
                    { "C", "Cancelado" },
                    { "NI", "Nao informado" },
                };

                return convertStatus[status];
            }
            // This covers every tipo except 0 and 1, for example 2 or 7.
            return convertToResponse.normalizeStatus(status);
        }

        /// <summary>
        /// tipo 1: status local da transacao (transacao_pix.status_transacao_local) para descricao
        /// </summary>
        public static string ConverterStatusTransacao(int tipo, string status)
        {
            var convertStatus = new Dictionary<string, string> {
                { "T", "Transacao em andamento" },
                { "A", "Aprovado manualmente" },
                { "P", "Cancelamento pendente" },
                { "F", "Finalizada" },
            };

            // tipo is ignored. For example, "A" gives "Aprovado manualmente", and any code outside
            // the four keys throws.
            return convertStatus[status];
        }
    }
}
