/*
 * Tests of MercadappController against the Mercadapp API. Configura reseeds the catalogue and sets
 * the credential and stock-location statics. Loads are checked through the controller's log: a
 * test notes the log length before a run, reads only the text appended after it, and downloads the
 * CSV linked on each "Carga enviada" line. The tests cover a full weekly load followed by a delta,
 * login failure in the log, order import with pt-BR money strings and writing the ERP code back to
 * an order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Mercadapp.Controler;
using Newtonsoft.Json.Linq;
using POJOS;
using Xunit;

namespace INTEGRACOES.Tests
{
    public class Mercadapp
    {
        /// <summary>
        /// The controller writes to this file under the startup folder. Every run appends to it, so
        /// tests read from an offset rather than the whole file.
        /// </summary>
        static readonly string log = Application.StartupPath + @"\Mercadapp\Log_Mercadapp.txt";

        static void Configura(string senha = null)
        {
            Banco.Produtos();
            JToken mercadapp = Stubs.Dados["mercadapp"];
            ConfiguracaoSistema.client_id_mercadapp = (string)mercadapp["client_id"];
            ConfiguracaoSistema.user_name_mercadapp = (string)mercadapp["username"];
            // A passed senha replaces only the password, leaving client id and username valid.
            ConfiguracaoSistema.password_mercadapp = senha ?? (string)mercadapp["password"];
            // Only location 1 quantities are expected in the stock load; the row for location 2 in
            // the weekly test must not show.
            ConfiguracaoSistema.IdLocalEstoqueSaida = 1;
        }

        static long TamanhoLog()
        {
            // A missing log counts as length 0, so LogDesde then reads the whole file.
            return File.Exists(log) ? new FileInfo(log).Length : 0;
        }

        static string LogDesde(long inicio)
        {
            return File.ReadAllText(log, Encoding.UTF8).Substring((int)inicio);
        }

        /// <summary>
        /// As cargas enviadas desde "inicio": metodo do controller -> linhas do CSV que a Mercadapp recebeu
        /// </summary>
        static async Task<Dictionary<string, string[]>> CargasDesde(long inicio)
        {
            Dictionary<string, string[]> cargas = new Dictionary<string, string[]>();
            using (HttpClient http = new HttpClient())
            {
                // Group 1 is the bracketed controller method name and group 2 the URL after
                // "conferencia:". A later line for the same method overwrites the earlier entry in
                // the dictionary.
                foreach (Match linha in Regex.Matches(LogDesde(inicio), @"\[(\w+)\] <TRY> - Carga enviada .* conferencia: (\S+)"))
                {
                    string csv = await http.GetStringAsync(linha.Groups[2].Value);
                    // Lines are split on CR or LF, blanks are dropped and the rest sorted, so the
                    // comparisons do not depend on the order the server wrote them in.
                    cargas[linha.Groups[1].Value] = csv.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(l => l).ToArray();
                }
            }
            return cargas;
        }

        [Fact]
        public async Task Carga_semanal_envia_tudo_e_depois_so_o_alterado()
        {
            Configura();
            // Index 0 is Sunday, as in DayOfWeek, so the array maps today to its promotion column
            // name.
            string diaDeHoje = new[] { "domingo", "segunda", "terca", "quarta", "quinta", "sexta", "sabado" }[(int)DateTime.Now.DayOfWeek];
            string hoje = DateTime.Today.ToString("yyyy-MM-dd");
            // Product 4 is inactive. Product 1 gets a one-day promotion switched on only in
            // today's column, and product 2 a long promotion switched off today, so only product
            // 1's offer is expected.
            Banco.Executa("INSERT INTO produto (produto_id, ean_principal, nome_produto, inativo) VALUES (4, '07891000053508', 'CAFE 500G', 'S'); " +
                          "INSERT INTO produto_custo (produto_id, empresa_id, aliquota_ecf_id, tipo_piscofins_id, valor_venda) VALUES (4, 1, 1, 1, 15); " +
                          "INSERT INTO produto_estoque (produto_id, local_estoque_id, quantidade) VALUES (1, 1, 10), (2, 1, 3.5), (3, 1, 0), (1, 2, 99); " +
                          "INSERT INTO produto_promocao (produto_id, empresa_id, valor_promocao, data_inicio, data_fim, domingo, segunda, terca, quarta, quinta, sexta, sabado) VALUES " +
                          $"(1, 1, 3.99, '{hoje}', '{hoje}', 'N', 'N', 'N', 'N', 'N', 'N', 'N'), (2, 1, 7.49, '2026-01-01', '2099-12-31', 'S', 'S', 'S', 'S', 'S', 'S', 'S'); " +
                          $"UPDATE produto_promocao SET {diaDeHoje} = 'S' WHERE produto_id = 1; UPDATE produto_promocao SET {diaDeHoje} = 'N' WHERE produto_id = 2");
            long inicio = TamanhoLog();

            // Load type 3 is expected to send stock, prices, products, offers and inactive EANs.
            // It should also clear every enviar_mercadapp flag and store one stock snapshot per
            // active product.
            await new MercadappController().EnviarDadosMercadappAsync(3);

            var cargas = await CargasDesde(inicio);
            // Quantities go out with four decimals and prices with two: 3.5 becomes 3.5000 and 9.5
            // becomes 9.50.
            Assert.Equal(new[] { "07891000100103,10.0000", "07894900011517,3.5000", "07896004000855,0.0000" }, cargas["enviarCSV_Estoque"]);
            Assert.Equal(new[] { "07891000100103,4.99,1", "07894900011517,9.50,2", "07896004000855,27.90,3" }, cargas["enviarCSV_Precos"]);
            Assert.Equal(new[] { "07891000100103,LEITE INTEGRAL 1L", "07894900011517,REFRIGERANTE COLA 2L", "07896004000855,ARROZ BRANCO 5KG" }, cargas["enviarCSV_CriacaoDeProdutos"]);
            Assert.Equal(new[] { $"07891000100103,3.99,{hoje},{hoje}" }, cargas["enviarCSV_Ofertas"]);
            Assert.Equal(new[] { "07891000053508" }, cargas["enviarCSV_produtosInativos"]);
            Assert.Equal(0, Convert.ToInt32(Banco.Valor("SELECT COUNT(*) FROM produto_custo WHERE enviar_mercadapp = 'S'")));
            Assert.Equal(0, Convert.ToInt32(Banco.Valor("SELECT COUNT(*) FROM produto_promocao WHERE enviar_mercadapp = 'S'")));
            Assert.Equal(3, Convert.ToInt32(Banco.Valor("SELECT COUNT(*) FROM produto_estoque_snapshot_mercadapp")));

            // Before the second run only two things change: product 1's stock goes from 10 to 8,
            // and product 2 gets a new price flagged 'S'.
            Banco.Executa("UPDATE produto_estoque SET quantidade = 8 WHERE produto_id = 1 AND local_estoque_id = 1; " +
                          "UPDATE produto_custo SET valor_venda = 10.99, enviar_mercadapp = 'S' WHERE produto_id = 2");
            inicio = TamanhoLog();

            // Load type 1 is expected to send only stock that differs from the snapshot and prices
            // flagged for sending. The key check shows that no other load went out.
            await new MercadappController().EnviarDadosMercadappAsync(1);

            cargas = await CargasDesde(inicio);
            Assert.Equal(new[] { "07891000100103,8.0000" }, cargas["enviarCSV_Estoque"]);
            Assert.Equal(new[] { "07894900011517,10.99,2" }, cargas["enviarCSV_Precos"]);
            Assert.Equal(new[] { "enviarCSV_Estoque", "enviarCSV_Precos" }, cargas.Keys.OrderBy(k => k));
        }

        [Fact]
        public async Task Senha_errada_vai_para_o_log_como_erro()
        {
            Configura("senha-errada");
            long inicio = TamanhoLog();

            await new MercadappController().EnviarDadosMercadappAsync(3);

            // A login failure is not thrown to the caller; it is logged with load type 3 and the
            // server's error body.
            Assert.Contains("<CATCH> - Erro ao enviar carga do tipo 3! Erro: {\"error\": \"invalid_grant\"", LogDesde(inicio));
        }

        [Fact]
        public async Task Busca_pedidos_com_valores_em_pt_BR()
        {
            Configura();

            // BuscarPedidos fills the static list that the next lines read. Money fields are
            // expected as pt-BR strings, such as 1.234,50 for 1234.50.
            await MercadappController.BuscarPedidos();

            var pedidos = MercadappController.mercadappApiPostOrdersResponseList;
            Assert.Equal(new long[] { 501, 502 }, pedidos.Select(p => p.id));
            Assert.Equal("1.234,50", pedidos[0].subtotal);
            Assert.Equal("10,00", pedidos[0].delivery_tax);
            Assert.Equal("2,50", pedidos[1].total_discounts);
            Assert.Equal("PICKUP", pedidos[1].delivery_type);
        }

        [Fact]
        public async Task Envia_numero_do_orcamento_do_pedido_escolhido()
        {
            Configura();
            await MercadappController.BuscarPedidos();
            // EnviarOrcamento works on the static mercadappPedido, so the second order is chosen
            // first.
            MercadappController.mercadappPedido = MercadappController.mercadappApiPostOrdersResponseList[1];

            await MercadappController.EnviarOrcamento("98765");

            using (HttpClient http = new HttpClient { BaseAddress = new Uri("https://www.merconnect.com.br") })
            {
                JToken mercadapp = Stubs.Dados["mercadapp"];
                // The test logs in on its own with the password grant, so the orders are read back
                // without going through the controller.
                var login = new { grant_type = "password", client_id = (string)mercadapp["client_id"], username = (string)mercadapp["username"], password = (string)mercadapp["password"] };
                var token = JObject.Parse(await (await http.PostAsync("/oauth/token", new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(login), Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync());
                http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", (string)token["access_token"]);
                var pedidos = JObject.Parse(await http.GetStringAsync("/apicli/v2/orders"))["orders"].Select(o => o["order"]).ToList();
                // Only the chosen order is expected to carry code_erp; the other has none.
                Assert.Equal("98765", (string)pedidos.Single(p => (long)p["id"] == 502)["code_erp"]);
                Assert.Null(pedidos.Single(p => (long)p["id"] == 501)["code_erp"]);
            }
        }
    }
}
