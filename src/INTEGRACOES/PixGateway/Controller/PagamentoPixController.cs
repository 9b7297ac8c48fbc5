/*
 * Drives PIX payments at the checkout through the one integrator name the code accepts. It obtains
 * and caches an access token, creates a payment and exposes its QR code, polls the payment until
 * it settles, expires or is stopped, and refunds, cancels or queries it by id. Progress and
 * results pass through public static fields (MensagemAPI, StatusAPI, QrCodeAPI,
 * response_tran_pix), so these methods affect one another. Each transaction is also kept in a
 * local SQL table through TransacaoPixDAO, and FinalizaPix and verificaLocalmenteTransacaoPix move
 * its local status letters (T, A, P, F). Remote calls take their parameters from preparaCampos,
 * and receipts are printed from response_tran_pix.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows.Forms;
using DAO;
using DB;
using PixGateway.Entity;
using PixGateway.Entity.RedeShiPay;
using PixGateway.Service;
using PixGateway.Service.RedeShiPay;
using POJOS;
using UTEIS;

namespace PixGateway.Controller
{
    public class PagamentoPixController
    {
        /// <summary>
        /// Staging and production API hosts. preparaCampos uses the production host only when
        /// UteisEmpresa.NFEAMBIENTE equals "1".
        /// </summary>
        private const string const_url_base_homolog = "api-staging.shipay.com.br";
        private const string const_url_base_prod = "api-conexaoitau.shipay.com.br";
        /// <summary>
        /// Webhook address that preparaCampos copies into every Params it builds, as url_webhook.
        /// </summary>
        private const string const_url_webhook = "https://pagamentos.example:9000/webhooks/";


        /// <summary>
        /// Requests a token for the supported integrator. Only tipoToken "access-token" sends a
        /// request; any other value returns the empty TokenRede created below. An unsupported
        /// integrator sets MensagemAPI to a configuration hint, writes a log line and throws.
        /// </summary>
        public static TokenRede GerarToken(Params @params)
        {
            MensagemAPI = "Gerando Token - " + @params.integradora;
            StatusAPI = "Gerando Token";
            var Token = new TokenRede();

            if (@params.integradora == "Rede ShiPay")
            {
                if (@params.tipoToken == "access-token")
                {
                    try
                    {
                        var pagamentoServiceRede = new PagamentoServiceRede();
                        Token = pagamentoServiceRede.PostTokenAccess(@params);
                    }
                    catch (Exception ex)
                    {
                        // The ping runs only after a failure, so it can add up to three seconds
                        // before the rethrow. The message box blocks the calling thread until it
                        // is closed, and the exception is rethrown whether or not the connection
                        // is up.
                        if (!VerificarConexaoInternet())
                        {
                            MessageBox.Show("Ocorreu um erro ao se conectar com a Internet\nFavor verificar concexão.", "PIX", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            throw;
                        }
                        Console.WriteLine(ex.Message);
                        throw;
                    }
                }
                return Token;
            }

            MensagemAPI = "Por Favor Revise as Configurações nos Parametros do Sistema";
            UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - GerarToken() --<CATH>-- (TESTE)");
            throw new Exception("Infome um integrador valido!");
        }

        /// <summary>
        /// Replaces the cached token in ConfigFrenteCaixa only after its expiration time has
        /// passed. True means a new token was stored. False means nothing was stored, because the
        /// current token is still in its window, the parameters failed validation or an empty token
        /// came back. Errors from the token request propagate.
        /// </summary>
        public static bool geraTokenPix()
        {
            try
            {
                // Token_pix_expiration also serves as the refresh trigger: CriarPagamento sets it
                // to DateTime.MinValue to make this comparison true.
                if (ConfigFrenteCaixa.Token_pix_expiration < DateTime.Now)
                {
                    Params @params = new Params();
                    string token = "";

                    @params = preparaCampos();

                    if (@params.campos_validados)
                    {
                        token = gerarTokenFrenteCaixaSync(@params);
                        if (token != "")
                        {
                            ConfigFrenteCaixa.Token_pix = token;
                            // The token is treated as valid for three and a half hours. For
                            // example, a token generated at 10:00 is reused until 13:30 and
                            // replaced on the first call after that.
                            ConfigFrenteCaixa.Token_pix_expiration = DateTime.Now.AddHours(3.5);
                            UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPicController] - geraTokenPix() --<TOKEN GERADO COM SUCESSO>--");
                            return true;
                        }
                        else
                        {
                            UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPicController] - geraTokenPix() --<ERRO AO GERAR TOKEN>--");
                            return false;
                        }
                    }
                    else
                    {
                        UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPicController] - geraTokenPix() --<ERRO AO VALIDAR CAMPOS>--");
                        return false;
                    }
                }
                else return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Creates a payment and publishes its QR code in QrCodeAPI, or an empty string when the
        /// response has none. An exception whose message is exactly "401 - Unauthorized" triggers
        /// one retry with a fresh token. Every other error, and a failure of the retry, is logged
        /// and rethrown.
        /// </summary>
        public static async Task<Response> CriarPagamento(Params @params)
        {
            MensagemAPI = "Criacao de pagamento...: ";
            StatusAPI = "Criando";
            if (@params.integradora == "Rede ShiPay")
            {
                MensagemAPI = "Gerando pagamento - " + @params.integradora;
                StatusAPI = "Criando";
                UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - CriarPagamento() --<" + @params.integradora + ">-- Inicio");

                
                Response response;
                
                PagamentoServiceRede pagamentoServiceRede = new PagamentoServiceRede();
                try
                {
                    // The first attempt uses the synchronous post with whatever token
                    // preparaCampos put into @params.
                    response = ConvertToResponse.RedeToResponse(pagamentoServiceRede.PostPagamentoSync(@params));
                    QrCodeAPI = response.qr_code == null ? "" : response.qr_code;
                }
                catch (Exception ex)
                {
                    UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - CriarPagamento() --<CATCH>-- ERRO: " + ex.Message);
                    if (ex.Message == "401 - Unauthorized")
                    {
                        try
                        {
                            UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - CriarPagamento() --<Nova Tentativa>-- Gerando Novo Token");
                            // Moving the expiration into the past makes geraTokenPix regenerate at
                            // once. Without this, the unexpired cached token would be kept and the
                            // retry would send the rejected token again.
                            ConfigFrenteCaixa.Token_pix_expiration = DateTime.MinValue;
                            geraTokenPix();
                            // The new token has to be copied in by hand because @params still
                            // holds the rejected one. The result of geraTokenPix is not checked,
                            // so if it stored nothing the retry runs with the old Token_pix.
                            @params.token = ConfigFrenteCaixa.Token_pix;

                            response = ConvertToResponse.RedeToResponse(await pagamentoServiceRede.PostPagamento(@params));
                            QrCodeAPI = response.qr_code == null ? "" : response.qr_code;
                        }
                        catch(Exception ex2)
                        {
                            UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - CriarPagamento() --<CATCH 2>-- ERRO: " + ex2.Message);
                            throw;
                        }
                    }
                    else throw;
                }
                // Here response was assigned either by the first call or by the retry; both other
                // paths leave by throwing.
                PrintFileService.PrintLog(new LogParams() { integradora = @params.integradora, status_code = response.status_code,
                    status_request = response.status_request, mensagem = response.message, error = response.error, response = response });
                MensagemAPI = "Pagamento gerado com sucesso! - " + @params.integradora;
                StatusAPI = "Criado";
                return response;
            }

            // For an unsupported integrator, only console lines are written and an empty Response
            // is returned with no exception, so callers must inspect the result.
            Console.WriteLine("\n***" + @params.integradora + "***\n");
            Console.WriteLine("\n***ERRO***\n");
            return new Response();
        }

        /// <summary>
        /// Polls the payment every three seconds until its status is neither "pending" nor
        /// "refund_pending", the deadline passes, or other code sets criterioParadaExterna. At the
        /// deadline, a pending payment is deleted and an approved one is deleted for refund; an
        /// external stop does the same after the loop. The final status is fetched, sets
        /// TransacaoPixConfirmada when approved, and is logged and returned.
        /// </summary>
        public static async Task<Response> AguardaStatus(Params @params)
        {
            try
            {
                MensagemAPI = "Iniciando cilco de espera... " + @params.integradora;
                StatusAPI = "Aguardando";
                // Cleared first so a stop requested during an earlier wait does not end this one
                // at once. Other code sets it to true to interrupt the loop.
                criterioParadaExterna = false;
                // For example, a dateTime_expiration of 120 puts the deadline two minutes out.
                // TempoFinalQrGerado exposes that deadline, and with the 3-second delay the loop
                // makes about 40 queries before it expires.
                DateTime dateTimeFinal = DateTime.Now.AddSeconds(@params.dateTime_expiration);
                TempoFinalQrGerado = dateTimeFinal;
                
                if (@params.integradora == "Rede ShiPay")
                {
                    Response response;
                    var pagamentoServiceRede = new PagamentoServiceRede();
                    DateTime now = DateTime.Now;
                    bool criterioDeAlteracao;
                    do
                    {
                        StatusAPI = "Aguardando";
                        MensagemAPI = "Faça a leitura do QR Code... ";
                        // The delay comes before each query, so the first status check happens
                        // three seconds after the call. The stop flag is only checked between
                        // iterations.
                        await Task.Delay(1000 * 3);
                        criterioDeAlteracao = false;

                        UteisForms.ArquivoLog(LogPIX, $"[PagamentoPixController] - AguardaStatus() --<" + @params.integradora + ">--");

                        PagamentoRede pagamentoRede = await pagamentoServiceRede.GetPagamentoById(@params);

                        // A Compare result of zero or less means the deadline has been reached.
                        // The status is queried again before acting, so a payment approved between
                        // the two queries is refunded rather than deleted as pending.
                        if (DateTime.Compare(dateTimeFinal, DateTime.Now) <= 0)
                        {
                            criterioDeAlteracao = true;

                            pagamentoRede = await pagamentoServiceRede.GetPagamentoById(@params);

                            if (pagamentoRede.status == "pending")
                            {
                                pagamentoRede = await pagamentoServiceRede.DeletePagamentoById(@params);
                                
                            }
                            else if (pagamentoRede.status == "approved")
                            {
                                pagamentoRede = await pagamentoServiceRede.DeletePagamentoByIdForRefund(@params);
                            }
                            StatusAPI = "Expirado";
                            MensagemAPI = "O tempo foi expirado! ";
                        }
                        else
                        {
                            // Only "pending" and "refund_pending" keep the loop running. Any other
                            // status ends it, including a null one.
                            if (pagamentoRede.status != "pending" && pagamentoRede.status != "refund_pending")
                            {
                                criterioDeAlteracao = true;
                            }
                        }
                    } while (!criterioDeAlteracao && !criterioParadaExterna);

                    // This fresh query reflects any deletion made at the deadline, or the current
                    // state when the loop was stopped from outside.
                    PagamentoRede pagamentoRede2 = await pagamentoServiceRede.GetPagamentoById(@params);

                    // Only an external stop acts here. After a normal expiry with no stop
                    // requested, the flag is false, so the deadline deletions are not repeated.
                    if (pagamentoRede2.status == "pending" && criterioParadaExterna)
                    {
                        StatusAPI = "Fluxo interrompido";
                        MensagemAPI = "Deletando pagamento PENDENTE...: ";

                        pagamentoRede2 = await pagamentoServiceRede.DeletePagamentoById(@params);
                    }
                    else if (pagamentoRede2.status == "approved" && criterioParadaExterna)
                    {
                        StatusAPI = "Fluxo interrompido";
                        MensagemAPI = "Deletando pagamento APROVADO... Seu pagamento será REEMBOLSADO em até 90 segundos: ";

                        pagamentoRede2 = await pagamentoServiceRede.DeletePagamentoByIdForRefund(@params);
                        
                    }

                    // A payment still reported as pending is queried once more before conversion,
                    // and that result is used whatever it says.
                    if (pagamentoRede2.status == "pending")
                    {
                        pagamentoRede2 = await pagamentoServiceRede.GetPagamentoById(@params);
                    }

                    // TransacaoPixConfirmada is only ever set to true in this class; nothing here
                    // resets it.
                    if (pagamentoRede2.status == "approved") ConfigFrenteCaixa.TransacaoPixConfirmada = true;
                    response = ConvertToResponse.RedeToResponse(pagamentoRede2);
                    PrintFileService.PrintLog(new LogParams() { integradora = @params.integradora, status_code = response.status_code,
                        status_request = response.status_request, mensagem = response.message, error = response.error, response = response });

                    StatusAPI = "Finalizado";
                    MensagemAPI = "Ciclo de pagamento finalizado, o resultado da transação foi: " + response.status;
                    return response;
                }
                
                Console.WriteLine("\n***" + @params.integradora + "***\n");
                Console.WriteLine("\n***ERRO***\n");
                return new Response();

            }
            catch (Exception ex)
            {
                // Errors from any request are logged and rethrown, leaving StatusAPI and
                // MensagemAPI at their last values.
                UteisForms.ArquivoLog(LogPIX, "[PagamentoPixController] - AguardaStatus() --<CATCH>-- " + ex.Message);
                throw ex;
            }
            
        }

        public static Response VerificarPagamentoPorId(Params @params)
        {
            Console.WriteLine("Consulta pagamento...: ");

            if (@params.integradora == "Rede ShiPay")
            {
                var pagamentoServiceRede = new PagamentoServiceRede();
                try
                {
                    Response response = ConvertToResponse.RedeToResponse(pagamentoServiceRede.GetPagamentoByIdSync(@params));
                    // The local note id survives the replacement: it is read from the previous
                    // response_tran_pix and written back onto the new one. This keeps the receipt
                    // and atualizaIdNotaTransacaoPix tied to the same sale.
                    int IdNota = response_tran_pix.nf_saida_id;
                    response_tran_pix = response;
                    response_tran_pix.nf_saida_id = IdNota;
                    PrintFileService.PrintLog(new LogParams() { integradora = @params.integradora, status_code = response.status_code,
                        status_request = response.status_request, mensagem = response.message, error = response.error, response = response });
                    return response;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    throw;
                }
            }
            else
            {
                throw new Exception("Infome um integrador valido!");
            }
        }

        public static Response EstornarPagamentoPorId(Params @params)
        {
            Console.WriteLine("Consulta pagamento...: ");

            if (@params.integradora == "Rede ShiPay")
            {
                var pagamentoServiceRede = new PagamentoServiceRede();
                try
                {
                    // The converted response from the refund request is overwritten straight away
                    // by the first status query below.
                    Response response = ConvertToResponse.RedeToResponse(pagamentoServiceRede.DeletePagamentoByIdForRefundSync(@params));
                    // Queries repeat back to back, with no pause, while the status text equals
                    // "Reembolso Pendente". Each round also replaces response_tran_pix, and a
                    // service error ends the loop through the catch.
                    do
                    {
                        response = VerificarPagamentoPorId(@params);
                    }
                    while (response.status == "Reembolso Pendente");
                    PrintFileService.PrintLog(new LogParams() { integradora = @params.integradora, status_code = response.status_code,
                        status_request = response.status_request, mensagem = response.message, error = response.error, response = response });
                    return response;
                }
                catch (Exception ex)
                {
                    UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - EstornarPagamentoPorId() --<CATH>-- Erro: " + ex.Message);
                    throw;
                }
            }
            else
            {
                throw new Exception("Infome um integrador valido!");
            }
        }

        public static Response CancelarPagamentoPorId(Params @params)
        {
            Console.WriteLine("Consulta pagamento...: ");

            if (@params.integradora == "Rede ShiPay")
            {
                var pagamentoServiceRede = new PagamentoServiceRede();
                try
                {
                    // A single delete request with no follow-up query; response_tran_pix is left
                    // untouched.
                    Response response = ConvertToResponse.RedeToResponse(pagamentoServiceRede.DeletePagamentoByIdSync(@params));
                    PrintFileService.PrintLog(new LogParams() { integradora = @params.integradora, status_code = response.status_code,
                        status_request = response.status_request, mensagem = response.message, error = response.error, response = response });
                    return response;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    throw;
                }
            }
            else
            {
                throw new Exception("Infome um integrador valido!");
            }
        }

        /// <summary>
        /// Builds the Params that every remote call needs from global configuration: a description
        /// with the NFC-e series, the timeout in seconds, the cached token, keys and client id, and
        /// host, wallet and webhook for the environment. campos_validados is true only for the
        /// supported integrator. Otherwise MensagemAPI is set and the integrator-specific fields
        /// stay unset.
        /// </summary>
        public static Params preparaCampos()
        {
            Params @params = new Params();

            Payer payer = new Payer()
            {
                email = "pagador@example.com",
                nome = "Pagador",
                cpf = "12345678909"
            };

            @params.description = "Serie: " + ConfigFrenteCaixa.SerieNfce;
            // int.Parse throws when pix_timeout is empty or not an integer. The value is the
            // number of seconds AguardaStatus waits; for example, "90" gives a 90-second deadline.
            @params.dateTime_expiration = int.Parse(POJOS.ConfiguracaoSistema.pix_timeout);
            // With no cached token, @params.token keeps whatever value new Params() gave it.
            if (ConfigFrenteCaixa.Token_pix != null)
            {
                @params.token = ConfigFrenteCaixa.Token_pix;
            }

            if (POJOS.ConfiguracaoSistema.pix_integradora == "Rede ShiPay")
            {
                @params.integradora = POJOS.ConfiguracaoSistema.pix_integradora;
                @params.access_key = POJOS.ConfiguracaoSistema.access_key_pix;
                @params.secret_key = POJOS.ConfiguracaoSistema.secret_key_pix;
                @params.client_id = ConfigFrenteCaixa.Client_id_pix;
                // Environment "1" selects the production host and the "pix" wallet. Any other
                // value, including an empty one, selects staging.
                if (UteisEmpresa.NFEAMBIENTE == "1")
                {
                    @params.url_base = const_url_base_prod;
                    @params.wallet = "pix";
                }
                else
                {
                    @params.url_base = const_url_base_homolog;
                    @params.wallet = "shipay-pagador";
                }
                @params.url_webhook = const_url_webhook;
                @params.campos_validados = true;
            }

            else
            {
                Console.WriteLine("\n***ERRO***\n");
                MensagemAPI = "Parametros não configurados!";
                @params.campos_validados = false;
            }
            return @params;
        }

        public static string gerarTokenFrenteCaixaSync(Params @params)
        {
            TokenRede token;
            @params.tipoToken = "access-token";
            token = GerarToken(@params);

            @params.tokenBasic = token.refresh_token;
            @params.token = token.access_token;

            return @params.token;
        }

        /// <summary>
        /// Prints one receipt on the default printer, drawn by Comprovante_PrintPage from
        /// response_tran_pix, MensagemCupom and configuration. Printing errors are only logged, so
        /// callers carry on as if it printed.
        /// </summary>
        public static void ImprimirComprovantePix()
        {
            System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument();
            try
            {
                pd.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(Comprovante_PrintPage);
                pd.Print();
                pd.Dispose();
            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - ImprimeComprovantePix() --<CATCH>-- " + ex.Message);
            }
        }

        /// <summary>
        /// Draws the receipt as fixed rows 15 units apart from y = 15 down to MensagemCupom at y =
        /// 195. Most rows are centred on the middle of the page margins, and the uuid and approval
        /// date are left-aligned at x = 9. Nothing sets HasMorePages, so one page is produced.
        /// </summary>
        static void Comprovante_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            float fontHeight = 0;
            float startXItens = 5;
            string fonte = "Conforta";

            System.Drawing.Font oFontTitulo = null;
            System.Drawing.Font oFontSubTitulo = null;
            System.Drawing.Font oFontNormalMedia = null;
            System.Drawing.Font oFontNormal = null;
            System.Drawing.Font oFontBold = null;

            oFontTitulo = new System.Drawing.Font(fonte, 13, System.Drawing.FontStyle.Bold);
            oFontSubTitulo = new System.Drawing.Font(fonte, 11, System.Drawing.FontStyle.Bold);
            oFontNormalMedia = new System.Drawing.Font(fonte, 8);
            oFontNormal = new System.Drawing.Font(fonte, 9, System.Drawing.FontStyle.Italic);
            oFontBold = new System.Drawing.Font(fonte, 9, System.Drawing.FontStyle.Bold);
            System.Drawing.Font oFont = new System.Drawing.Font(fonte, 8);

            System.Drawing.StringFormat lcstringDir = new System.Drawing.StringFormat();
            lcstringDir.Alignment = System.Drawing.StringAlignment.Near;
            lcstringDir.LineAlignment = System.Drawing.StringAlignment.Center;

            System.Drawing.StringFormat lcstringCentro = new System.Drawing.StringFormat();
            lcstringCentro.Alignment = System.Drawing.StringAlignment.Center;
            lcstringCentro.LineAlignment = System.Drawing.StringAlignment.Center;

            System.Drawing.StringFormat lcstringEsq = new System.Drawing.StringFormat();
            lcstringEsq.Alignment = System.Drawing.StringAlignment.Far;
            lcstringEsq.LineAlignment = System.Drawing.StringAlignment.Far;

            // Width / 2 is integer division done before conversion to float. For example,
            // MarginBounds Left 100 and Width 601 give a centre of 300 + 100 = 400.
            float valorCentro = (e.MarginBounds.Width / 2) + e.MarginBounds.Left;

            fontHeight = 15;
            int i = 0;

            e.Graphics.DrawString(UteisEmpresa.NomeEmpresa, oFontTitulo, System.Drawing.Brushes.Black, valorCentro, fontHeight, lcstringCentro);
            fontHeight += 15;
            i++;

            e.Graphics.DrawString("CNPJ: " + UteisEmpresa.Cnpj, oFontNormalMedia, System.Drawing.Brushes.Black, valorCentro, fontHeight, lcstringCentro);
            fontHeight += 15;
            i++;

            e.Graphics.DrawString("Transação PIX", oFontSubTitulo, System.Drawing.Brushes.Black, valorCentro, fontHeight, lcstringCentro);
            fontHeight += 15;
            i++;

            e.Graphics.DrawString(response_tran_pix.status, oFontNormal, System.Drawing.Brushes.Black, valorCentro, fontHeight, lcstringCentro);
            fontHeight += 15;
            i++;

            e.Graphics.DrawString("VIA DO CLIENTE", oFontBold, System.Drawing.Brushes.Black, valorCentro, fontHeight, lcstringCentro);
            fontHeight += 15;
            i++;

            e.Graphics.DrawString($"ID Terminal: {ConfigFrenteCaixa.IdTerminal} -- ID Nota: {response_tran_pix.nf_saida_id}",
                oFontNormalMedia, System.Drawing.Brushes.Black, valorCentro, fontHeight, lcstringCentro);
            fontHeight += 15;
            i++;

            e.Graphics.DrawString("Série: " + response_tran_pix.serie + " -- NFCe Nº: " + response_tran_pix.nf_saida_numero,
                oFontNormalMedia, System.Drawing.Brushes.Black, valorCentro, fontHeight, lcstringCentro);
            fontHeight += 15;
            i++;

            e.Graphics.DrawString("Operador: " + ConfigFrenteCaixa.NomeOperador, oFontNormalMedia, System.Drawing.Brushes.Black, valorCentro, fontHeight, lcstringCentro);
            fontHeight += 15;
            i++;

            e.Graphics.DrawString(response_tran_pix.uuid ?? "", oFontBold, System.Drawing.Brushes.Black, startXItens + 4, fontHeight, lcstringDir);
            fontHeight += 15;
            i++;

            e.Graphics.DrawString("Data Autorização: " + response_tran_pix.date_approved, oFontNormalMedia, System.Drawing.Brushes.Black, startXItens + 4, fontHeight, lcstringDir);
            fontHeight += 15;
            i++;

            e.Graphics.DrawString("Valor", oFontNormalMedia, System.Drawing.Brushes.Black, valorCentro, fontHeight, lcstringCentro);
            fontHeight += 15;
            i++;

            // The format groups thousands and keeps two decimals, using the current culture's
            // separators. For example, 1234.5 prints as 1,234.50 under an English culture.
            e.Graphics.DrawString(response_tran_pix.transaction_amount.ToString("##,##0.00"), oFontSubTitulo, System.Drawing.Brushes.Black, valorCentro, fontHeight, lcstringCentro);
            fontHeight += 15;


            // FinalizaPix sets this text before printing, and it is empty for a normal completion.
            // Other callers print whatever text it last held.
            e.Graphics.DrawString(MensagemCupom, oFontTitulo, System.Drawing.Brushes.Black, valorCentro, fontHeight, lcstringCentro);
        }

        private System.Drawing.Printing.PrintDocument oPrintDocument = new System.Drawing.Printing.PrintDocument();


        /// <summary>
        /// Sets the local status letter of the row matching the uuid and terminal, passing selector
        /// 1 to AtualizarStatus. The other updates in this class pass 2 for the approval date and
        /// remote status and 3 for the note id. Any failure, including a connection error, is only
        /// logged, so callers carry on as if the update succeeded.
        /// </summary>
        public static void atualizaStatusTransacaoPix(string StatusTransacao, string UuidTransacaoPix, int IdTerminal)
        {
            try
            {
                using (SqlConnection Conexao = new ConexaoSql().Open())
                {
                    TransacaoPixDAO transacaoPixDAO = new TransacaoPixDAO(Conexao);
                    TransacaoPix transacaoPix = new TransacaoPix();
                    
                    transacaoPix.status_transacao_local = StatusTransacao;
                    transacaoPix.transacao_uuid = UuidTransacaoPix;
                    transacaoPix.terminal_id = IdTerminal;

                    transacaoPixDAO.AtualizarStatus(1, transacaoPix);
                }
            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLogErros("FrmCaixa", "atualizaStatus ", ex.Message);
            }
        }


        /// <summary>
        /// Takes the note id from the shared response_tran_pix, not from a parameter, so that field
        /// must already hold the sale's note when this runs. Errors are logged and swallowed.
        /// </summary>
        public static void atualizaIdNotaTransacaoPix(string UuidTransacaoPix, int IdTerminal)
        {
            try
            {
                using (SqlConnection Conexao = new ConexaoSql().Open())
                {
                    TransacaoPixDAO transacaoPixDAO = new TransacaoPixDAO(Conexao);
                    TransacaoPix transacaoPix = new TransacaoPix();

                    transacaoPix.nf_saida_id = response_tran_pix.nf_saida_id;
                    transacaoPix.transacao_uuid = UuidTransacaoPix;
                    transacaoPix.terminal_id = IdTerminal;

                    transacaoPixDAO.AtualizarStatus(3, transacaoPix);
                }
            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLogErros("FrmCaixa", "atualizaStatus ", ex.Message);
            }
        }

        /// <summary>
        /// Closes every transaction that TransacaoPendente returns for this terminal. With confirma
        /// 0 it refunds at the service and marks the row F. With 1 it marks F, stores the note id,
        /// refreshes date and status, and prints a plain receipt. With 2 and 3 it marks A or P,
        /// stores the note id and prints a receipt with a warning line. Other values change
        /// nothing. Refund and note-lookup errors are logged and rethrown.
        /// </summary>
        public static void FinalizaPix(int confirma)
        {
            try
            {
                using (SqlConnection Conexao = new ConexaoSql().Open())
                {
                    TransacaoPixDAO transacaoPixDAO = new TransacaoPixDAO(Conexao);
                    // This connection is used only for the query; each helper called inside the
                    // loop opens its own.
                    List<TransacaoPix> transacaoPix = transacaoPixDAO.TransacaoPendente(ConfigFrenteCaixa.IdTerminal);

                    foreach (TransacaoPix item in transacaoPix)
                    {
                        if (confirma == 0)  //cancelar o PIX
                        {
                            // The refund runs before the local updates, so a refund failure throws
                            // out of the method and the row keeps its previous local status.
                            EstornaPagamento(item.transacao_uuid);
                            AtualizaDataStatusPix(item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                            atualizaStatusTransacaoPix("F", item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                            UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - Finaliza PIX() -- Atualiza Status Transacao Local = Finalizada");
                        }
                        else if (confirma == 1)  //finalizar pagamento
                        {
                            atualizaStatusTransacaoPix("F", item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                            atualizaIdNotaTransacaoPix(item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                            AtualizaDataStatusPix(item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                            UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - Finaliza PIX() -- Atualiza Status Transacao Local = F");
                            // Case 1 looks up the series and number so the receipt shows them.
                            // Cases 2 and 3 skip the lookup and print whatever response_tran_pix
                            // already holds in those fields.
                            getNumeroSerieNota();
                            MensagemCupom = "";
                            ImprimirComprovantePix();
                        }
                        else if (confirma == 2)
                        {
                            atualizaStatusTransacaoPix("A", item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                            atualizaIdNotaTransacaoPix(item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                            UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - Finaliza PIX() -- Atualiza Status Transacao Local = A");
                            MensagemCupom = $@"PAGAMENTO APROVADO DE FORMA MANUAL";
                            ImprimirComprovantePix();
                        }
                        else if (confirma == 3)
                        {
                            atualizaStatusTransacaoPix("P", item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                            atualizaIdNotaTransacaoPix(item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                            UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - Finaliza PIX() -- Atualiza Status Transacao Local = P");
                            MensagemCupom = $@"CANCELAMENTO PENDENTE. O PAGAMENTO SERÁ CANCELADO ASSIM QUE A CONEXÃO FOR REESTABELECIDA";
                            ImprimirComprovantePix();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLog(LogPIX, " Finaliza PIX : " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Queries the payment at the service and stores, with selector 2, its approval date, or
        /// its last-update date when approval reads "Nao informado", plus the converted remote
        /// status. The query also replaces response_tran_pix, keeping its note id. Parse and
        /// network errors are logged and swallowed, leaving the row unchanged.
        /// </summary>
        public static void AtualizaDataStatusPix(string UuidTransacaoPix, int IdTerminal)
        {
            try
            {
                using (SqlConnection Conexao = new ConexaoSql().Open())
                {
                    Response retornoQrCodeRede = new Response();
                    retornoQrCodeRede = consultaPagamento(UuidTransacaoPix);
                    TransacaoPixDAO transacaoPixDAO = new TransacaoPixDAO(Conexao);
                    TransacaoPix item = new TransacaoPix();

                    // DateTime.Parse uses the current culture and throws on text it cannot read,
                    // and a null date_last_updated also throws; both end in the catch below.
                    item.data_aprovacao = (retornoQrCodeRede.date_approved != "Nao informado") ? DateTime.Parse(retornoQrCodeRede.date_approved) : DateTime.Parse(retornoQrCodeRede.date_last_updated);
                    item.status = INTEGRACOES.PixGateway.PixStatus.ConverterStatusRede(0, retornoQrCodeRede.status);
                    item.transacao_uuid = UuidTransacaoPix;
                    item.terminal_id = IdTerminal;

                    transacaoPixDAO.AtualizarStatus(2, item);
                }
            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLogErros("FrmFechamentoCupom", " -- atualizaIdNodaPix() ", ex.Message);
                UteisForms.ArquivoLog(LogPIX, "[PagamentoPixController] - AtualizaDataStatusPix() --<CATCH>-- Atualiza Status Transacao pela Rede");
            }
        }

        /// <summary>
        /// Refunds the payment with this uuid, using parameters rebuilt from configuration.
        /// EstornarPagamentoPorId waits until the status is no longer pending refund and throws on
        /// errors.
        /// </summary>
        public static void EstornaPagamento(string UuidTransacaoPix)
        {
            Params @params = new Params();
            @params = preparaCampos();
            @params.id = UuidTransacaoPix;
            EstornarPagamentoPorId(@params);
        }

        /// <summary>
        /// Deletes the payment with this uuid through CancelarPagamentoPorId; errors propagate.
        /// </summary>
        public static void CancelaPagamento(string UuidTransacaoPix)
        {
            Params @params = new Params();
            @params = preparaCampos();
            @params.id = UuidTransacaoPix;
            CancelarPagamentoPorId(@params);
        }

        /// <summary>
        /// Queries a payment by uuid. The result also becomes response_tran_pix, with the previous
        /// note id kept.
        /// </summary>
        public static Response consultaPagamento(string UuidTransacaoPix)
        {
            Params @params = new Params();
            @params = preparaCampos();
            @params.id = UuidTransacaoPix;
            return VerificarPagamentoPorId(@params);
        }

        /// <summary>
        /// Fills the series and note number on response_tran_pix from the NfSaida row whose id is
        /// response_tran_pix.nf_saida_id. Both become "X" when no row is found. Database errors are
        /// not caught here and reach the caller.
        /// </summary>
        public static void getNumeroSerieNota()
        {
            using (SqlConnection Conexao = new ConexaoSql().Open())
            {
                NfSaidaDAO NfSaidaDAO = new NfSaidaDAO(Conexao);
                List<string> camposCons = new List<string> { "numero_nota", "serie" };
                NfSaida buscaNota = NfSaidaDAO.LocalizarRegistroByIdNfSaida(response_tran_pix.nf_saida_id, camposCons);

                response_tran_pix.serie = buscaNota == null ? "X" : buscaNota.serie;
                response_tran_pix.nf_saida_numero = buscaNota == null ? "X" : buscaNota.numero_nota.ToString();
            }
        }

        /// <summary>
        /// Records a newly created payment for this terminal with local status T, sincronizado "N"
        /// and note id 0, then stores its uuid in ConfigFrenteCaixa.UuidTransacaoPix only after the
        /// insert succeeds. The parameter hides the static response_tran_pix field, so the field is
        /// neither read nor changed here. Errors are logged and rethrown.
        /// </summary>
        public static void insereTransacao(Response response_tran_pix)
        {
            try
            {
                using (SqlConnection Conexao = new ConexaoSql().Open())
                {
                    TransacaoPixDAO transacaoPixDAO = new TransacaoPixDAO(Conexao);

                    TransacaoPix transacaoPix = new TransacaoPix();
                    transacaoPix.empresa_id = UteisEmpresa.IdEmpresa;
                    transacaoPix.nf_saida_id = 0;
                    transacaoPix.integradora = response_tran_pix.integradora;
                    transacaoPix.valor = response_tran_pix.transaction_amount;
                    transacaoPix.data_cadastro = UteisForms.DataServidor();
                    transacaoPix.sincronizado = "N";
                    transacaoPix.status_transacao_local = "T";
                    // The remote status is stored in whatever form ConverterStatusRede(0, ...)
                    // returns. verificaLocalmenteTransacaoPix later compares this column against
                    // letters such as "A", "P" and "C".
                    transacaoPix.status = INTEGRACOES.PixGateway.PixStatus.ConverterStatusRede(0, response_tran_pix.status);
                    transacaoPix.transacao_uuid = response_tran_pix.uuid;
                    transacaoPix.terminal_id = ConfigFrenteCaixa.IdTerminal;
                    UteisForms.ArquivoLog(LogPIX, "[PagamentoPixController] - insereTransacao() --<try>-- IdTransacaoPix: " + response_tran_pix.uuid);

                    transacaoPixDAO.InserirRegistro(transacaoPix, null);
                    ConfigFrenteCaixa.UuidTransacaoPix = response_tran_pix.uuid;

                    UteisForms.ArquivoLog(LogPIX, "[PagamentoPixController] - insereTransacao() --<try>-- (apos) rmDAO.AtualizarRegistro -- IdTransacaoPix: " + response_tran_pix.uuid);
                }
            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLog(LogPIX, "[PagamentoPixController] - insereTransacao() --<catch>-- Exception: " + ex.Message);
                throw ex;

            }
        }

        /// <summary>
        /// Settles each transaction that BuscaTransacaoPendente returns for this terminal, one row
        /// at a time, only while the ping succeeds; offline rows are logged and skipped. Local A is
        /// checked against the service. Local T is resolved from the refreshed remote status, and
        /// the operator is asked before an approved payment is refunded. Local P is refunded,
        /// retrying for as long as the operator asks. An unhandled exception ends the scan and is
        /// only logged.
        /// </summary>
        public static void verificaLocalmenteTransacaoPix()
        {
            bool trataErro = true;
            Response retornoQrCodeRede = new Response();
            try
            {
                ConexaoSql cnn = new ConexaoSql();
                using (SqlConnection Conexao = cnn.Open())
                {
                    TransacaoPixDAO transacaoPixDAO = new TransacaoPixDAO(Conexao);
                    List<TransacaoPix> transacaoPixList;
                    TransacaoPix transacaoPix;

                    transacaoPixList = transacaoPixDAO.BuscaTransacaoPendente(ConfigFrenteCaixa.IdTerminal);
                    foreach (TransacaoPix item in transacaoPixList)
                    {
                        retornoQrCodeRede = null;
                        // Connectivity is checked again for every row, so each row can wait up to
                        // the three-second ping timeout.
                        if (VerificarConexaoInternet())
                        {
                            if (item.status_transacao_local == "A")
                            {
                                AtualizaDataStatusPix(item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                                retornoQrCodeRede = consultaPagamento(item.transacao_uuid);
                                // The service status is converted before the comparison, so only a
                                // payment that the converter maps to "A" counts as confirmed.
                                if (INTEGRACOES.PixGateway.PixStatus.ConverterStatusRede(0, retornoQrCodeRede.status) == "A")
                                {
                                    UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - verificaLocalmenteTransacaoPix() --<PAGAMENTO MANUAL VALIDADO E APROVADO PELA REDE>-- " +
                                        $@"ID PAGAMENTO: {retornoQrCodeRede.uuid} - STATUS: {retornoQrCodeRede.status} - VALOR: {retornoQrCodeRede.transaction_amount} - DATA DE CRIACAO: {retornoQrCodeRede.date_created}" +
                                        $@" -- O PAGAMENTO HAVIA SIDO ACEITO PELO CAIXA COMO EFETUADO E O MESMO FOI VALIDADO E ESTÁ APROVADO PELA REDE!");
                                    atualizaStatusTransacaoPix("F", retornoQrCodeRede.uuid, ConfigFrenteCaixa.IdTerminal);
                                    // getNumeroSerieNota and the receipt read response_tran_pix,
                                    // so it must hold this payment first. MensagemCupom is not
                                    // reset here and prints its last value.
                                    response_tran_pix = retornoQrCodeRede;
                                    getNumeroSerieNota();
                                    ImprimirComprovantePix();
                                }
                                else
                                {
                                    UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - verificaLocalmenteTransacaoPix() --<PAGAMENTO NÃO EFETUADO>-- " +
                                        $@"ID PAGAMENTO: {retornoQrCodeRede.uuid} - STATUS: {retornoQrCodeRede.status} - VALOR: {retornoQrCodeRede.transaction_amount} - DATA DE CRIACAO: {retornoQrCodeRede.date_created}" +
                                        $@" -- O PAGAMENTO HAVIA SIDO ACEITO PELO CAIXA COMO EFETUADO POREM O MESMO ENCONTRA-SE <<{retornoQrCodeRede.status.ToUpper()}>>, OU SEJA, O PAGAMENTO NÃO FOI EFETIVADO!");
                                    MessageBox.Show($@"O PAGAMENTO HAVIA SIDO ACEITO PELO CAIXA COMO EFETUADO POREM O MESMO ENCONTRA-SE <<{retornoQrCodeRede.status.ToUpper()}>>, OU SEJA, O PAGAMENTO NÃO FOI EFETIVADO!" +
                                        $@"{"\n\n"}CONSULTE O SUPERVISOR COM URGENCIA!", "PAGAMENTO NÃO EFETUADO", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                                    // The same text goes to the local audit trail under the
                                    // operator's id, so the unpaid manual approval stays on record
                                    // after the row is marked F.
                                    string chave = $@"<PAGAMENTO NÃO EFETUADO> UUID: {retornoQrCodeRede.uuid} - STATUS: {retornoQrCodeRede.status} - VALOR: R$ {retornoQrCodeRede.transaction_amount} - DATA DE CRIACAO DO PAGAMENTO: {retornoQrCodeRede.date_created}" +
                                        $@" -- O PAGAMENTO HAVIA SIDO APROVADO MANUALMENTE PELO CAIXA POR CONTA DE UMA FALHA DE CONEXÃO COM A INTERNET, POREM O MESMO ENCONTRA-SE <<{retornoQrCodeRede.status.ToUpper()}>>, OU SEJA, O PAGAMENTO NÃO FOI EFETIVADO!";
                                    UteisForms.GravarAuditoriaConLocal($@"PagamentoPixController", ConfigFrenteCaixa.IdOperador, $@"PIX", chave);

                                    atualizaStatusTransacaoPix("F", retornoQrCodeRede.uuid, ConfigFrenteCaixa.IdTerminal);
                                    continue;
                                }
                            }
                            else if (item.status_transacao_local == "T")
                            {
                                // The remote status is refreshed into the row first. The row is
                                // then reloaded so the switch sees the updated status rather than
                                // the one from the pending list.
                                AtualizaDataStatusPix(item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                                transacaoPix = transacaoPixDAO.LocalizarRegistro(item.transacao_uuid);
                                switch (transacaoPix.status)
                                {
                                    // The operator chooses for an approved payment. Yes refunds it
                                    // with retries. No breaks out of the switch to the "Recusado
                                    // Pelo Cliente" lines below, which only refresh and close the
                                    // row.
                                    case "A":
                                        if (MessageBox.Show($@"Existe uma transação PIX aprovada.{"\n"}Valor: R${item.valor}{"\n"}Deseja cancelar a transação PIX?",
                                            "Atenção", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                                        {
                                            // Retry label: a Yes in the error dialog jumps back
                                            // here and repeats the refund, the status check and
                                            // the local updates for the same row.
                                            tentaEstorno:
                                            try
                                            {
                                                UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - verificaLocalmenteTransacaoPix() - UUIDTransacaoPIX = " + item.transacao_uuid + " - Status = " + item.status_transacao_local +
                                                    $@" -- Apos Fechamento Do Sistema - Cancelamento De Transacao Iniciado - Aprovado Pelo Cliente");

                                                // The uuid and note id are placed on
                                                // response_tran_pix before the refund. The refund's
                                                // status queries then replace the response but keep
                                                // this note id.
                                                response_tran_pix.uuid = item.transacao_uuid;
                                                response_tran_pix.nf_saida_id = item.nf_saida_id;
                                                EstornaPagamento(item.transacao_uuid);

                                                retornoQrCodeRede = consultaPagamento(item.transacao_uuid);
                                                // Both checks compare against what
                                                // ConverterStatusRede(1, ...) returns for "R" and
                                                // "A". A status that matches neither is closed
                                                // without a dialog.
                                                if (retornoQrCodeRede.status == INTEGRACOES.PixGateway.PixStatus.ConverterStatusRede(1, "R"))
                                                {
                                                    UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - verificaLocalmenteTransacaoPix() - UUIDTransacaoPIX = " + item.transacao_uuid +
                                                        $@" -  Apos Fechamento Do Sistema - Cancelamento De Transacao Finalizado - Aprovado Pelo Cliente");
                                                }
                                                else if (retornoQrCodeRede.status == INTEGRACOES.PixGateway.PixStatus.ConverterStatusRede(1, "A"))
                                                {
                                                    UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - verificaLocalmenteTransacaoPix() - UUIDTransacaoPIX = " + item.transacao_uuid +
                                                        $@" -  Apos Fechamento Do Sistema - Cancelamento De Transacao Negado Pelo Banco");
                                                    MessageBox.Show($@"Não é possivel cancelar o pagamento!" + "\n" +
                                                        $@"Devido ao valor O BANCO RECUSOU O REEMBOLSO!" + "\n\n" +
                                                        $@"Consulte a supervisão para mais detalhes!", "PAGAMENTO NÃO DEVOLVIDO", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                }

                                                // The row is closed even when the bank refused the
                                                // refund. That case remains visible only in the
                                                // warning dialog, the log and the audit entry.
                                                atualizaStatusTransacaoPix("F", item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                                                AtualizaDataStatusPix(item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);

                                                string chave = $@"<PAGAMENTO CANCELADO> UUID: {retornoQrCodeRede.uuid} - STATUS: {retornoQrCodeRede.status} - VALOR: R$ {retornoQrCodeRede.transaction_amount} - DATA DE CRIACAO DO PAGAMENTO: {retornoQrCodeRede.date_created}" +
                                                    $@" -- O PAGAMENTO HAVIA SIDO APROVADO MAS PELA NECESSIDADE DO REINICIO DO SISTEMA, FOI PERGUNTADO AO OPERADOR SE GOSTARIA DE CANCELAR A TRANSACAO, O MESMO CONFIRMOU O CANCELAMENTO!";
                                                UteisForms.GravarAuditoriaConLocal($@"PagamentoPixController", ConfigFrenteCaixa.IdOperador, $@"PIX", chave);


                                                // Marks the row as handled; continue moves on to the
                                                // next row and skips the closing lines after the
                                                // switch.
                                                trataErro = false;
                                                continue;
                                            }
                                            catch (Exception ex)
                                            {
                                                // On No, the scan moves to the next row without
                                                // running the closing updates after the switch.
                                                if (MessageBox.Show("Ocorreu um erro ao cancelar transação aprovada. \n\n" + ex.Message + " \n\nDeseja tentar novamente?", "ERRO", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                                                {
                                                    UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - verificaLocalmenteTransacaoPix() --<ERRO|Tentar == {trataErro}>-- Ex: {ex.Message}");
                                                    trataErro = true; goto tentaEstorno;
                                                }
                                                else
                                                {
                                                    trataErro = false;
                                                    UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - verificaLocalmenteTransacaoPix() --<Catch|Tentar == {trataErro}>-- Ex: {ex.Message}");
                                                    continue;
                                                }
                                            }
                                        }
                                        else break;
                                    // Remote status "P": the payment is deleted at the service
                                    // rather than refunded, and the row is then refreshed and
                                    // closed.
                                    case "P":
                                        CancelaPagamento(transacaoPix.transacao_uuid);
                                        AtualizaDataStatusPix(item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                                        atualizaStatusTransacaoPix("F", item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                                        UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - verificaLocalmenteTransacaoPix() - UUIDTransacaoPIX = " + item.transacao_uuid +
                                            $@" - Status = " + INTEGRACOES.PixGateway.PixStatus.ConverterStatusTransacao(1, item.status_transacao_local) +
                                            $@" -- Apos Fechamento Do Sistema - Status REDE Anterior: " + INTEGRACOES.PixGateway.PixStatus.ConverterStatusRede(1, item.status) +
                                            $@" - Status REDE Atual: " + INTEGRACOES.PixGateway.PixStatus.ConverterStatusRede(1, transacaoPix.status));
                                        continue;
                                    // Remote status "C": nothing is sent to the service; the row
                                    // is refreshed and closed.
                                    case "C":
                                        AtualizaDataStatusPix(item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                                        atualizaStatusTransacaoPix("F", item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                                        UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - verificaLocalmenteTransacaoPix() - UUIDTransacaoPIX = " + item.transacao_uuid +
                                            $@" - Status = " + INTEGRACOES.PixGateway.PixStatus.ConverterStatusTransacao(1, item.status_transacao_local) +
                                            $@" -- Apos Fechamento Do Sistema - Status REDE Anterior: " + INTEGRACOES.PixGateway.PixStatus.ConverterStatusRede(1, item.status) +
                                            $@" - Status REDE Atual: " + INTEGRACOES.PixGateway.PixStatus.ConverterStatusRede(1, transacaoPix.status));
                                        continue;
                                    // Any other stored status is closed without contacting the
                                    // service and logged as not carried out.
                                    default:
                                        atualizaStatusTransacaoPix("F", item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                                        UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - verificaLocalmenteTransacaoPix() --<PAGAMENTO NÃO EFETUADO>-- " +
                                            $@"ID PAGAMENTO: {item.transacao_uuid} - STATUS: {INTEGRACOES.PixGateway.PixStatus.ConverterStatusTransacao(1, item.status_transacao_local)} - VALOR: {item.valor} - DATA DE CRIACAO: {item.data_cadastro}" +
                                            $@" -- O PAGAMENTO HAVIA SIDO ACEITO PELO CAIXA COMO EFETUADO POREM O MESMO ENCONTRA-SE <<{item.status.ToUpper()}>>, OU SEJA, O PAGAMENTO NÃO FOI EFETIVADO!");
                                        continue;
                                }
                                // Reached only after a No to the approved-payment question. The
                                // payment stays approved at the service, and the row is closed
                                // locally.
                                UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - verificaLocalmenteTransacaoPix() - UUIDTransacaoPIX = " + item.transacao_uuid +
                                    $@" - Status = " + item.status_transacao_local + " -- Apos Fechamento Do Sistema - Cancelamento De Transacao Iniciado - Recusado Pelo Cliente");
                                AtualizaDataStatusPix(item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                                atualizaStatusTransacaoPix("F", item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                                UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - verificaLocalmenteTransacaoPix() - UUIDTransacaoPIX = " + item.transacao_uuid +
                                    $@" - Status = " + item.status_transacao_local + " -- Apos Fechamento Do Sistema - Cancelamento De Transacao Finalizado - Recusado Pelo Cliente");
                                continue;
                            }
                            else if (item.status_transacao_local == "P")
                            {
                                // Local status P is retried inside this loop. A failed refund asks
                                // the operator: Yes repeats the refund, No leaves the row as it
                                // was.
                                trataErro = true;
                                while (trataErro)
                                {
                                    try
                                    {
                                        UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - verificaLocalmenteTransacaoPix() - UUIDTransacaoPIX = " + item.transacao_uuid +
                                            $@" - Status = " + item.status_transacao_local + " -- Apos Fechamento Do Sistema - Cancelamento De Transacao Iniciado - Aprovado Pelo Cliente");

                                        response_tran_pix.uuid = item.transacao_uuid;
                                        response_tran_pix.nf_saida_id = item.nf_saida_id;
                                        EstornaPagamento(item.transacao_uuid);

                                        // The refresh and the local close run only after
                                        // EstornaPagamento returns, so a refund that failed and
                                        // was abandoned leaves the row at P.
                                        AtualizaDataStatusPix(item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                                        atualizaStatusTransacaoPix("F", item.transacao_uuid, ConfigFrenteCaixa.IdTerminal);
                                        UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - verificaLocalmenteTransacaoPix() - UUIDTransacaoPIX = " + item.transacao_uuid +
                                            $@" -  Apos Fechamento Do Sistema - Cancelamento De Transacao Finalizado - Aprovado Pelo Cliente");

                                        trataErro = false;
                                    }
                                    catch (Exception ex)
                                    {
                                        if (MessageBox.Show("Ocorreu um erro ao cancelar transação em andamento. \n\n" + ex.Message + " \n\nDeseja tentar novamente?", "ERRO", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                                        {
                                            trataErro = true;
                                            UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - verificaLocalmenteTransacaoPix() --<ERRO|Tentar == {trataErro}>-- Ex: {ex.Message}");
                                        }
                                        else
                                        {
                                            trataErro = false;
                                            UteisForms.ArquivoLog(LogPIX, $@"[PagamentoPixController] - verificaLocalmenteTransacaoPix() --<Catch|Tentar == {trataErro}>-- Ex: {ex.Message}");
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            UteisForms.ArquivoLog(LogPIX, $"[FrmTransacaoPIX] - verificaLocalmenteTransacaoPix() --<SEM CONEXAO COM A INTERNET>-- " +
                                $@"| UUID: {item.transacao_uuid} - STATUS LOCAL: {item.status_transacao_local} - STATUS REDE: {item.status} - VALOR: {item.valor}");
                        }
                    }
                    cnn.Close();
                }
            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLog(LogPIX, "[FrmTransacaoPIX] - verificaLocalmenteTransacaoPix() -- catch - " + ex.Message);
            }
        }

        /// <summary>
        /// Judges connectivity by one ICMP echo to a public host with a three-second timeout,
        /// returning true only for an IPStatus.Success reply. A timeout, an unresolved name or any
        /// exception from Send gives false.
        /// </summary>
        public static bool VerificarConexaoInternet()
        {
            try
            {
                using (System.Net.NetworkInformation.Ping p = new System.Net.NetworkInformation.Ping())
                {
                    System.Net.NetworkInformation.PingReply r;
                    r = p.Send("www.google.com", 3000);
                    if (r != null && r.Status == System.Net.NetworkInformation.IPStatus.Success)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the local status letter stored for the uuid, or an empty string when no row
        /// exists or the lookup fails. On failure, the error is logged with chamada as the caller
        /// label and shown in a message box.
        /// </summary>
        public static string verificaStatusTransacaoLocal (string uuidTransacaoPix, string chamada)
        {
            string statusTransacaoLocal = "";
            try
            {
                using (SqlConnection Conexao = new ConexaoSql().Open())
                {
                    TransacaoPixDAO transacaoPixDAO = new TransacaoPixDAO(Conexao);
                    TransacaoPix item = new TransacaoPix();
                    item.terminal_id = ConfigFrenteCaixa.IdTerminal;
                    item = transacaoPixDAO.LocalizarRegistro(uuidTransacaoPix);
                    if (item != null)
                    {
                        statusTransacaoLocal = item.status_transacao_local;
                    }
                    return statusTransacaoLocal;
                }
            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLog(LogPIX, " ERRO: verificaStatusTransacaoLocal() --<<" + chamada + ">>- " + ex.Message);
                MessageBox.Show("Erro: " + ex.Message, "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
            return "";
        }



        /// <summary>
        /// Texts each step writes for display: MensagemAPI holds a message, StatusAPI a short state
        /// such as "Aguardando", "Expirado" or "Finalizado".
        /// </summary>
        public static string MensagemAPI = "";
        /// <summary>
        /// Extra last line of the receipt; FinalizaPix sets it before printing and
        /// Comprovante_PrintPage draws it.
        /// </summary>
        public static string MensagemCupom = "";
        public static string StatusAPI = "";
        /// <summary>
        /// QR code of the last payment created by CriarPagamento, or an empty string when the
        /// response carried none.
        /// </summary>
        public static string QrCodeAPI = "";
        /// <summary>
        /// Deadline of the current wait, set by AguardaStatus; until then it holds the time the
        /// class was first used.
        /// </summary>
        public static DateTime TempoFinalQrGerado = DateTime.Now;
        /// <summary>
        /// Stop request for AguardaStatus: true ends its polling after the current iteration and
        /// leads to deletion or refund of the payment.
        /// </summary>
        public static bool criterioParadaExterna = false;

        /// <summary>
        /// Shared current transaction. Each status query replaces it (keeping nf_saida_id),
        /// getNumeroSerieNota adds the series and number, and the receipt and
        /// atualizaIdNotaTransacaoPix read it.
        /// </summary>
        public static  Response response_tran_pix = new Response();

        /// <summary>
        /// Log path fixed once at type initialization from the server date's text: its first ten
        /// characters with slashes removed, so a dd/MM/yyyy date becomes eight digits. That text
        /// must be at least ten characters long or Substring throws. A process left running keeps
        /// writing to the first day's file.
        /// </summary>
        private static string LogPIX = AppDomain.CurrentDomain.BaseDirectory + "\\log_PIX\\"
            + "LogPix_" + UteisForms.DataServidor().ToString().Substring(0, 10).Replace("/", "") + ".txt";

        private static string strPathFile = AppDomain.CurrentDomain.BaseDirectory + "\\Venda.txt";
    }
}
