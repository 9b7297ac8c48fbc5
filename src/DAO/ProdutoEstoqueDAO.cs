/*
 * Exports stock using a snapshot table to detect changes. BuscaEstoqueProdutos lists EAN and
 * quantity for one stock location. For tipo other than 3, it keeps only rows whose quantity
 * differs from the snapshot. The snapshot is rebuilt by deleting it and then inserting current
 * quantities; deleting first keeps old rows from lingering beside new ones.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using POJOS;

namespace DAO
{
    public class ProdutoEstoqueDAO
    {
        private readonly SqlConnection conexao;

        public ProdutoEstoqueDAO(SqlConnection conexao)
        {
            this.conexao = conexao;
        }

        /// <summary>
        /// Tipo 3: todo o estoque; outro tipo: so o que difere do enviado na ultima carga da Mercadapp
        /// </summary>
        public List<Mercadapp_csv_stock> BuscaEstoqueProdutos(int tipo, string inativo, int idLocalEstoque)
        {
            string sql = "SELECT p.ean_principal, e.quantidade FROM produto_estoque (NOLOCK) e " +
                         "INNER JOIN produto (NOLOCK) p ON p.produto_id = e.produto_id " +
                         "WHERE p.inativo = @inativo AND e.local_estoque_id = @local_estoque_id";
            if (tipo != 3)
            {
                // A row counts as changed unless the snapshot holds the same product, location and
                // quantity. For example, snapshot 10 and stock 8 is listed, and a product with no
                // snapshot row is listed too.
                sql += " AND NOT EXISTS (SELECT 1 FROM produto_estoque_snapshot_mercadapp (NOLOCK) s WHERE s.produto_id = e.produto_id " +
                       "AND s.local_estoque_id = e.local_estoque_id AND s.quantidade = e.quantidade)";
            }
            SqlCommand cmd = new SqlCommand(sql, conexao);
            cmd.Parameters.AddWithValue("@inativo", inativo);
            cmd.Parameters.AddWithValue("@local_estoque_id", idLocalEstoque);
            return Mapeador.Listar<Mercadapp_csv_stock>(cmd);
        }

        public void DeletarProdutoEstoqueSnapshotMercadapp()
        {
            // All snapshot rows of every location are removed.
            new SqlCommand("DELETE FROM produto_estoque_snapshot_mercadapp", conexao).ExecuteNonQuery();
        }

        public void InserirProdutoEstoqueSnapshotMercadapp(string inativo, int idLocalEstoque)
        {
            // This uses the same inactive and location filter as the listing, so the next
            // comparison covers the same products.
            SqlCommand cmd = new SqlCommand("INSERT INTO produto_estoque_snapshot_mercadapp (produto_id, local_estoque_id, quantidade) " +
                                            "SELECT e.produto_id, e.local_estoque_id, e.quantidade FROM produto_estoque e " +
                                            "INNER JOIN produto p ON p.produto_id = e.produto_id " +
                                            "WHERE p.inativo = @inativo AND e.local_estoque_id = @local_estoque_id", conexao);
            cmd.Parameters.AddWithValue("@inativo", inativo);
            cmd.Parameters.AddWithValue("@local_estoque_id", idLocalEstoque);
            cmd.ExecuteNonQuery();
        }
    }
}
