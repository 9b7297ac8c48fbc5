/*
 * Runs one PIX sale from the command line. It fills the static company, terminal and system
 * settings, then calls PagamentoPixController in a fixed order: token, parameters, charge
 * creation, recording, status wait and finalization. It prints the copy-and-paste code and the
 * final status. It returns 1 when ConfigFrenteCaixa.TransacaoPixConfirmada is false and 0 after
 * finalization.
 */
using System;
using System.Configuration;
using PixGateway.Controller;
using PixGateway.Entity;
using POJOS;
using UTEIS;

namespace Exemplo
{
    /// <summary>
    /// Vende um pagamento PIX do valor dado, como a frente de caixa: mono Exemplo.exe 12,50
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            UteisEmpresa.IdEmpresa = 1;
            UteisEmpresa.Cnpj = "11222333000181";
            UteisEmpresa.NomeEmpresa = "LOJA EXEMPLO LTDA";
            UteisEmpresa.Estado = "SP";
            UteisEmpresa.NFEAMBIENTE = "2";
            ConfigFrenteCaixa.IdTerminal = 1;
            ConfigFrenteCaixa.IdOperador = 1;
            ConfigFrenteCaixa.NomeOperador = "OPERADOR";
            ConfigFrenteCaixa.SerieNfce = "1";
            ConfigFrenteCaixa.Client_id_pix = ConfigurationManager.AppSettings["client_id_pix"];
            ConfiguracaoSistema.pix_integradora = "Rede ShiPay";
            ConfiguracaoSistema.access_key_pix = ConfigurationManager.AppSettings["access_key_pix"];
            ConfiguracaoSistema.secret_key_pix = ConfigurationManager.AppSettings["secret_key_pix"];
            ConfiguracaoSistema.pix_timeout = "120";

            // The settings above come first because none of the controller calls below receive
            // them as arguments.
            PagamentoPixController.geraTokenPix();
            Params @params = PagamentoPixController.preparaCampos();
            // args[0] must be present and is parsed with the current culture, so "12,50" reads as
            // 12.50 only where the comma is the decimal separator.
            @params.transaction_amount = decimal.Parse(args[0]);

            // GetAwaiter().GetResult() blocks until the call completes and rethrows its original
            // exception.
            Response response = PagamentoPixController.CriarPagamento(@params).GetAwaiter().GetResult();
            Console.WriteLine("QR Code PIX (copia e cola): " + response.qr_code);
            response.integradora = @params.integradora;
            PagamentoPixController.insereTransacao(response);

            // The uuid returned at creation identifies the charge for AguardaStatus.
            @params.id = response.uuid;
            Response resultado = PagamentoPixController.AguardaStatus(@params).GetAwaiter().GetResult();
            Console.WriteLine("Resultado do pagamento " + resultado.uuid + ": " + resultado.status);
            // This method never sets the flag; it reads it after AguardaStatus returns.
            if (!ConfigFrenteCaixa.TransacaoPixConfirmada)
            {
                return 1;
            }

            PagamentoPixController.FinalizaPix(1);
            Console.WriteLine("Comprovante enviado para a impressora padrao");
            return 0;
        }
    }
}
