/*
 * Maps payment status labels to short codes and builds the common Response from a Rede payment.
 * normalizeStatus turns lowercase gateway statuses into Portuguese labels, and each of its labels
 * is a key of converterStatusParaDoisCaracteres, so the two can be chained. RedeToResponse puts
 * "Nao informado" in place of null fields and formats dates through ConvertParamToDateTime.
 */
using PixGateway.Entity;
using PixGateway.Entity.RedeShiPay;
using System.Collections.Generic;

namespace PixGateway.Service
{
    public class ConvertToResponse
    {
        /// <summary>
        /// The lookup is exact and case-sensitive, and an unknown label throws
        /// KeyNotFoundException. "Nao informado" is the placeholder RedeToResponse uses for a null
        /// status, and it maps to NI. The dictionary is rebuilt on every call.
        /// </summary>
        public string converterStatusParaDoisCaracteres(string status)
        {

            var convertStatus = new Dictionary<string, string> {
                { "Pendente", "P"},
                {"Cancelamento Pendente", "CP"},
                { "Aprovado", "A" },
                { "Reembolsado", "R" },
                {"Reembolso Pendente", "RP"},
                { "Expirado", "E" },
                { "Cancelado", "C" },
                { "Nao informado", "NI" },
            };

            return convertStatus[status];
        }

        /// <summary>
        /// Accepts only the six lowercase keys below; any other value, including different casing,
        /// throws KeyNotFoundException.
        /// </summary>
        public string normalizeStatus(string status)
        {

            var convertStatus = new Dictionary<string, string> {
                { "pending", "Pendente"},
                { "approved", "Aprovado" },
                { "refunded", "Reembolsado" },
                { "refund_pending", "Reembolso Pendente"},
                { "expired", "Expirado" },
                { "cancelled", "Cancelado" }
            };

            return convertStatus[status];
        }

        /// <summary>
        /// The date fields come out as dd/MM/yyyy HH:mm:ss when their length matches a pattern in
        /// ConvertToDateFormated, and otherwise as received. description carries external_id, not a
        /// free-text field.
        /// </summary>
        public static Response RedeToResponse(PagamentoRede pagamento)
        {
            return new Response
            {
                uuid = pagamento.order_id,
                status = pagamento.status == null ? "Nao informado" : INTEGRACOES.PixGateway.PixStatus.ConverterStatusRede(2, pagamento.status),
                status_code = pagamento.statusCode,
                status_request = pagamento.statusRequest,
                message = pagamento.message,
                date_approved = pagamento.payment_date == null ? "Nao informado" : ConvertParamToDateTime.ConvertToDateFormated(pagamento.payment_date),
                date_created = pagamento.created_at == null ? "Nao informado" : ConvertParamToDateTime.ConvertToDateFormated(pagamento.created_at),
                date_of_expiration = pagamento.expiration_date == null ? "Nao informado" : ConvertParamToDateTime.ConvertToDateFormated(pagamento.expiration_date),
                date_last_updated = pagamento.updated_at == null ? "Nao informado" : ConvertParamToDateTime.ConvertToDateFormated(pagamento.updated_at),
                description = pagamento.external_id,
                transaction_amount = pagamento.total_order,
                qr_code = pagamento.qr_code_text,
                infoPagador = pagamento.buyer_info,
                PSP = pagamento.pix_psp,
                wallet = pagamento.wallet
            };
        }

    }
}
