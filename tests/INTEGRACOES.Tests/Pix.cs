/*
 * Tests of PagamentoPixController's PIX flow against the payment service, with credentials from
 * Stubs.Dados. Configura resets the static token, confirmation flag and till settings and clears
 * transacao_pix. NovoPagamento follows the till's sequence: token, preparaCampos, CriarPagamento
 * and insereTransacao. It returns Params whose id is the payment uuid. Ambiente "1" leaves a
 * payment unpaid, which the cancel and timeout tests rely on. Other tests cover FinalizaPix for
 * each confirmation code, start-up reconciliation, receipt printing and websocket notifications.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PixGateway.Controller;
using PixGateway.Entity;
using PixGateway.Manager.WebSocket;
using POJOS;
using UTEIS;
using Xunit;

namespace INTEGRACOES.Tests
{
    public class Pix
    {
        /// <summary>
        /// Os parametros do sistema que preparaCampos le; ambiente "2" usa a carteira sandbox, que paga sozinha
        /// </summary>
        static void Configura(string ambiente = "2", string secretKey = null)
        {
            Banco.Produtos();
            JToken shipay = Stubs.Dados["shipay"];
            ConfiguracaoSistema.pix_integradora = "Rede ShiPay";
            ConfiguracaoSistema.access_key_pix = (string)shipay["access_key"];
            ConfiguracaoSistema.secret_key_pix = secretKey ?? (string)shipay["secret_key"];
            ConfiguracaoSistema.pix_timeout = "60";
            ConfigFrenteCaixa.Client_id_pix = (string)shipay["client_id"];
            // A null token with expiration at DateTime.MinValue makes the next geraTokenPix call
            // fetch a new token.
            ConfigFrenteCaixa.Token_pix = null;
            ConfigFrenteCaixa.Token_pix_expiration = DateTime.MinValue;
            // The confirmation flag is static and would otherwise carry over from an earlier
            // approved payment.
            ConfigFrenteCaixa.TransacaoPixConfirmada = false;
            ConfigFrenteCaixa.SerieNfce = "1";
            ConfigFrenteCaixa.NomeOperador = "MARIA";
            UteisEmpresa.NFEAMBIENTE = ambiente;
            UteisEmpresa.NomeEmpresa = "LOJA TESTE LTDA";
            Banco.Executa("DELETE FROM transacao_pix");
        }

        /// <summary>
        /// Token, pagamento criado e transacao local 'T', como a frente de caixa faz
        /// </summary>
        static Params NovoPagamento(decimal valor, string ambiente = "2")
        {
            Configura(ambiente);
            Assert.True(PagamentoPixController.geraTokenPix());
            Params @params = PagamentoPixController.preparaCampos();
            @params.transaction_amount = valor;
            Response response = PagamentoPixController.CriarPagamento(@params).GetAwaiter().GetResult();
            response.integradora = @params.integradora;
            response.transaction_amount = valor;
            PagamentoPixController.insereTransacao(response);
            // Later calls identify the payment by @params.id, so the uuid returned by
            // CriarPagamento is copied into it.
            @params.id = response.uuid;
            return @params;
        }

        static string Local(string uuid)
        {
            return PagamentoPixController.verificaStatusTransacaoLocal(uuid, "teste");
        }

        [Fact]
        public void Token_gerado_e_chaves_erradas_sem_token()
        {
            Configura();
            Assert.True(PagamentoPixController.geraTokenPix());
            Assert.False(string.IsNullOrEmpty(ConfigFrenteCaixa.Token_pix));
            // A second call while the token is still valid is expected to return false, so true
            // means a new token was fetched.
            Assert.False(PagamentoPixController.geraTokenPix());

            // With a wrong secret no token is stored, and CriarPagamento is expected to fail with
            // 401 in the exception message.
            Configura(secretKey: "errada");
            PagamentoPixController.geraTokenPix();
            Assert.Null(ConfigFrenteCaixa.Token_pix);
            Params @params = PagamentoPixController.preparaCampos();
            @params.transaction_amount = 1m;
            Exception erro = Assert.ThrowsAny<Exception>(() => PagamentoPixController.CriarPagamento(@params).GetAwaiter().GetResult());
            Assert.Contains("401", erro.Message);
        }

        [Fact]
        public void Pagamento_criado_com_qr_code_e_log()
        {
            Params @params = NovoPagamento(25.90m);
            Response response = PagamentoPixController.consultaPagamento(@params.id);

            Assert.Equal("Pendente", response.status);
            Assert.Equal(25.90m, response.transaction_amount);
            Assert.StartsWith("000201", response.qr_code);
            // The payload follows the EMV QR layout: it opens with tag 00 length 02 value 01, and
            // the amount is tag 54 with length 05, so 25.90 appears as "54" + "05" + "25.90".
            Assert.Contains("540525.90", response.qr_code);
            Assert.Equal(response.qr_code, PagamentoPixController.QrCodeAPI);
            // The log file is named by the server date from UteisForms.DataServidor in ddMMyyyy
            // form, one file per day.
            string log = AppDomain.CurrentDomain.BaseDirectory + "\\log_PIX\\LogPix_" + UteisForms.DataServidor().ToString("ddMMyyyy") + ".txt";
            Assert.Contains("CriarPagamento()", File.ReadAllText(log));

            // A token the service rejects is expected to be replaced: CriarPagamento still returns
            // a pending payment and Token_pix no longer holds the bad value.
            ConfigFrenteCaixa.Token_pix = "recusado";
            @params = PagamentoPixController.preparaCampos();
            @params.transaction_amount = 3m;
            Assert.Equal("Pendente", PagamentoPixController.CriarPagamento(@params).GetAwaiter().GetResult().status);
            Assert.NotEqual("recusado", ConfigFrenteCaixa.Token_pix);
        }

        [Fact]
        public void Aguarda_ate_o_pagador_pagar()
        {
            Params @params = NovoPagamento(12.00m);
            // AguardaStatus is expected to return once the payer pays, after setting
            // TransacaoPixConfirmada and filling infoPagador.
            Response response = PagamentoPixController.AguardaStatus(@params).GetAwaiter().GetResult();

            Assert.Equal("Aprovado", response.status);
            Assert.True(ConfigFrenteCaixa.TransacaoPixConfirmada);
            Assert.Equal("Pagador Sandbox", response.infoPagador.name);
        }

        [Fact]
        public void Aguarda_e_cancela_pendente_apos_o_tempo()
        {
            Params @params = NovoPagamento(12.00m, "1");
            // With ambiente "1" nobody pays, and a short dateTime_expiration makes AguardaStatus
            // cancel the payment when time runs out.
            @params.dateTime_expiration = 4;
            Response response = PagamentoPixController.AguardaStatus(@params).GetAwaiter().GetResult();

            Assert.Equal("Cancelado", response.status);
            Assert.False(ConfigFrenteCaixa.TransacaoPixConfirmada);
        }

        [Fact]
        public void Consulta_pagamento_por_id()
        {
            Params @params = NovoPagamento(8.75m);
            Response response = PagamentoPixController.VerificarPagamentoPorId(@params);

            Assert.Equal(@params.id, response.uuid);
            Assert.Equal("Pendente", response.status);
            // An unpaid payment reports date_approved as "Nao informado". An unknown id is
            // expected to throw with 404 in the message.
            Assert.Equal("Nao informado", response.date_approved);
            @params.id = "nao-existe";
            Assert.Contains("404", Assert.ThrowsAny<Exception>(() => PagamentoPixController.VerificarPagamentoPorId(@params)).Message);
        }

        [Fact]
        public void Estorna_pagamento_aprovado()
        {
            Params @params = NovoPagamento(30.00m);
            PagamentoPixController.AguardaStatus(@params).GetAwaiter().GetResult();

            Assert.Equal("Reembolsado", PagamentoPixController.EstornarPagamentoPorId(@params).status);
        }

        [Fact]
        public void Cancela_pagamento_pendente_e_nao_o_ja_cancelado()
        {
            Params @params = NovoPagamento(5.00m, "1");

            Assert.Equal("Cancelado", PagamentoPixController.CancelarPagamentoPorId(@params).status);
            // The second cancel returns status_code as an HttpStatusCode name; parsing it and
            // casting to int turns "Conflict" into 409.
            Assert.Equal("409", ((int)Enum.Parse(typeof(System.Net.HttpStatusCode), PagamentoPixController.CancelarPagamentoPorId(@params).status_code)).ToString());
            // CancelaPagamento on an already cancelled payment is expected not to throw, and the
            // status stays Cancelado.
            PagamentoPixController.CancelaPagamento(@params.id);
            Assert.Equal("Cancelado", PagamentoPixController.consultaPagamento(@params.id).status);
        }

        [Fact]
        public void Finaliza_pix_com_cada_confirmacao()
        {
            // The same payment runs through FinalizaPix codes 3, 2, 1 and 0. The local status is
            // put back to 'T' before each code, because each run changes it.
            Params @params = NovoPagamento(40.00m);
            Banco.Executa("DELETE FROM nf_saida; INSERT INTO nf_saida (nf_saida_id, serie, numero_nota) VALUES (77, '1', 555)");
            PagamentoPixController.response_tran_pix = new Response { nf_saida_id = 77 };

            // Code 3 leaves local status 'P' with a pending-cancellation message, and stores note
            // 77 from response_tran_pix on the row.
            PagamentoPixController.FinalizaPix(3);
            Assert.Equal("P", Local(@params.id));
            Assert.StartsWith("CANCELAMENTO PENDENTE", PagamentoPixController.MensagemCupom);
            Assert.Equal(77, Convert.ToInt32(Banco.Valor("SELECT nf_saida_id FROM transacao_pix")));

            PagamentoPixController.atualizaStatusTransacaoPix("T", @params.id, 7);
            // Code 2 is a manual approval and sets local status 'A'.
            PagamentoPixController.FinalizaPix(2);
            Assert.Equal("A", Local(@params.id));
            Assert.Equal("PAGAMENTO APROVADO DE FORMA MANUAL", PagamentoPixController.MensagemCupom);

            PagamentoPixController.atualizaStatusTransacaoPix("T", @params.id, 7);
            // Starting one second early makes sure the receipt search window includes the print
            // made by FinalizaPix(1).
            DateTime inicio = DateTime.Now.AddSeconds(-1);
            // Code 1 ends the sale. It sets local status 'F', reads note number 555 into
            // response_tran_pix and prints a receipt with series and number.
            PagamentoPixController.FinalizaPix(1);
            Assert.Equal("F", Local(@params.id));
            Assert.Equal("555", PagamentoPixController.response_tran_pix.nf_saida_numero);
            Assert.Contains("Valor", Stubs.TextoDoComprovante(inicio, "Série: 1 -- NFCe Nº: 555"));

            PagamentoPixController.AguardaStatus(@params).GetAwaiter().GetResult();
            PagamentoPixController.atualizaStatusTransacaoPix("T", @params.id, 7);
            // Once the payer has paid, code 0 refunds. The service reports Reembolsado and the row
            // status becomes 'R', while the local status still ends at 'F'.
            PagamentoPixController.FinalizaPix(0);
            Assert.Equal("F", Local(@params.id));
            Assert.Equal("Reembolsado", PagamentoPixController.consultaPagamento(@params.id).status);
            Assert.Equal("R", Banco.Valor("SELECT status FROM transacao_pix"));
        }

        [Fact]
        public void Reconcilia_na_inicializacao_status_locais_A_T_e_P()
        {
            Params aprovado = NovoPagamento(10.00m);
            Params estornar = NovoPagamento(11.00m);
            Params pendente = NovoPagamento(12.00m, "1");
            // The rows are rebuilt as plain pending transactions, with local status 'T', so that
            // only the updates below set their states.
            Banco.Executa("DELETE FROM transacao_pix");
            foreach (Params @params in new[] { aprovado, estornar, pendente })
            {
                PagamentoPixController.insereTransacao(new Response { uuid = @params.id, status = "Pendente", transaction_amount = @params.transaction_amount, integradora = "Rede ShiPay" });
            }
            // Only estornar is paid. aprovado is then marked 'A' and estornar 'P', while pendente
            // stays 'T' and unpaid.
            PagamentoPixController.AguardaStatus(estornar).GetAwaiter().GetResult();
            PagamentoPixController.atualizaStatusTransacaoPix("A", aprovado.id, 7);
            PagamentoPixController.atualizaStatusTransacaoPix("P", estornar.id, 7);

            // Reconciliation at start-up is expected to end every row at 'F'. The 'A' row keeps
            // status 'A', the paid 'P' row is refunded and the unpaid 'T' row is cancelled.
            PagamentoPixController.verificaLocalmenteTransacaoPix();

            Assert.Equal(0, Convert.ToInt32(Banco.Valor("SELECT COUNT(*) FROM transacao_pix WHERE status_transacao_local <> 'F'")));
            Assert.Equal("A", Banco.Valor($"SELECT status FROM transacao_pix WHERE transacao_uuid = '{aprovado.id}'"));
            Assert.Equal("Reembolsado", PagamentoPixController.consultaPagamento(estornar.id).status);
            Assert.Equal("Cancelado", PagamentoPixController.consultaPagamento(pendente.id).status);
        }

        [Fact]
        public void Comprovante_impresso_na_impressora_padrao()
        {
            Configura();
            ConfigFrenteCaixa.IdTerminal = 7;
            PagamentoPixController.MensagemCupom = "";
            // The receipt takes the payment from the static response_tran_pix. The amount 1234.5
            // is expected to print in pt-BR form as 1.234,50.
            PagamentoPixController.response_tran_pix = new Response
            {
                uuid = "12345678-aaaa-bbbb-cccc-1234567890ab", status = "Aprovado", nf_saida_id = 78, serie = "1",
                nf_saida_numero = "556", date_approved = "10/12/2026 10:30:00", transaction_amount = 1234.5m
            };
            DateTime inicio = DateTime.Now.AddSeconds(-1);

            PagamentoPixController.ImprimirComprovantePix();

            // The receipt is found by its print time and the uuid it contains, and then every
            // expected field is searched in its text.
            string texto = Stubs.TextoDoComprovante(inicio, "12345678-aaaa-bbbb-cccc-1234567890ab");
            foreach (string esperado in new[] { "LOJA TESTE LTDA", "CNPJ: 11222333000181", "Aprovado", "VIA DO CLIENTE", "ID Terminal: 7", "MARIA",
                                                "NFCe Nº: 556", "10/12/2026 10:30:00", "1.234,50" })
            {
                Assert.Contains(esperado, texto);
            }
        }

        [Fact]
        public void Conexao_com_a_internet()
        {
            Assert.True(PagamentoPixController.VerificarConexaoInternet());
        }

        [Fact]
        public async Task Websocket_recebe_a_notificacao_do_pagamento_aprovado()
        {
            // The handlers only record events. OnJson completes the TaskCompletionSource when an
            // approved notification names the current payment.
            WebSocketManager manager = new WebSocketManager("wss://pagamentos.example:9000/");
            TaskCompletionSource<string> aprovado = new TaskCompletionSource<string>();
            // uuid stays null until the payment exists, so no notification that arrives earlier
            // can match.
            string uuid = null;
            bool conectou = false, fechou = false;
            manager.OnConnect += (s, e) => conectou = true;
            manager.OnClose += (s, e) => fechou = true;
            manager.OnJson += (s, json) =>
            {
                if ((string)((dynamic)json).status == "approved" && (string)((dynamic)json).order_id == uuid)
                {
                    // TrySetResult ignores repeated approvals, so a second matching message does
                    // not throw.
                    aprovado.TrySetResult(uuid);
                }
            };

            Assert.True(await manager.ConnectAsync("terminal-7"));
            Assert.True(conectou);
            Assert.True(await manager.SendAsync(new { type = "ping" }));
            Params @params = NovoPagamento(15.00m);
            uuid = @params.id;
            // The read starts before the wait for payment so the next incoming message is
            // captured.
            Task<string> lida = manager.ReadString();

            Assert.Equal("Aprovado", (await PagamentoPixController.AguardaStatus(@params)).status);
            // WhenAny with a 10-second delay bounds the wait. If the delay finishes first, the
            // task returned is not aprovado.Task and the assert fails.
            Assert.Same(aprovado.Task, await Task.WhenAny(aprovado.Task, Task.Delay(10000)));
            Assert.Contains("\"status\"", await lida);

            // Abort drops the socket without a close handshake. After a one-second pause, OnClose
            // is expected to have fired.
            manager.Socket.Abort();
            await Task.Delay(1000);
            Assert.True(fechou);
        }
    }
}
