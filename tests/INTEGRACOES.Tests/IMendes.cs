/*
 * Tests of iMendesController and iMendesBll against the tax classification service, using the
 * login from Stubs.Dados. Configura reseeds the catalogue and sets the CNAE and regime statics
 * that the requests read. RevisaGrupo asks the service to revise one NCM group so that
 * ConsultaAlterados has something to report. The tests cover sending products, description search,
 * access history, changed products, client status and removing returned products.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using INTEGRACOES.iMendes.Bll;
using INTEGRACOES.iMendes.Controller;
using INTEGRACOES.iMendes.Model;
using POJOS;
using UTEIS;
using Xunit;

namespace INTEGRACOES.Tests
{
    public class IMendes
    {
        static iMendesController Configura()
        {
            Banco.Produtos();
            UteisEmpresa.Cnae = "4711302";
            // TipoEmpresa "2" is neither "0" nor "1", so RetornaCRT gives "1", the Simples
            // Nacional CRT.
            ConfiguracaoSistema.TipoEmpresa = "2";
            ConfiguracaoSistema.regime_especial_imendes = "";
            return new iMendesController();
        }

        /// <summary>
        /// O iMendes revisando as regras do grupo de um NCM
        /// </summary>
        static void RevisaGrupo(string ncm)
        {
            using (HttpClient http = new HttpClient())
            {
                // The NCM goes at the end of the path and the login and senha headers authenticate
                // the call. EnsureSuccessStatusCode makes a non-success reply fail the test.
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "http://consultatributos.com.br:8080/stub/revisa/" + ncm);
                request.Headers.Add("login", (string)Stubs.Dados["imendes"]["login"]);
                request.Headers.Add("senha", (string)Stubs.Dados["imendes"]["senha"]);
                http.SendAsync(request).GetAwaiter().GetResult().EnsureSuccessStatusCode();
            }
        }

        [Fact]
        public void Envia_produtos_e_recebe_os_grupos()
        {
            iMendesController controller = Configura();

            // Sending pending products sends products 1 and 2 without their leading zero. Groups
            // 1001 and 2002 are expected, with the soft drink alone in 2002 under an SP rule.
            RespostaEnvioProdutos resposta = controller.EnviaProdutos(true, "", "", 10);

            Assert.Equal(new[] { "7891000100103", "7894900011517" }, resposta.ListaProdutosEnviados.Select(p => p.Codigo).OrderBy(c => c));
            Assert.Equal(new[] { "1001", "2002" }, resposta.respostaApi.Grupo.Select(g => g.Codigo).OrderBy(c => c));
            GrupoRetorno refrigerante = resposta.respostaApi.Grupo.Single(g => g.Codigo == "2002");
            Assert.Equal("SP", refrigerante.Regra.Single().Uf);
            Assert.Equal("60", refrigerante.Regra.Single().Cst);
            Assert.Equal(7.6, refrigerante.Piscofins.AliqCofins);
            Assert.Equal(new[] { "7894900011517" }, refrigerante.Produto);
            // Sending is expected to move product 1 from NULL to 'P', which gives two 'P' rows.
            Assert.Equal(2, Banco.Valor("SELECT COUNT(*) FROM produto WHERE imendes_status = 'P'"));

            new iMendesBll().AtualizaCodigoImendes("07891000100103", "900101");
            // With pending set to false and an EAN given, only that product is sent, and its
            // stored code 900101 goes with it as CodigoImendes.
            resposta = controller.EnviaProdutos(false, "", "07891000100103", 10);
            Assert.Equal("900101", resposta.ListaProdutosEnviados.Single().CodigoImendes);
            Assert.Equal("1001", resposta.respostaApi.Grupo.Single().Codigo);
        }

        [Fact]
        public void Consulta_produtos_pela_descricao()
        {
            RetornoConsultaDescricaoApi retorno = Configura().ConsultaDescricaoProduto("leite integral");

            // The search text is expected to match two EANs, one of which is not in the seeded
            // catalogue.
            Assert.Equal(2, retorno.Cabecalho.ProdutosRetornados);
            Assert.Equal(new[] { "7891000053508", "7891000100103" }, retorno.Produto.Select(p => p.Ean).OrderBy(e => e));
            Assert.Equal("LEITE UHT", retorno.Produto.Single(p => p.Ean == "7891000100103").DescricaoGrupo);
        }

        [Fact]
        public void Historico_de_acesso_depois_de_um_envio()
        {
            iMendesController controller = Configura();
            // The last history entry is expected to be the SaneamentoGrades call, with the two
            // products just sent and returned.
            controller.EnviaProdutos(true, "", "", 10);

            HistoricoAcessoResponse historico = controller.ConsultaHistorico();

            DetalhesHistorico ultimo = historico.Detalhes.Last();
            Assert.Equal("SaneamentoGrades", ultimo.Metodo);
            Assert.Equal(2, ultimo.Enviados);
            Assert.Equal(2, ultimo.Retornados);
            Assert.NotNull(historico.Resumo.DataUltimoConsumo);
        }

        [Fact]
        public void Alterados_depois_que_a_regra_mudou()
        {
            iMendesController controller = Configura();
            controller.EnviaProdutos(true, "", "", 10);
            // Right after sending, the milk product is not reported as changed. Once its NCM group
            // is revised it is, with DtRev later than DtUltCons, while the soft drink in another
            // group is not.
            Assert.DoesNotContain(controller.ConsultaAlterados().Produto, p => p.Codigo == "7891000100103");

            RevisaGrupo("04012010");

            RetornoAlteradosApi alterados = controller.ConsultaAlterados();
            ProdutoRetorno leite = alterados.Produto.Single(p => p.Codigo == "7891000100103");
            Assert.True(leite.DtRev > leite.DtUltCons);
            Assert.DoesNotContain(alterados.Produto, p => p.Codigo == "7894900011517");
        }

        [Fact]
        public void Status_do_cliente_conhecido_e_desconhecido()
        {
            iMendesController controller = Configura();
            Assert.True(controller.ConsultaStatusCliente().Sucesso);

            // Changing the static CNPJ makes the next request come from an unknown client, and the
            // failure message is expected to name that CNPJ.
            UteisEmpresa.Cnpj = "99888777000166";
            StatusCliente desconhecido = controller.ConsultaStatusCliente();
            Assert.False(desconhecido.Sucesso);
            Assert.Contains("99888777000166", desconhecido.Mensagem);
        }

        [Fact]
        public void Remove_produto_devolvido_do_historico()
        {
            iMendesController controller = Configura();
            // Only the rice product is sent, by EAN. The empty group list and its entry in
            // ProdutosDevolvidos show that it came back unclassified.
            RespostaEnvioProdutos resposta = controller.EnviaProdutos(false, "07896004000855", "", 10);
            Assert.Empty(resposta.respostaApi.Grupo);
            ProdutoDevolvido devolvido = controller.ConsultaHistorico().ProdutosDevolvidos.Last(p => p.Codigo == "7896004000855");

            // Removing by its numeric Id succeeds once; removing the same Id again is expected to
            // fail.
            RemoveDevolvidosResponse remocao = controller.RemoverDevolvidos(new List<long> { long.Parse(devolvido.Id) });

            Assert.True(remocao.Sucesso);
            Assert.DoesNotContain(controller.ConsultaHistorico().ProdutosDevolvidos, p => p.Id == devolvido.Id);
            Assert.False(controller.RemoverDevolvidos(new List<long> { long.Parse(devolvido.Id) }).Sucesso);
        }
    }
}
