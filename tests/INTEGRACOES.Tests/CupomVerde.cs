/*
 * Tests of CupomVerdeClient against its service. They use the API key from Stubs.Dados and one
 * NFC-e XML whose infNFe Id embeds chave. They cover the CPF lookup and an upload carrying CPF,
 * payment receipts and operator code. They also check that the signed-XML upload and the
 * cancellation succeed only for a key that was uploaded first.
 */
using System.Collections.Generic;
using System.Net;
using INTEGRACOES.CupomVerde;
using Xunit;

namespace INTEGRACOES.Tests
{
    public class CupomVerde
    {
        const string chave = "35261211222333000181650010000001231000001234";
        const string xml = "<nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\"><NFe><infNFe Id=\"NFe" + chave + "\" versao=\"4.00\"><ide><nNF>123</nNF></ide></infNFe></NFe></nfeProc>";

        static CupomVerdeClient Cliente(string apiKey = null)
        {
            // A null apiKey falls back to the configured key; passing a key lets a test use a
            // wrong one.
            return new CupomVerdeClient(apiKey ?? (string)Stubs.Dados["cupomverde"]["api_key"]);
        }

        [Fact]
        public void Consulta_consumidor_pelo_cpf()
        {
            Assert.Equal(CupomVerdeImpressao.NAO_IMPRIMIR, Cliente().manager.ConsultaCPF("12345678909").Impressao);
            Assert.Equal(CupomVerdeImpressao.REDUZIDO, Cliente().manager.ConsultaCPF("98765432100").Impressao);
            // A wrong key is expected to surface as a WebException, not as a response object.
            Assert.Throws<WebException>(() => Cliente("chave-errada").manager.ConsultaCPF("12345678909"));
        }

        [Fact]
        public void Envia_xml_da_nfce_com_cpf_comprovantes_e_operador()
        {
            CupomVerdeClient cliente = Cliente();
            cliente.SetCodigoOperador("42");
            var comprovantes = new List<CupomVerdeComprovantePagamento>
            {
                new CupomVerdeComprovantePagamento { Descricao = "PIX", Parcelas = 1, ValorTotal = 20m },
                new CupomVerdeComprovantePagamento { Descricao = "CREDITO", Parcelas = 2, ValorTotal = 10.5m },
            };

            CupomVerdeUploadResponse resposta = cliente.manager.EnviarXML(xml, "12345678909", comprovantes);

            Assert.Equal(CupomVerdeImpressao.NAO_IMPRIMIR, resposta.Impressao);
            // The message is expected to count the 2 receipts and sum them, 20 + 10.50 = 30.50,
            // along with operator 42 from SetCodigoOperador.
            Assert.Contains("operador 42 com 2 comprovante(s) somando 30.50", resposta.Mensagem);
            Assert.EndsWith("/nfce/" + chave, resposta.QrCode);
            // The same XML uploaded without CPF or receipts is expected to get REDUZIDO printing.
            Assert.Equal(CupomVerdeImpressao.REDUZIDO, cliente.manager.EnviarXML(new CupomVerdeUpload { Xml = xml }).Impressao);
        }

        [Fact]
        public void Envia_xml_assinado_so_de_nota_recebida()
        {
            CupomVerdeClient cliente = Cliente();
            // The XML is uploaded first because the signed upload and the cancel succeed only for
            // a key the service already received.
            cliente.manager.EnviarXML(xml);

            Assert.True(cliente.manager.EnviarXMLAssinado(chave, xml));
            // Replacing "1234" turns chave into a key that was never uploaded, so the call returns
            // false.
            Assert.False(cliente.manager.EnviarXMLAssinado(chave.Replace("1234", "9999"), xml));
        }

        [Fact]
        public void Cancela_so_nota_recebida()
        {
            CupomVerdeClient cliente = Cliente();
            cliente.manager.EnviarXML(xml);

            Assert.True(cliente.manager.CancelarNFe(chave));
            Assert.False(cliente.manager.CancelarNFe(chave.Replace("1234", "9999")));
        }
    }
}
