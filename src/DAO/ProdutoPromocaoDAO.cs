/*
 * Sets the enviar_mercadapp flag on promotions.
 */
using System.Data.SqlClient;

namespace DAO
{
    public class ProdutoPromocaoDAO
    {
        private readonly SqlConnection conexao;

        public ProdutoPromocaoDAO(SqlConnection conexao)
        {
            this.conexao = conexao;
        }

        public void AtualizaFlagOfertaMercadapp(string flag)
        {
            // There is no WHERE clause, so every promotion row of every company is changed.
            SqlCommand cmd = new SqlCommand("UPDATE produto_promocao SET enviar_mercadapp = @flag", conexao);
            cmd.Parameters.AddWithValue("@flag", flag);
            cmd.ExecuteNonQuery();
        }
    }
}
