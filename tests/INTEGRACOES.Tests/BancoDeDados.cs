/*
 * Integration tests that run the DAO, controller and Bll code against the real database and check
 * the rows it leaves. Each test reseeds the catalogue with Banco.Produtos first, because the
 * tables and the static configuration outlive a single test. They cover the PIX transaction row
 * lifecycle, the stored last Mercadapp load, the iMendes status filters, the weekday promotion
 * lookup and how a rejected SQL command surfaces.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using DAO;
using DB;
using INTEGRACOES.iMendes.Bll;
using INTEGRACOES.iMendes.Controller;
using Mercadapp.Controler;
using PixGateway.Controller;
using PixGateway.Entity;
using POJOS;
using Xunit;

namespace INTEGRACOES.Tests
{
    public class BancoDeDados
    {
        [Fact]
        public void Transacao_pix_guardada_no_banco()
        {
            Banco.Produtos();
            // Note 55 with series '2' and number 1234 is what getNumeroSerieNota reads back at the
            // end.
            Banco.Executa("DELETE FROM transacao_pix; DELETE FROM nf_saida; INSERT INTO nf_saida (nf_saida_id, serie, numero_nota) VALUES (55, '2', 1234)");

            // A 'Pendente' response is expected to be stored with status 'P' and local status 'T'.
            // After the lookup, ConfigFrenteCaixa.UuidTransacaoPix holds the uuid.
            PagamentoPixController.insereTransacao(new Response { uuid = "uuid-banco", status = "Pendente", transaction_amount = 10.5m, integradora = "Rede ShiPay" });
            Assert.Equal("T", PagamentoPixController.verificaStatusTransacaoLocal("uuid-banco", "teste"));
            Assert.Equal("uuid-banco", ConfigFrenteCaixa.UuidTransacaoPix);
            Assert.Equal(10.5m, Convert.ToDecimal(Banco.Valor("SELECT valor FROM transacao_pix WHERE transacao_uuid = 'uuid-banco'")));
            Assert.Equal("P", Banco.Valor("SELECT status FROM transacao_pix WHERE transacao_uuid = 'uuid-banco'"));

            // The update with terminal 8 leaves the local status at 'T', while terminal 7 from
            // Produtos changes it to 'A', so an update is expected to match the terminal as well
            // as the uuid.
            PagamentoPixController.atualizaStatusTransacaoPix("A", "uuid-banco", 8);
            Assert.Equal("T", PagamentoPixController.verificaStatusTransacaoLocal("uuid-banco", "outro terminal"));
            PagamentoPixController.atualizaStatusTransacaoPix("A", "uuid-banco", 7);
            Assert.Equal("A", PagamentoPixController.verificaStatusTransacaoLocal("uuid-banco", "teste"));
            // An unknown uuid yields an empty string rather than an exception.
            Assert.Equal("", PagamentoPixController.verificaStatusTransacaoLocal("nao-existe", "teste"));

            // atualizaIdNotaTransacaoPix takes the note id from the static response_tran_pix, so
            // that object is set first.
            PagamentoPixController.response_tran_pix = new Response { nf_saida_id = 55 };
            PagamentoPixController.atualizaIdNotaTransacaoPix("uuid-banco", 7);
            Assert.Equal(55, Convert.ToInt32(Banco.Valor("SELECT nf_saida_id FROM transacao_pix WHERE transacao_uuid = 'uuid-banco'")));

            // Note 55 fills serie '2' and nf_saida_numero '1234'. Note 56 has no row, and the test
            // expects serie 'X' for it.
            PagamentoPixController.getNumeroSerieNota();
            Assert.Equal("2", PagamentoPixController.response_tran_pix.serie);
            Assert.Equal("1234", PagamentoPixController.response_tran_pix.nf_saida_numero);
            PagamentoPixController.response_tran_pix.nf_saida_id = 56;
            PagamentoPixController.getNumeroSerieNota();
            Assert.Equal("X", PagamentoPixController.response_tran_pix.serie);
        }

        [Fact]
        public void Ultima_carga_semanal_mercadapp_lembrada()
        {
            Banco.Produtos();
            Banco.Executa("DELETE FROM configuracao_sistema");
            MercadappController controller = new MercadappController();

            // The two saves are followed by a reload. The stored value is expected to be the later
            // timestamp in dd/MM/yyyy HH:mm:ss form, and the count of 1 shows that the second save
            // replaces the first row.
            controller.AtualizaUltimaCargaMercadapp(new DateTime(2026, 12, 1, 8, 30, 0));
            controller.AtualizaUltimaCargaMercadapp(new DateTime(2026, 12, 8, 9, 15, 0));
            // Clearing the static first proves that LocalizarUltimaCargaMercadapp reads the value
            // back from configuracao_sistema.
            ConfiguracaoSistema.ultima_carga_semanal_mercadapp = "";
            controller.LocalizarUltimaCargaMercadapp();

            Assert.Equal("08/12/2026 09:15:00", ConfiguracaoSistema.ultima_carga_semanal_mercadapp);
            Assert.Equal(1, Convert.ToInt32(Banco.Valor("SELECT COUNT(*) FROM configuracao_sistema")));
        }

        [Fact]
        public void Pendentes_e_nao_enviados_seguem_imendes_status()
        {
            Banco.Produtos();
            // Product 4 is inactive with status 'N'; it is not expected in any of the lists below.
            Banco.Executa("INSERT INTO produto (produto_id, ean_principal, nome_produto, inativo, imendes_status) VALUES (4, '07891000053508', 'CAFE 500G', 'S', 'N'); " +
                          "INSERT INTO produto_custo (produto_id, empresa_id, aliquota_ecf_id, tipo_piscofins_id, valor_venda) VALUES (4, 1, 1, 1, 15)");
            iMendesController controller = new iMendesController();

            // Pending means status NULL or 'P' (products 1 and 2), and not sent means NULL only
            // (product 1). CabecalhoEnvioProdutos(false) lists all three active products. The EANs
            // are sorted before comparing, so row order does not matter.
            var pendentes = controller.ListaProdutosPendentes(true).Cast<AppDashProdutoTributacao>().ToList();
            Assert.Equal(new[] { "07891000100103", "07894900011517" }, pendentes.Select(p => p.ean_principal).OrderBy(e => e));
            Assert.Equal("T18", pendentes[0].nome_aliquota_ecf);
            Assert.Equal(18m, pendentes[0].icms);
            Assert.Equal(new[] { "07891000100103" }, controller.ListaProdutosNaoEnviados(true).Cast<AppDashProdutoTributacao>().Select(p => p.ean_principal));
            Assert.Equal(new[] { "07891000100103", "07894900011517", "07896004000855" }, new iMendesBll().CabecalhoEnvioProdutos(false).Select(p => p.Codigo).OrderBy(c => c));

            // Marking product 2 'S' removes it from the pending list, leaving only product 1.
            new iMendesBll().AtualizaStatusEnvio("07894900011517", "S");
            Assert.Single(controller.ListaProdutosPendentes(true));
        }

        [Fact]
        public void Status_e_codigo_imendes_guardados()
        {
            Banco.Produtos();
            iMendesBll bll = new iMendesBll();

            bll.AtualizaStatusEnvio("07891000100103", "S");
            bll.AtualizaCodigoImendes("07891000100103", "998877");

            Assert.Equal("S", Banco.Valor("SELECT imendes_status FROM produto WHERE produto_id = 1"));
            // ListaProdutos returns Codigo as the EAN without its leading zero, while
            // CabecalhoEnvioProdutos keeps all 14 digits. A product with a stored iMendes code is
            // expected to report TipoCodigo 2.
            var produto = bll.ListaProdutos(false, "", "07891000100103", 0).Single();
            Assert.Equal("998877", produto.CodigoImendes);
            Assert.Equal(2, produto.TipoCodigo);
            Assert.Equal("7891000100103", produto.Codigo);
        }

        [Fact]
        public void Promocao_do_dia_para_cada_dia_da_semana()
        {
            Banco.Produtos();
            // Product 1 is on sale on Sunday, Tuesday, Thursday and Saturday, and product 2 on the
            // other days. The wide date range keeps both active on any run day, so each weekday
            // should return exactly one product.
            Banco.Executa("INSERT INTO produto_promocao (produto_id, empresa_id, valor_promocao, data_inicio, data_fim, domingo, segunda, terca, quarta, quinta, sexta, sabado) VALUES " +
                          "(1, 1, 3.99, '2026-01-01', '2099-12-31', 'S', 'N', 'S', 'N', 'S', 'N', 'S'), (2, 1, 8.99, '2026-01-01', '2099-12-31', 'N', 'S', 'N', 'S', 'N', 'S', 'N')");
            using (SqlConnection conexao = new ConexaoSql().Open())
            {
                // DayOfWeek runs from Sunday = 0 to Saturday = 6, so even values are product 1's
                // days and odd values are product 2's. For example, Tuesday = 2 gives 3.99.
                foreach (DayOfWeek dia in Enum.GetValues(typeof(DayOfWeek)))
                {
                    // The pt-BR day name is turned into a column name: "segunda-feira" becomes
                    // "segunda", and "terça-feira" becomes "terca".
                    string diaSemana = new System.Globalization.CultureInfo("pt-BR").DateTimeFormat.GetDayName(dia).Replace("-feira", "").Replace("ç", "c");
                    Produto produto = new ProdutoDAO(conexao).BuscaProdutosEmPromocoesAtivasNoDia(3, 1, diaSemana).Single();
                    Assert.Equal((int)dia % 2 == 0 ? 3.99m : 8.99m, produto.valor_venda);
                }
            }
        }

        [Fact]
        public void Comando_recusado_pelo_banco_vira_SqlException()
        {
            using (SqlConnection conexao = new ConexaoSql().Open())
            {
                // listaProdutosiMendes runs the given SQL as it is. The server rejects the missing
                // table, and the SqlException is expected to reach the caller.
                Assert.Throws<SqlException>(() => new ProdutoDAO(conexao).listaProdutosiMendes("SELECT ean_principal FROM produto_que_nao_existe"));
            }
        }
    }
}
