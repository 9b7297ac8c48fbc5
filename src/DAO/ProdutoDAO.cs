/*
 * Handles product queries and updates on an open connection. Caller-supplied SQL is mapped to tax
 * or product objects, and the tax status and code are updated by main EAN. Price and promotion
 * lists are built for export, where tipo 3 lists everything and any other tipo keeps only rows
 * with enviar_mercadapp = 'S'. AtualizaFlagPrecoMercadapp sets that flag on every produto_custo
 * row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using POJOS;

namespace DAO
{
    public class ProdutoDAO
    {
        private readonly SqlConnection conexao;

        /// <summary>
        /// Lowercase weekday names map to promotion column names, and both spellings of Saturday
        /// map to sabado. Only these seven column names can reach the SQL; any other day throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> colunasDiaSemana = new Dictionary<string, string>
        {
            { "domingo", "domingo" }, { "segunda", "segunda" }, { "terca", "terca" }, { "quarta", "quarta" },
            { "quinta", "quinta" }, { "sexta", "sexta" }, { "sabado", "sabado" }, { "sábado", "sabado" },
        };

        public ProdutoDAO(SqlConnection conexao)
        {
            this.conexao = conexao;
        }

        /// <summary>
        /// Executa a consulta do chamador e mapeia as colunas de tributacao retornadas
        /// </summary>
        public List<AppDashProdutoTributacao> ListaProdutosPendentesImendes(string sql)
        {
            // The caller's SQL runs unchanged, and its column names decide which properties are
            // filled.
            return Mapeador.Listar<AppDashProdutoTributacao>(new SqlCommand(sql, conexao));
        }

        /// <summary>
        /// Executa a consulta do chamador; imendes_codigo vai para referencia
        /// </summary>
        public List<Produto> listaProdutosiMendes(string sql)
        {
            // The alias puts the imendes_codigo column into Produto's referencia property.
            return Mapeador.Listar<Produto>(new SqlCommand(sql, conexao), new Dictionary<string, string> { { "imendes_codigo", "referencia" } });
        }

        public void AtualizaStatusEnvioImendes(string ean, string status)
        {
            // Every product sharing this ean_principal is updated, and an EAN that matches nothing
            // changes nothing without error.
            SqlCommand cmd = new SqlCommand("UPDATE produto SET imendes_status = @status WHERE ean_principal = @ean", conexao);
            cmd.Parameters.AddWithValue("@status", status);
            cmd.Parameters.AddWithValue("@ean", ean);
            cmd.ExecuteNonQuery();
        }

        public void AtualizaCodigoImendes(string ean, string codigo)
        {
            // This is the same EAN match as AtualizaStatusEnvioImendes, but it writes the
            // service's code instead of the status.
            SqlCommand cmd = new SqlCommand("UPDATE produto SET imendes_codigo = @codigo WHERE ean_principal = @ean", conexao);
            cmd.Parameters.AddWithValue("@codigo", codigo);
            cmd.Parameters.AddWithValue("@ean", ean);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Tipo 3: todos os produtos; outro tipo: so os alterados desde a ultima carga da Mercadapp
        /// </summary>
        public List<Produto> BuscaProdutos(int tipo, int idEmpresa, string inativo)
        {
            // This and BuscaPrecosProdutos run the same query, so for equal arguments they return
            // the same list.
            return BuscaProdutosCusto(tipo, idEmpresa, inativo);
        }

        public List<Produto> BuscaPrecosProdutos(int tipo, int idEmpresa, string inativo)
        {
            return BuscaProdutosCusto(tipo, idEmpresa, inativo);
        }

        private List<Produto> BuscaProdutosCusto(int tipo, int idEmpresa, string inativo)
        {
            // The inner join drops products that have no produto_custo row for the company.
            // valor_venda comes from that cost row.
            string sql = "SELECT p.produto_id, p.ean_principal, p.nome_produto, pc.valor_venda FROM produto (NOLOCK) p " +
                         "INNER JOIN produto_custo (NOLOCK) pc ON p.produto_id = pc.produto_id " +
                         "WHERE pc.empresa_id = @empresa_id AND p.inativo = @inativo";
            // Any tipo other than 3, such as 1 or 2, adds the flag filter.
            if (tipo != 3)
            {
                sql += " AND pc.enviar_mercadapp = 'S'";
            }
            SqlCommand cmd = new SqlCommand(sql, conexao);
            cmd.Parameters.AddWithValue("@empresa_id", idEmpresa);
            cmd.Parameters.AddWithValue("@inativo", inativo);
            return Mapeador.Listar<Produto>(cmd);
        }

        /// <summary>
        /// Produtos com promocao vigente hoje e valida no dia da semana (segunda, terca, ..., sábado, domingo)
        /// </summary>
        public List<Produto> BuscaProdutosEmPromocoesAtivasNoDia(int tipo, int idEmpresa, string diaSemana)
        {
            // ToLower uses the current culture; "Sábado" becomes "sábado" and maps to the sabado
            // column.
            string coluna = colunasDiaSemana[diaSemana.ToLower()];
            // Aliasing valor_promocao as valor_venda puts the promotional price into the same
            // Produto property the price list uses.
            string sql = "SELECT p.produto_id, p.ean_principal, p.nome_produto, pp.valor_promocao AS valor_venda FROM produto_promocao (NOLOCK) pp " +
                         "INNER JOIN produto (NOLOCK) p ON p.produto_id = pp.produto_id " +
                         "WHERE pp.empresa_id = @empresa_id AND pp.data_inicio <= @hoje AND pp.data_fim >= @hoje AND pp." + coluna + " = 'S'";
            if (tipo != 3)
            {
                sql += " AND pp.enviar_mercadapp = 'S'";
            }
            SqlCommand cmd = new SqlCommand(sql, conexao);
            cmd.Parameters.AddWithValue("@empresa_id", idEmpresa);
            cmd.Parameters.AddWithValue("@hoje", DateTime.Today);
            return Mapeador.Listar<Produto>(cmd);
        }

        public void AtualizaFlagPrecoMercadapp(string flag)
        {
            // There is no WHERE clause, so every produto_custo row of every company gets the flag.
            SqlCommand cmd = new SqlCommand("UPDATE produto_custo SET enviar_mercadapp = @flag", conexao);
            cmd.Parameters.AddWithValue("@flag", flag);
            cmd.ExecuteNonQuery();
        }
    }
}
