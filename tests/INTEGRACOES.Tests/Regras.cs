/*
 * Checks the rules for converting Rede payments and dates to response strings and for the CPF
 * length on Cupom Verde objects. Each expected date is built with Local, so the tests follow the
 * same hour offset the code applies.
 */
using System;
using System.Globalization;
using INTEGRACOES.CupomVerde;
using PixGateway.Entity.RedeShiPay;
using PixGateway.Service;
using UTEIS;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace INTEGRACOES.Tests
{
    public class Regras
    {
        /// <summary>
        /// Shifts by UteisForms.RetornaIntUTC() hours and formats as day/month/year; if it returned
        /// -3, 10:41:42 on 7 March would give "07/03/2023 07:41:42".
        /// </summary>
        static string Local(DateTime data)
        {
            return data.AddHours(UteisForms.RetornaIntUTC()).ToString("dd/MM/yyyy HH:mm:ss");
        }

        [Fact]
        public void RedeToResponse_converte_status_e_datas()
        {
            // created_at carries microseconds, which must be dropped, since the expectation has
            // whole seconds.
            var pago = ConvertToResponse.RedeToResponse(new PagamentoRede
            {
                order_id = "abc",
                status = "approved",
                created_at = "2023-03-07 10:41:42.521177",
                payment_date = "2023-03-07T10:45:00",
                total_order = 12.5m,
            });
            Assert.Equal("Aprovado", pago.status);
            Assert.Equal(Local(new DateTime(2023, 3, 7, 10, 41, 42)), pago.date_created);
            Assert.Equal(Local(new DateTime(2023, 3, 7, 10, 45, 0)), pago.date_approved);
            // An unset date is expected as the text "Nao informado", not as an empty string or
            // null.
            Assert.Equal("Nao informado", pago.date_last_updated);
            // The first argument picks the direction: 0 maps a description to a code, 1 maps a
            // code back to text.
            Assert.Equal("A", INTEGRACOES.PixGateway.PixStatus.ConverterStatusRede(0, pago.status));
            Assert.Equal("Reembolso Pendente", INTEGRACOES.PixGateway.PixStatus.ConverterStatusRede(1, "RP"));

            // With only order_id set, the missing status must still give "Nao informado", which
            // then maps to "NI".
            var semStatus = ConvertToResponse.RedeToResponse(new PagamentoRede { order_id = "abc" });
            Assert.Equal("Nao informado", semStatus.status);
            Assert.Equal("NI", INTEGRACOES.PixGateway.PixStatus.ConverterStatusRede(0, semStatus.status));
        }

        [Fact]
        public void ConvertToDateFormated_conhece_cada_formato()
        {
            Assert.Equal(Local(new DateTime(2023, 3, 7, 10, 41, 42)), ConvertParamToDateTime.ConvertToDateFormated("2023-03-07 10:41:42.521177"));
            Assert.Equal(Local(new DateTime(2023, 3, 7, 10, 41, 42)), ConvertParamToDateTime.ConvertToDateFormated("2023-03-07 10:41:42.5211770"));
            Assert.Equal(Local(new DateTime(2023, 3, 7, 10, 41, 42)), ConvertParamToDateTime.ConvertToDateFormated("2023-03-07T10:41:42"));
            Assert.Equal(Local(new DateTime(2023, 3, 7, 10, 41, 42)), ConvertParamToDateTime.ConvertToDateFormated("Tue, 07 Mar 2023 10:41:42 GMT"));
            // The explicit offset is turned into machine local time before Local adds its hours,
            // so this expectation depends on the machine's time zone.
            DateTime comFuso = DateTimeOffset.Parse("2023-03-07T10:41:42-03:00", CultureInfo.InvariantCulture).LocalDateTime;
            // Three, two or zero fraction digits must all give the same result.
            Assert.Equal(Local(comFuso), ConvertParamToDateTime.ConvertToDateFormated("2023-03-07T10:41:42.521-03:00"));
            Assert.Equal(Local(comFuso), ConvertParamToDateTime.ConvertToDateFormated("2023-03-07T10:41:42.52-03:00"));
            Assert.Equal(Local(comFuso), ConvertParamToDateTime.ConvertToDateFormated("2023-03-07T10:41:42-03:00"));
            // Text that matches no format comes back unchanged.
            Assert.Equal("amanha", ConvertParamToDateTime.ConvertToDateFormated("amanha"));
        }

        [Fact]
        public void CupomVerde_recusa_cpf_sem_onze_digitos()
        {
            // The length check runs in the setter, so ten digits throws during object
            // initialization.
            Assert.Throws<ArgumentOutOfRangeException>(() => new CupomVerdeUsuario { Documento = "1234567890" });
            Assert.Equal("12345678909", new CupomVerdeUsuario { Documento = "12345678909" }.Documento);
            Assert.Throws<ArgumentOutOfRangeException>(() => new CupomVerdeUpload { Cpf = "123456789012" });
            // Null is accepted and kept, unlike a wrong length.
            Assert.Null(new CupomVerdeUpload { Cpf = null }.Cpf);
        }
    }
}
