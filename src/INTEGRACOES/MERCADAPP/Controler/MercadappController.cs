/*
 * Builds CSV files from the local database and uploads them to the Mercadapp API, and also fetches
 * orders from it and sends budget numbers back. EnviarDadosMercadappAsync is the entry point for
 * catalogue loads: it starts the stock, price and offer uploads together, plus the
 * inactive-products and product-creation uploads when the load type is 3, and waits for all of
 * them. Each upload follows the same path: log in with credentials from ConfiguracaoSistema, query
 * products, rewrite one CSV under pastaRaiz, post it, then on some responses reset local flags or
 * snapshots. The log file is shared by every method, while each upload writes its own CSV name.
 * The static members hold fetched orders for other callers.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using DAO;
using DB;
using MERCADAPP;
using POJOS;
using UTEIS;

namespace Mercadapp.Controler
{
    public class MercadappController
    {
        /// <summary>
        /// Root folder for every generated CSV; each upload method recreates it before writing so
        /// the paths below it are valid.
        /// </summary>
        private string pastaRaiz = Application.StartupPath + @"\Mercadapp";
        /// <summary>
        /// Log file path used by instance methods; the static copy below points at the same file so
        /// the static methods can log without an instance.
        /// </summary>
        string ArquivoMensagemMercadapp = Application.StartupPath + @"\Mercadapp\Log_Mercadapp.txt";
        private static string ArquivoMensagemMercadappStatic = Application.StartupPath + @"\Mercadapp\Log_Mercadapp.txt";
        /// <summary>
        /// Replaced with a new empty list at the start of each BuscarPedidos call and then filled,
        /// so readers only see orders from the most recent fetch.
        /// </summary>
        public static List<MercadappApiOrderData> mercadappApiPostOrdersResponseList = new List<MercadappApiOrderData>();
        public static MercadappApiOrderData mercadappPedido = new MercadappApiOrderData();

        public MercadappController()
        {

        }

        /// <summary>
        /// Runs the upload tasks concurrently on a fresh controller and logs the total time.
        /// Because Task.WhenAll waits for every task before rethrowing, a failing upload does not
        /// cancel the others. The first failure is then logged here, after the failing method has
        /// already logged and rethrown it.
        /// </summary>
        public async Task EnviarDadosMercadappAsync(int _tipo)
        {
            try
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                MercadappController mercadappController = new MercadappController();
                List<Task> taskList = new List<Task>();

                // Type 3 adds the inactive-products and product-creation loads; any other value
                // runs only stock, prices and offers, with "N" passed as the inactive filter.
                if (_tipo == 3)
                {
                    taskList.Add(mercadappController.enviarCSV_produtosInativos(_tipo));
                    taskList.Add(mercadappController.enviarCSV_CriacaoDeProdutos(_tipo));
                }
                taskList.Add(mercadappController.enviarCSV_Estoque(_tipo, "N"));
                taskList.Add(mercadappController.enviarCSV_Precos(_tipo, "N"));
                taskList.Add(mercadappController.enviarCSV_Ofertas(_tipo));

                await Task.WhenAll(taskList);

                stopWatch.Stop();
                // Elapsed time in seconds with fractional part, for example 2345 ms gives 2.345,
                // formatted with the current culture.
                string durationInSeconds = (stopWatch.ElapsedMilliseconds / 1000.0).ToString();

                UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, $"<TRY> - VERIFICACAO DE CARGAS DO TIPO {_tipo} FOI REALIZADO EM {durationInSeconds} SEG!", nameof(EnviarDadosMercadappAsync));

            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, $"<CATCH> - Erro ao enviar carga do tipo {_tipo}! Erro: {ex.Message}", nameof(EnviarDadosMercadappAsync));
            }
        }

        /// <summary>
        /// Atualiza a tabela de configuracao com a ultima carga realizada
        /// </summary>
        /// <param name="dateTime"></param>
        public void AtualizaUltimaCargaMercadapp(DateTime dateTime)
        {
            // In a custom format string, '/' and ':' are replaced by the current culture's date
            // and time separators, so this text depends on that culture.
            string ultimaCarga = dateTime.ToString("dd/MM/yyyy HH:mm:ss");
            try
            {
                using (SqlConnection conexao = new ConexaoSql().Open())
                {
                    ConfiguracaoSistemaDAO configDAO = new ConfiguracaoSistemaDAO(conexao);
                    ConfiguracaoSistema config = new ConfiguracaoSistema();

                    config.ValorParametro = ultimaCarga;
                    config.Parametro = "ultima_carga_semanal_mercadapp";
                    config.IdEmpresa = UteisEmpresa.IdEmpresa;

                    // The static cache below is set only after Atualizar returns, so a failed
                    // database update leaves the in-memory value unchanged and just writes a log
                    // entry.
                    configDAO.Atualizar(config);
                    ConfiguracaoSistema.ultima_carga_semanal_mercadapp = ultimaCarga;
                    UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, "<TRY> - Carga atualizada! Data e Hora da Ultima Carga Semanal: " + ConfiguracaoSistema.ultima_carga_semanal_mercadapp, nameof(AtualizaUltimaCargaMercadapp));
                }
            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, "<CATCH> - Erro ao atualizar a data e hora da ultima carga! Erro: " + ex.Message, nameof(AtualizaUltimaCargaMercadapp));
            }
        }

        /// <summary>
        /// Busca a ultima carga semanl realizada e armazena em uma variavel statica
        /// </summary>
        public void LocalizarUltimaCargaMercadapp()
        {
            try
            {
                using (SqlConnection conexao = new ConexaoSql().Open())
                {
                    ConfiguracaoSistemaDAO configDAO = new ConfiguracaoSistemaDAO(conexao);
                    // Loads the stored value into the static cache. If LocalizarRegistro yields
                    // null, reading ValorParametro throws, the catch logs it, and the cache keeps
                    // its previous value.
                    ConfiguracaoSistema.ultima_carga_semanal_mercadapp = configDAO.LocalizarRegistro("ultima_carga_semanal_mercadapp", UteisEmpresa.IdEmpresa).ValorParametro;
                }
            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, "<CATCH> - Erro ao Localizar a data e hora da ultima carga! Erro: " + ex.Message, nameof(LocalizarUltimaCargaMercadapp));
            }
        }

       
        /// <summary>
        /// Uploads the list of EANs that should be marked as no longer sold. The method does
        /// nothing unless the type is 3. Errors are logged and rethrown so the caller's
        /// Task.WhenAll sees them.
        /// </summary>
        public async Task enviarCSV_produtosInativos(int _tipo)
        {
            if(_tipo == 3)
            {
                try
                {
                    MercadappClient mercadapp = new MercadappClient(ConfiguracaoSistema.client_id_mercadapp,
                                                                    ConfiguracaoSistema.user_name_mercadapp,
                                                                    ConfiguracaoSistema.password_mercadapp);

                    // The login result is not examined here; a failed login surfaces only if the
                    // later upload throws.
                    await mercadapp.LoginAsync();

                    string path = pastaRaiz + @"\csv_set_no_longer_sold.csv";

                    UteisForms.CriarPasta(pastaRaiz);

                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                   
                    using (SqlConnection conexao = new ConexaoSql().Open())
                    {
                        // Passes "S" as the third filter, where product creation passes "N".
                        List<Produto> produtos = new ProdutoDAO(conexao).BuscaProdutos(_tipo, UteisEmpresa.IdEmpresa, "S");

                        // The previous file is removed first because GerarTXT is called once per
                        // line; otherwise old lines would remain ahead of the new ones.
                        UteisForms.ApagaArquivo(path);

                        foreach (Produto produto in produtos)
                        {
                            // One column per line; a product with a null EAN produces an empty
                            // line rather than an exception.
                            string linha = (produto.ean_principal ?? "");
                            UteisForms.GerarTXT(path, linha);
                        }
                    }

                    // The upload is skipped when no file exists at this point, which covers a
                    // query that returned no products after the old file was removed.
                    if (UteisForms.ExisteArquivo(path))
                    {
                        MercadappApiBatchesResponse rs = await mercadapp.stock.CsvProductsInativos(path);

                        // The stopwatch stops only after the upload, so the logged time includes
                        // login, query, file writing and upload.
                        stopWatch.Stop();
                        string durationInSeconds = (stopWatch.ElapsedMilliseconds / 1000.0).ToString();


                        UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, "<TRY> - Carga enviada com sucesso em " + durationInSeconds + " seg! Link para conferencia: " + rs.attachment.url, nameof(enviarCSV_produtosInativos));
                    }

                }
                catch (Exception ex)
                {
                    UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, "<CATCH> - Erro ao enviar carga! Erro: " + ex.Message, nameof(enviarCSV_produtosInativos));
                    throw;
                }
            }
          
        }

        /// <summary>
        /// Uploads EAN and product name pairs for product creation, always run with type 3 from
        /// EnviarDadosMercadappAsync. Unlike the other uploads, it has no type guard of its own.
        /// </summary>
        public async Task enviarCSV_CriacaoDeProdutos(int _tipo)
        {
            try
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                MercadappClient mercadapp = new MercadappClient(ConfiguracaoSistema.client_id_mercadapp,
                                                                ConfiguracaoSistema.user_name_mercadapp,
                                                                ConfiguracaoSistema.password_mercadapp);

                await mercadapp.LoginAsync();

                string path = pastaRaiz + @"\csv_create_products.csv";

                UteisForms.CriarPasta(pastaRaiz);

                using (SqlConnection conexao = new ConexaoSql().Open())
                {
                    List<Produto> produtos = new ProdutoDAO(conexao).BuscaProdutos(_tipo, UteisEmpresa.IdEmpresa, "N");

                    UteisForms.ApagaArquivo(path);

                    foreach (Produto produto in produtos)
                    {
                        // Two comma-separated columns, EAN then name, with no quoting applied to
                        // either value.
                        string linha = produto.ean_principal + "," + produto.nome_produto;
                        UteisForms.GerarTXT(path, linha);
                    }
                }

                // Timing stops before the upload here, so the logged duration covers login and
                // file generation but not the API call.
                stopWatch.Stop();
                string durationInSeconds = (stopWatch.ElapsedMilliseconds / 1000.0).ToString();

                if (UteisForms.ExisteArquivo(path))
                {
                    MercadappApiBatchesResponse rs = await mercadapp.stock.CsvCreateProducts(path);

                    UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, "<TRY> - Carga enviada com sucesso em " + durationInSeconds + " seg! Link para conferencia: " + rs.attachment.url, nameof(enviarCSV_CriacaoDeProdutos));
                }
            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, "<CATCH> - Erro ao enviar carga! Erro: " + ex.Message, nameof(enviarCSV_CriacaoDeProdutos));
                // Failures are logged and rethrown to the caller.
                throw ex;
            }

        }

        /// <summary>
        /// Uploads EAN, sale price and product id for products selected by type and the inactive
        /// filter. When the API response has success false, it resets the price flag to "N" and
        /// logs the response link. Any other response is logged in full as an alert.
        /// </summary>
        public async Task enviarCSV_Precos(int _tipo, string inativo)
        {
            try
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                MercadappClient mercadapp = new MercadappClient(ConfiguracaoSistema.client_id_mercadapp,
                                                        ConfiguracaoSistema.user_name_mercadapp,
                                                        ConfiguracaoSistema.password_mercadapp);

                await mercadapp.LoginAsync();

                string path = pastaRaiz + @"\csv_price.csv";

                UteisForms.CriarPasta(pastaRaiz);

                using (SqlConnection conexao = new ConexaoSql().Open())
                {
                    List<Produto> produtos = new ProdutoDAO(conexao).BuscaPrecosProdutos(_tipo, UteisEmpresa.IdEmpresa, inativo);

                    UteisForms.ApagaArquivo(path);

                    foreach (Produto produto in produtos)
                    {
                        // Prices use the invariant culture so the decimal separator is always a
                        // dot, for example 12.9 becomes "12.90" and a line reads
                        // "7890000000000,12.90,15".
                        string linha = $"{produto.ean_principal},{produto.valor_venda.ToString("0.00", CultureInfo.InvariantCulture)},{produto.produto_id}";
                        UteisForms.GerarTXT(path, linha);
                    }
                }

                if (UteisForms.ExisteArquivo(path))
                {

                    MercadappApiBatchesResponse rs = await mercadapp.stock.CsvPrice(path);
                    // Only a response with success equal to false runs the flag reset and the link
                    // log. Any other value goes to the alert branch, which serializes the whole
                    // response instead.
                    if (rs.success == false)
                    {
                        using (SqlConnection conexao = new ConexaoSql().Open())
                        {
                            // AtualizaFlagPrecoMercadapp gets a new connection because the one
                            // used for the query was already disposed when its using block ended.
                            new ProdutoDAO(conexao).AtualizaFlagPrecoMercadapp("N");
                        }

                        stopWatch.Stop();
                        string durationInSeconds = (stopWatch.ElapsedMilliseconds / 1000.0).ToString();

                        UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, "<TRY> - Carga enviada com sucesso em " + durationInSeconds + " seg! Link para conferencia: " + rs.attachment.url, nameof(enviarCSV_Precos));
                    }
                    else
                    {
                        UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, "<TRY> - Carga com alerta! Resposta: " + Newtonsoft.Json.JsonConvert.SerializeObject(rs), nameof(enviarCSV_Precos));
                    }
                }
            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, "<CATCH> - Erro ao enviar carga! Erro: " + ex.Message, nameof(enviarCSV_Precos));
                throw;
            }
        }

        /// <summary>
        /// Uploads stock quantities from the output stock location set in
        /// ConfiguracaoSistema.IdLocalEstoqueSaida. It is the only upload that checks the login
        /// result. When the API response has success false, it rebuilds the local stock snapshot
        /// table.
        /// </summary>
        public async Task enviarCSV_Estoque(int _tipo, string inativo)
        {
            try
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                MercadappClient mercadapp = new MercadappClient(ConfiguracaoSistema.client_id_mercadapp,
                                                        ConfiguracaoSistema.user_name_mercadapp,
                                                        ConfiguracaoSistema.password_mercadapp);

                var responseLogin = await mercadapp.LoginAsync();

                // With a failed login, nothing is written, sent or logged, and the method returns
                // normally.
                if (responseLogin == true)
                {
                    string path = pastaRaiz + @"\csv_stock.csv";

                    UteisForms.CriarPasta(pastaRaiz);
                    // Declared outside the using block because the count check after it decides
                    // whether to upload.
                    List<Mercadapp_csv_stock> produtos = null;

                    using (SqlConnection conexao = new ConexaoSql().Open())
                    {
                        produtos = new ProdutoEstoqueDAO(conexao).BuscaEstoqueProdutos(_tipo, inativo, ConfiguracaoSistema.IdLocalEstoqueSaida);

                        UteisForms.ApagaArquivo(path);

                        foreach (Mercadapp_csv_stock produto in produtos)
                        {
                            // Quantities keep four decimals with a dot separator, for example 3.5
                            // becomes "3.5000".
                            string linha = $"{produto.ean_principal},{produto.Quantidade.ToString("0.0000", CultureInfo.InvariantCulture)}";
                            UteisForms.GerarTXT(path, linha);
                        }
                    }

                    // Decides by the number of rows returned rather than by file existence, so an
                    // empty result sends nothing even if a file is present.
                    if (produtos.Count > 0)
                    {
                        MercadappApiBatchesResponse rs = await mercadapp.stock.CsvStock(path);

                        if (rs.success == false)
                        {
                            // The snapshot is deleted before it is reinserted, each step on its
                            // own connection. If the insert fails, the table stays empty, and the
                            // exception is logged and rethrown.
                            using (SqlConnection conexao = new ConexaoSql().Open())
                            {
                                new ProdutoEstoqueDAO(conexao).DeletarProdutoEstoqueSnapshotMercadapp();
                            }

                            using (SqlConnection conexao = new ConexaoSql().Open())
                            {
                                // The insert receives the same inactive filter and stock location
                                // used to build the CSV, so the snapshot matches what was
                                // uploaded.
                                new ProdutoEstoqueDAO(conexao).InserirProdutoEstoqueSnapshotMercadapp(inativo, ConfiguracaoSistema.IdLocalEstoqueSaida);
                            }

                            stopWatch.Stop();
                            string durationInSeconds = (stopWatch.ElapsedMilliseconds / 1000.0).ToString();

                            UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, "<TRY> - Carga enviada com sucesso em " + durationInSeconds + " seg! Link para conferencia: " + rs.attachment.url, nameof(enviarCSV_Estoque));
                        }
                        else
                        {
                            UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, "<TRY> - Carga com alerta! Resposta: " + Newtonsoft.Json.JsonConvert.SerializeObject(rs), nameof(enviarCSV_Estoque));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, "<CATCH> - Erro ao enviar carga! Erro: " + ex.Message, nameof(enviarCSV_Estoque));
                throw;
            }
        }

        /// <summary>
        /// Uploads today's promotion prices as a one-day offer schedule. Products are selected by
        /// the Portuguese name of the current weekday. The response handling is the same as for
        /// prices, but it resets the offer flag on ProdutoPromocaoDAO.
        /// </summary>
        public async Task enviarCSV_Ofertas(int _tipo)
        {
            try
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                MercadappClient mercadapp = new MercadappClient(ConfiguracaoSistema.client_id_mercadapp,
                                                        ConfiguracaoSistema.user_name_mercadapp,
                                                        ConfiguracaoSistema.password_mercadapp);   
                
                await mercadapp.LoginAsync();

                string path = pastaRaiz + @"\csv_offer_schedule.csv";

                UteisForms.CriarPasta(pastaRaiz);

                // The pt-BR day name is normalised for the query: for Monday, "segunda-feira"
                // becomes "segunda", and Tuesday's "terça-feira" becomes "terca". Other accents,
                // such as the one in "sábado", are left unchanged.
                string diaSemana = new CultureInfo("pt-BR").DateTimeFormat.GetDayName(DateTime.Now.DayOfWeek);
                diaSemana = diaSemana.Replace("-feira","").Replace("ç","c");

                using (SqlConnection conexao = new ConexaoSql().Open())
                {
                    List<Produto> produtos = new ProdutoDAO(conexao).BuscaProdutosEmPromocoesAtivasNoDia(_tipo, UteisEmpresa.IdEmpresa, diaSemana);

                    UteisForms.ApagaArquivo(path);

                    foreach (Produto produto in produtos)
                    {
                        // Each line is EAN, promotion price with two dot-decimals, then today's
                        // date in yyyy-MM-dd form twice, as both the start and the end of the
                        // offer. DateTime.Now is read again for each line.
                        string linha = $"{produto.ean_principal},{produto.valor_venda.ToString("0.00", CultureInfo.InvariantCulture)},{DateTime.Now.ToString("yyyy-MM-dd")},{DateTime.Now.ToString("yyyy-MM-dd")}";
                        UteisForms.GerarTXT(path, linha);
                    }
                }

                if (UteisForms.ExisteArquivo(path))
                {
                    MercadappApiBatchesResponse rs = await mercadapp.stock.CsvOfferSchedule(path);
                    // As with prices, only a response with success false resets the offer flag and
                    // logs the link; anything else is logged in full as an alert.
                    if (rs.success == false)
                    {
                        using (SqlConnection conexao = new ConexaoSql().Open())
                        {
                            new ProdutoPromocaoDAO(conexao).AtualizaFlagOfertaMercadapp("N");
                        }

                        stopWatch.Stop();
                        string durationInSeconds = (stopWatch.ElapsedMilliseconds / 1000.0).ToString();

                        UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, "<TRY> - Carga enviada com sucesso em " + durationInSeconds + " seg! Link para conferencia: " + rs.attachment.url, nameof(enviarCSV_Ofertas));
                    }
                    else
                    {
                        UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, "<TRY> - Carga com alerta! Resposta: " + Newtonsoft.Json.JsonConvert.SerializeObject(rs), nameof(enviarCSV_Ofertas));
                    }
                }

            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLogAuto(ArquivoMensagemMercadapp, "<CATCH> - Erro ao enviar carga! Erro: " + ex.Message, nameof(enviarCSV_Ofertas));
                throw;
            }
        }

        /// <summary>
        /// Buscar todos os pedidos disponiveis na Mercadapp
        /// </summary>
        public static async Task BuscarPedidos()
        {
            try
            {
                // The list is reset before any network call. If a later step throws, the list
                // holds only the orders converted before the failure.
                mercadappApiPostOrdersResponseList = new List<MercadappApiOrderData>();

                MercadappClient mercadapp = new MercadappClient(ConfiguracaoSistema.client_id_mercadapp,
                                                        ConfiguracaoSistema.user_name_mercadapp,
                                                        ConfiguracaoSistema.password_mercadapp);

                await mercadapp.LoginAsync();

                var response = await mercadapp.order.FetchAsync();
                // Serializing the fetch result and deserializing it again converts whatever
                // FetchAsync returns into the typed MercadappApiPostOrdersResponse.
                MercadappApiPostOrdersResponse mercappFetch = Newtonsoft.Json.JsonConvert.DeserializeObject<MercadappApiPostOrdersResponse>(Newtonsoft.Json.JsonConvert.SerializeObject(response));

                // orders is a sequence of dictionaries; only their values, the orders, are used,
                // and the keys are ignored.
                foreach (Dictionary<string, MercadappApiOrderData> data in mercappFetch.orders)
                {
                    foreach (MercadappApiOrderData order in data.Values)
                    {
                        // Each monetary field arrives as dot-decimal text. The dot is swapped for
                        // a comma and the text is parsed with the current culture, which assumes a
                        // comma decimal separator. It is then re-formatted with thousands
                        // grouping: "1234.5" becomes "1234,5" and, under pt-BR, shows as
                        // "1.234,50". A null field makes Replace throw, which aborts the whole
                        // fetch.
                        order.subtotal = Convert.ToDouble(order.subtotal.Replace('.', ',')).ToString("###,##0.00");
                        order.total_price = Convert.ToDouble(order.total_price.Replace('.', ',')).ToString("###,##0.00");
                        order.pdv_subtotal_with_unitary_price_and_amount = Convert.ToDouble(order.pdv_subtotal_with_unitary_price_and_amount.Replace('.', ',')).ToString("###,##0.00");
                        order.total_price_using_new_subtotal = Convert.ToDouble(order.total_price_using_new_subtotal.Replace('.', ',')).ToString("###,##0.00");
                        order.total_discounts = Convert.ToDouble(order.total_discounts.Replace('.', ',')).ToString("###,##0.00");
                        order.order_total_difference = Convert.ToDouble(order.order_total_difference.Replace('.', ',')).ToString("###,##0.00");
                        order.delivery_tax = Convert.ToDouble(order.delivery_tax.Replace('.', ',')).ToString("###,##0.00");
                        order.service_tax = Convert.ToDouble(order.service_tax.Replace('.', ',')).ToString("###,##0.00");
                        order.total_taxes = Convert.ToDouble(order.total_taxes.Replace('.', ',')).ToString("###,##0.00");
                        // Delivery type is normalised to upper case with invariant rules so later
                        // comparisons do not depend on culture or casing.
                        order.delivery_type = order.delivery_type.ToUpperInvariant();

                        mercadappApiPostOrdersResponseList.Add(order);
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLogAuto(ArquivoMensagemMercadappStatic, "<CATCH> - Erro ao receber carga! Erro: " + ex.Message, nameof(BuscarPedidos));
                // The error is logged and rethrown so the caller can report the failed fetch.
                throw ex;
            }
        }

        /// <summary>
        /// Envia o numero do orçamento para integração com a Mercadapp
        /// </summary>
        public static async Task EnviarOrcamento(string numeroOrcamento)
        {
            // Logs in, sends the budget number through the order API, and logs the elapsed time.
            // Failures are logged to the shared file and rethrown.
            try
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                MercadappClient mercadapp = new MercadappClient(ConfiguracaoSistema.client_id_mercadapp,
                                                        ConfiguracaoSistema.user_name_mercadapp,
                                                        ConfiguracaoSistema.password_mercadapp);

                await mercadapp.LoginAsync();

                await mercadapp.order.EnviarNumeroOrcamento(numeroOrcamento);

                stopWatch.Stop();
                string durationInSeconds = (stopWatch.ElapsedMilliseconds / 1000.0).ToString();

                UteisForms.ArquivoLogAuto(ArquivoMensagemMercadappStatic, "<TRY> - Orcamento N: " + numeroOrcamento + " enviado com sucesso em " + durationInSeconds + " seg!", nameof(EnviarOrcamento));
                return;
            }
            catch (Exception ex)
            {
                UteisForms.ArquivoLogAuto(ArquivoMensagemMercadappStatic, "<CATCH> - Erro ao receber carga! Erro: " + ex.Message, nameof(EnviarOrcamento));
                throw;
            }
        }
    }
}
