/*
 * Reads the current company's active products from SQL Server, shapes them for the iMendes
 * integration, and writes back each product's send status and iMendes code. Each public method
 * builds its own SQL text, filtering on P.inativo = 'N' and on the company id from UteisEmpresa.
 * It then opens a fresh connection for just that call and hands the query to a ProdutoDAO method.
 * imendes_status drives which products are picked. Rows with null or 'N' are the ones the
 * controller's ListaProdutosNaoEnviados keeps. Rows with 'P' are those
 * iMendesController.EnviaProdutos marked through AtualizaStatusEnvio after posting. Exceptions are
 * caught and rethrown to the caller.
 */
using System;
using System.Data.SqlClient;
using DAO;
using DB;
using INTEGRACOES.iMendes.Model;
using UTEIS;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace INTEGRACOES.iMendes.Bll
{
    public class iMendesBll
    {
        /// <summary>
        /// The path is computed once, when the instance is created, from the first ten characters
        /// of the server date's string form with '/' removed. An instance therefore keeps writing
        /// to the same file for its whole life, even after the date changes.
        /// </summary>
        readonly string LogImendes = Application.StartupPath + "\\imendes\\LogImendes-" +
                    UteisForms.DataServidor().ToString().Substring(0, 10).Replace("/", "") + ".txt";

        //Retorna lista de produtos enviados e os aguardando retorno
        public ArrayList ListaProdutosEnviados(bool filtrar_pendentesEnaoEnviados)
        {
            // The caller gets an empty list, not null, when no row matches.
            ArrayList retorno = new ArrayList();
            try
            {
                // Inner joins tie each product to its cost row and, through it, to its
                // aliquota_ecf and tipo_piscofins rows, so a product missing any of these is not
                // listed.
                string cSQL = "select P.produto_id, P.ean_principal, P.nome_produto, p.cest, p.ncm, al.nome_aliquota_ecf, " +
                                        "al.cod_cst, al.icms, al.reducao_base_calculo, Tpc.nome_tipo, " +
                                        "pc.cod_natureza_receita, p.cod_ajuste_cbenef, p.cbenef, p.aliquota_FCP, p.imendes_status " +
                               "from produto(nolock) p" +
                                    " INNER JOIN produto_custo(NOLOCK) pc on p.produto_id = pc.produto_id" +
                                    " INNER JOIN aliquota_ecf(NOLOCK) AL ON(pc.aliquota_ecf_id = al.aliquota_ecf_id)" +
                                    " INNER JOIN tipo_piscofins(NOLOCK) Tpc ON(pc.tipo_piscofins_id = Tpc.tipo_piscofins_id)";
                cSQL += " WHERE P.inativo = 'N' AND pc.empresa_id = " + UteisEmpresa.IdEmpresa;
                // With the flag on, only rows whose status is null, 'N' or 'P' are kept. With it
                // off, every active product of the company is listed whatever its status.
                if (filtrar_pendentesEnaoEnviados)
                {
                    // Query para listar apenas produtos pendentes e ainda não enviados
                    cSQL += " AND ((P.imendes_status is null) OR P.imendes_status IN('N', 'P')) ";
                }

                using (SqlConnection cnnect = new ConexaoSql().Open())
                {
                    var produtosDao = new ProdutoDAO(cnnect);
                    var produtos = produtosDao.ListaProdutosPendentesImendes(cSQL);
                    // Each item is cast to AppDashProdutoTributacao, the same type the
                    // controller's ListaProdutosNaoEnviados casts back to.
                    foreach (POJOS.AppDashProdutoTributacao produto in produtos)
                    {
                        retorno.Add(produto);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retorno;
        }

        //Monta os Produtos a serem enviados
        public List<Produto> ListaProdutos(bool filtrar_pendentesEnaoEnviados, string ListaProdutosAlterados, string CodigoImendes, int topReg)
        {
            List<Produto> listaProdutos = new List<Produto>();
            string cDescricao = "";
            try
            {
                string cSQL = "";
                // A non-empty CodigoImendes selects one product by that EAN and ignores the other
                // filters. A null CodigoImendes also takes this branch, because null != "" is
                // true, and the ?? fallback below then matches ean_principal = ''.
                if (CodigoImendes != "")
                {
                   cSQL = "select  top 1 P.ean_principal, P.nome_produto, P.imendes_codigo   \r\n" +
                        "from produto (nolock) p\r\n" +
                        "INNER JOIN produto_custo (NOLOCK) pc on p.produto_id = pc.produto_id";
                }
                else {
                    // topReg goes straight into TOP, so 0 returns no rows and EnviaProdutos then
                    // posts nothing.
                    cSQL =  $"select  top {topReg} P.ean_principal, P.nome_produto, P.imendes_codigo   \r\n" +
                            "from produto (nolock) p\r\n" +
                            "INNER JOIN produto_custo (NOLOCK) pc on p.produto_id = pc.produto_id";
                }
                cSQL += " WHERE P.inativo = 'N' AND pc.empresa_id = " + UteisEmpresa.IdEmpresa;
                if (CodigoImendes == "")
                {
                    // An explicit list of changed EANs takes precedence over the status flag. With
                    // the flag, status null, 'N' or 'P' is kept. Without it, only null or 'N' is
                    // kept, so products already marked 'P' are not picked again.
                    if (ListaProdutosAlterados != "") {
                        cSQL += " AND P.ean_principal IN (" + UteisForms.AdicionarAspasSimples(ListaProdutosAlterados)+")";
                    } else if (filtrar_pendentesEnaoEnviados)
                    {
                        // Query para listar apenas produtos pendentes e ainda não enviados
                        cSQL += " AND ((P.imendes_status is null) OR P.imendes_status IN('N', 'P')) ";
                    }
                    else {
                        cSQL += " AND ((P.imendes_status is null) OR P.imendes_status IN('N')) ";
                    }
                }
                else
                {
                    // Single quotes in the code are doubled so the value stays one SQL string
                    // literal.
                    cSQL += " AND P.ean_principal IN ('" + (CodigoImendes ?? "").Replace("'", "''") + "')";
                }
                // The full SQL is logged before it runs, which shows which branch was built.
                UteisForms.ArquivoLog(this.LogImendes, $"<iMendesBll> ListaProdutos - ListaProdutos cSQL = {cSQL}");
                using (SqlConnection cnnect = new ConexaoSql().Open())
                {
                    var produtosDao = new ProdutoDAO(cnnect);
                    var produtos = produtosDao.listaProdutosiMendes(cSQL);

                    foreach (POJOS.Produto produto in produtos)
                    {
                        int tipoCodigo = 0;
                        string refeicao = "N";
                        // This is set before the inner try so the invalid-EAN log names the
                        // current product. A null ean_principal throws here, outside the inner
                        // catch, and aborts the whole listing through the outer rethrow.
                        cDescricao = produto.ean_principal.ToString() + " " + produto.nome_produto;
                        try
                        {
                            //valida se o codigo é EAN
                            if (!UteisNfe.ValidaEAN(produto.ean_principal.Substring(1, 13)))
                            {
                                // The round trip through double drops leading zeros, e.g.
                                // 07891234567895 becomes 7891234567895. Both branches do this;
                                // only TipoCodigo differs, 1 here and 0 when the EAN check passes.
                                produto.ean_principal = Convert.ToDouble(produto.ean_principal).ToString();
                                tipoCodigo = 1;
                            }
                            else
                            {
                                tipoCodigo = 0;
                                produto.ean_principal = Convert.ToDouble(produto.ean_principal).ToString();
                            }
                            string codigoImendes = "";
                            // A lookup by code overrides the type with 2 and takes the iMendes
                            // code from produto.referencia as the DAO filled it.
                            if (CodigoImendes != "") {
                                tipoCodigo = 2;//Alterar Código 
                                codigoImendes = produto.referencia;
                            }

                            // Refeicao is "N" for every product built here.
                            Produto produto1 = new Produto
                            {
                                Codigo = produto.ean_principal,
                                Descricao = produto.nome_produto,
                                TipoCodigo = tipoCodigo,
                                Refeicao = refeicao,
                                CodigoImendes = codigoImendes
                            };
                            listaProdutos.Add(produto1);
                        }
                        catch(Exception ex1)
                        {
                            // Only the product's code and name are logged, not the exception
                            // detail.
                            UteisForms.ArquivoLog(this.LogImendes, $"<iMendesBll> ListaProdutos - EAN Invalido  = {cDescricao}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return listaProdutos;
        }
        
        //Monta os Produtos a serem enviados
        public List<Produto> CabecalhoEnvioProdutos(bool filtrar_status_envio)
        {
            List<Produto> listaProdutos = new List<Produto>();
            try
            {
                // No status filter is applied, so every active product of the company is listed.
                string cSQL = "select  P.ean_principal, P.nome_produto   \r\n" +
                              "from produto (nolock) p\r\n" +
                              "INNER JOIN produto_custo (NOLOCK) pc on p.produto_id = pc.produto_id";
                              cSQL += " WHERE P.inativo = 'N' AND pc.empresa_id = " + UteisEmpresa.IdEmpresa;
                using (SqlConnection cnnect = new ConexaoSql().Open())
                {
                    var produtosDao = new ProdutoDAO(cnnect);
                    var produtos = produtosDao.listaProdutosiMendes(cSQL);

                    foreach (POJOS.Produto produto in produtos)
                    {
                        // Unlike ListaProdutos, this keeps leading zeros. Padding to 14 makes
                        // Substring(1, 13) check the last 13 digits, e.g. 7891234567895 becomes
                        // 07891234567895 and 7891234567895 is checked. Codes longer than 14 are
                        // not cut, so only characters 1 to 13 are checked.
                        produto.ean_principal = produto.ean_principal.PadLeft(14, '0');
                        if (!UteisNfe.ValidaEAN(produto.ean_principal.Substring(1, 13)))
                        {
                            // A product whose code fails the check is still returned, with an
                            // empty Codigo.
                            produto.ean_principal = "";
                        }
                        Produto produto1 = new Produto
                        {
                            Codigo = produto.ean_principal,
                            Descricao = produto.nome_produto
                        };
                        listaProdutos.Add(produto1);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return listaProdutos;
        }
        //Atualiza o Status do Envio do Produto
        public void AtualizaStatusEnvio(string ean, string Status)
        {
            try {
                // The connection is opened just for this update and disposed afterwards.
                // EnviaProdutos calls this once per sent product, so each update runs on its own
                // connection.
                using (SqlConnection cnnect = new ConexaoSql().Open())
                {
                    new ProdutoDAO(cnnect).AtualizaStatusEnvioImendes(ean, Status);
                }
            }
            catch (Exception ex)
            {
                 throw ex;
            }
        }

        //Atualiza o Status do Envio do Produto
        public void AtualizaCodigoImendes(string ean, string CodImendes)
        {
            try
            {
                using (SqlConnection cnnect = new ConexaoSql().Open())
                {
                    // Stores CodImendes on the product matched by ean through the DAO.
                    new ProdutoDAO(cnnect).AtualizaCodigoImendes(ean, CodImendes);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

}
