/*
 * Drives the calls to the iMendes web API for the current company. Each call reads the CNPJ, and
 * the state where needed, from UteisEmpresa, then passes it with the stored login and password to
 * a static ApiService method and blocks on the result. Most calls then append the raw JSON reply
 * to the log file and turn it into a model from INTEGRACOES.iMendes.Model with the matching
 * ApiService.Tratar method. EnviaProdutos also touches the database: it takes products from
 * iMendesBll, posts them, and marks each one 'P'. The two listing methods pass straight through to
 * iMendesBll.
 */
using System;
using INTEGRACOES.iMendes.Bll;
using INTEGRACOES.iMendes.Model;
using System.Collections;
using INTEGRACOES.iMendes.Services;
using UTEIS;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace INTEGRACOES.iMendes.Controller
{
    public class iMendesController
    {
        // Caminho do arquivo de log 
        readonly string LogImendes = Application.StartupPath + "\\imendes\\LogImendes-" +
                    UteisForms.DataServidor().ToString().Substring(0, 10).Replace("/", "") + ".txt";

        /// <summary>
        /// Shared by EnviaProdutos and the listing methods.
        /// </summary>
        iMendesBll bll = new iMendesBll();
        /// <summary>
        /// These credentials are passed to every ApiService call made by this class.
        /// </summary>
        private string senha_imendes = "YOUR_IMENDES_PASSWORD";
        private string login_imendes = "YOUR_IMENDES_LOGIN";

        public void IMendesController()
        {

        }
        public RemoveDevolvidosResponse RemoverDevolvidos(List<long> ListaidsRemovidos)
        {
           
            RemoveDevolvidosResponse cRespostaRemocao = null;  
            try
            {
                string Cnpj = UteisEmpresa.Cnpj;
                string senha = this.senha_imendes;
                string login = this.login_imendes;
                // GetAwaiter().GetResult() blocks the calling thread until the request ends and
                // rethrows the task's exception directly, not wrapped in an AggregateException.
                string jsonRetorno = ApiService.EnviarRemoveDevolvidosAsync(Cnpj, ListaidsRemovidos, login, senha).GetAwaiter().GetResult();
                UteisForms.ArquivoLog(this.LogImendes, $"iMendesController <RemoverDevolvidos> - resultado =  {jsonRetorno}");
                cRespostaRemocao = ApiService.TratarRespostaRemoveDevolvidos(jsonRetorno);
            }
            catch (Exception)
            {
                throw;
            }
            return cRespostaRemocao;
        }

        public RetornoConsultaDescricaoApi ConsultaDescricaoProduto(string DescricaoProduto)
        {
            RetornoConsultaDescricaoApi retorno = null;  
            try
            {
                RequisicaoApi requisicao = new RequisicaoApi();
                requisicao.NomeServico = "DESCRPRODUTOS";
                // The {0} inserts a literal 0 as the third field, giving CNPJ|description|0.
                requisicao.Dados = $"{UteisEmpresa.Cnpj}|{DescricaoProduto}|{0}";
                string login = this.login_imendes;
                string senha = this.senha_imendes;
                string jsonRetorno = ApiService.EnviarJsonConsultaDescricaoApiAsync(requisicao, login, senha).GetAwaiter().GetResult();
                UteisForms.ArquivoLog(this.LogImendes, $"iMendesController <ConsultaDescricaoProduto> - resultado =  {jsonRetorno}");
                retorno = ApiService.TratarRespostaConsultaDescricaoApi(jsonRetorno);
            }
            catch (Exception)
            {
                throw;
            }
            return retorno;
        }

        public HistoricoAcessoResponse ConsultaHistorico()
        {
            HistoricoAcessoResponse historico = null;

            try
            {
                string cnpj = UteisEmpresa.Cnpj;
                string login = this.login_imendes;
                string senha = this.senha_imendes;

                // Chama o serviço que faz a requisição HTTP e retorna o JSON
                string jsonRetorno = ApiService.EnviarHistoricoAcessoAsync(cnpj, login, senha).GetAwaiter().GetResult();

                UteisForms.ArquivoLog(this.LogImendes, $"iMendesController <ConsultaHistorico> - resultado =  {jsonRetorno}");

                // Transformar JSON em objeto usando o Service
                historico = ApiService.TratarRespostaHistoricoAcesso(jsonRetorno);
            }
            catch (Exception)
            {
                throw;
            }

            return historico;
        }

        public RetornoAlteradosApi ConsultaAlterados()
        {
            // The empty object is replaced by the parsed reply; on failure the exception is
            // rethrown, so it is never returned as is.
            RetornoAlteradosApi retorno = new RetornoAlteradosApi();
            try
            {
                RequisicaoApi requisicao = new RequisicaoApi();
                requisicao.NomeServico = "ALTERADOS";
                // Same three-field pipe layout, with the company's state in the middle: CNPJ|UF|0.
                requisicao.Dados = $"{UteisEmpresa.Cnpj}|{UteisEmpresa.Estado}|{0}";
                string login = this.login_imendes;
                string senha = this.senha_imendes;
                string jsonRetorno = ApiService.EnviarJsonAlteradosApiAsync(requisicao, login, senha).GetAwaiter().GetResult();
                UteisForms.ArquivoLog(this.LogImendes, $"iMendesController <ConsultaAlterados> - resultado =  {jsonRetorno}");
                retorno = ApiService.TratarRespostaAlteradosApi(jsonRetorno);
            }
            catch (Exception)
            {
                throw;
            }
            return retorno;
        }
        public StatusCliente ConsultaStatusCliente()
        {
            StatusCliente cStatusCliente = null;
            try
            {
                string cnpj = UteisEmpresa.Cnpj;
                     
                string login = login_imendes;
                string senha = senha_imendes;
                // Here ApiService returns the parsed StatusCliente directly, so there is no JSON
                // text and no Tratar step.
                cStatusCliente = ApiService.GetStatusClienteAsync(cnpj, login, senha).GetAwaiter().GetResult();
                UteisForms.ArquivoLog(this.LogImendes, $"iMendesController <ConsultaStatusCliente> - resultado =  {cStatusCliente}");
            }
            catch (Exception)
            {
                throw;
            }
            return cStatusCliente;
        }

        public RespostaEnvioProdutos EnviaProdutos(bool SomenteNovosEpendentes, string ListaProdutosAlterados, string CodigoImendes, int topReg)
        {
            RespostaEnvioProdutos cRetorno = null;
            try
            {
                string CodFaixa = "";
                string RegimeTrib = "";
                string cLogin = login_imendes;
                string cSenha = senha_imendes;

                // TipoEmpresa picks the CodFaixa and RegimeTrib values sent in the header. "0"
                // gives 98 and P, "1" gives 99 and R, and any other value, null included, gives
                // 102 and S.
                if (POJOS.ConfiguracaoSistema.TipoEmpresa == "0")
                {
                    CodFaixa = "98";
                    RegimeTrib = "P";
                }
                else if (POJOS.ConfiguracaoSistema.TipoEmpresa == "1")
                {
                    CodFaixa = "99";
                    RegimeTrib = "R";
                }
                else
                {
                    CodFaixa = "102";
                    RegimeTrib = "S";
                }

                // All selection rules live in iMendesBll.ListaProdutos: status filter, changed-EAN
                // list, single-code lookup and row limit. Products with unreadable codes are
                // already left out there.
                List<Produto> listaProdutos = bll.ListaProdutos(SomenteNovosEpendentes, ListaProdutosAlterados, CodigoImendes, topReg);
                UteisForms.ArquivoLog(this.LogImendes, $"<iMendesController> EnviaProdutos - ListaProdutos Count() = {listaProdutos.Count.ToString()}");
                // Contribuinte and Amb are fixed at 0 and 2, and Uf holds only the company's own
                // state.
                RootEnvio root = new RootEnvio()
                {
                       Cabecalho = new CabecalhoEnvio()
                       {
                              Cnpj = UteisEmpresa.Cnpj,
                              Cnae = UteisEmpresa.Cnae,
                              Crt = Convert.ToInt32(UteisNfe.RetornaCRT()),
                              RegimeEspecial = POJOS.ConfiguracaoSistema.regime_especial_imendes,
                              CodFaixa = CodFaixa,
                              RegimeTrib = RegimeTrib,
                              Contribuinte = 0,
                              Amb = 2
                       },
                       Uf = new List<string>() { UteisEmpresa.Estado}, 
                       Produto = listaProdutos
                };

                // With no products nothing is posted and the method returns null, so callers must
                // check for null.
                if (listaProdutos.Count > 0) { 
                    string jsonRetorno = ApiService.EnviarJsonParaApiAsync(root, cLogin, cSenha).GetAwaiter().GetResult();
                    UteisForms.ArquivoLog(this.LogImendes, $"iMendesController <EnviaProdutos> - resultado =  {jsonRetorno}");
                    // If parsing throws, no status is changed, so the same products are selected
                    // again on the next run.
                    RespostaApi cRespostaApi = ApiService.TratarRespostaApi(jsonRetorno);
                    ///Monta a lista de Produtos para retorno de atualização do Status de Envio
                    cRetorno = new RespostaEnvioProdutos();
                    // The returned list holds codes without leading zeros, as ListaProdutos
                    // produced them.
                    cRetorno.ListaProdutosEnviados = listaProdutos;
                    // The loop below pads each code back to 14 digits, e.g. 7891234567895 to
                    // 07891234567895, to match the stored ean_principal that ListaProdutos
                    // required to be at least 14 characters. It marks every sent product 'P'
                    // whatever the reply says. Each update has its own connection, so a failure
                    // midway leaves the earlier products marked.
                    cRetorno.respostaApi = cRespostaApi;

                    ///Atualiza o Status do Envio do Produto
                    foreach (var produto in listaProdutos)
                    {
                        ///Padroniza o Código para consultar
                        var pCodigoPesquisar = produto.Codigo.PadLeft(14, '0');
                        ///Atualiza o Status de Envio para Pendente "P"
                        this.bll.AtualizaStatusEnvio(pCodigoPesquisar, "P");
                    }

                }
            }
            catch (Exception ex)
            {
                 throw ex;
            }
            return cRetorno;
        }

        //Pendentes de Retorno
        public ArrayList ListaProdutosPendentes(bool SomenteNovosEpendentes)
        {
            ArrayList cRetorno = null;
            try
            {
                // Returns active company products whose status is null, 'N' or 'P'.
                cRetorno = bll.ListaProdutosEnviados(true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return cRetorno;
        }

        //Ainda não Enviados
        public ArrayList ListaProdutosNaoEnviados(bool SomenteNovosEpendentes)
        {
            ArrayList cRetorno = null;
            try
            {
                // Drops 'P' rows from that list, leaving null or 'N'; a null status passes the !=
                // test. The cast holds because ListaProdutosEnviados adds only
                // AppDashProdutoTributacao items.
                cRetorno = new ArrayList(bll.ListaProdutosEnviados(true).Cast<POJOS.AppDashProdutoTributacao>().Where(p => p.imendes_status != "P").ToList());
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return cRetorno;
        }
    }
}
