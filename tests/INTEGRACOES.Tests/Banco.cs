/*
 * Test helpers that run raw SQL through ConexaoSql and seed a fixed product catalogue. Executa and
 * Valor each open their own connection and dispose it when the using block ends, so calls share no
 * transaction. Produtos sets the static company and terminal values that the code under test
 * reads, then wipes and reloads the product tables in one batch.
 */
using System.Data.SqlClient;
using DB;
using POJOS;
using UTEIS;

namespace INTEGRACOES.Tests
{
    /// <summary>
    /// SQL direto no banco do stand-in, para preparar e conferir os dados dos testes
    /// </summary>
    static class Banco
    {
        public static void Executa(string sql)
        {
            using (SqlConnection conexao = new ConexaoSql().Open())
            {
                new SqlCommand(sql, conexao).ExecuteNonQuery();
            }
        }

        public static object Valor(string sql)
        {
            using (SqlConnection conexao = new ConexaoSql().Open())
            {
                // ExecuteScalar returns the first column of the first row, null when no row comes
                // back, and DBNull for a NULL column.
                return new SqlCommand(sql, conexao).ExecuteScalar();
            }
        }

        /// <summary>
        /// Empresa 1, terminal 7, e tres produtos (EAN validos) com custo e tributacao na empresa
        /// </summary>
        public static void Produtos()
        {
            // Company 1 matches the empresa_id in the inserted costs, and terminal 7 is the one
            // the PIX tests expect to match when updating transactions.
            UteisEmpresa.IdEmpresa = 1;
            UteisEmpresa.Cnpj = "11222333000181";
            UteisEmpresa.Estado = "SP";
            ConfigFrenteCaixa.IdTerminal = 7;
            // Deletes run before inserts so every call leaves the same rows. The three products
            // carry imendes_status NULL, 'P' and 'S', which the iMendes tests use to tell pending,
            // unsent and sent products apart.
            Executa("DELETE FROM produto; DELETE FROM produto_custo; DELETE FROM aliquota_ecf; DELETE FROM tipo_piscofins; DELETE FROM produto_estoque; " +
                    "DELETE FROM produto_estoque_snapshot_mercadapp; DELETE FROM produto_promocao; " +
                    "INSERT INTO aliquota_ecf (aliquota_ecf_id, nome_aliquota_ecf, cod_cst, icms, reducao_base_calculo) VALUES (1, 'T18', '000', 18, 0); " +
                    "INSERT INTO tipo_piscofins (tipo_piscofins_id, nome_tipo) VALUES (1, 'Tributado'); " +
                    "INSERT INTO produto (produto_id, ean_principal, nome_produto, ncm, inativo, imendes_status) VALUES " +
                    "(1, '07891000100103', 'LEITE INTEGRAL 1L', '04012010', 'N', NULL), (2, '07894900011517', 'REFRIGERANTE COLA 2L', '22021000', 'N', 'P'), " +
                    "(3, '07896004000855', 'ARROZ BRANCO 5KG', '10063021', 'N', 'S'); " +
                    "INSERT INTO produto_custo (produto_id, empresa_id, aliquota_ecf_id, tipo_piscofins_id, valor_venda) VALUES " +
                    "(1, 1, 1, 1, 4.99), (2, 1, 1, 1, 9.5), (3, 1, 1, 1, 27.9)");
        }
    }
}
