using System.Configuration;
using System.Data.SqlClient;

namespace DB
{
    /// <summary>
    /// Conexao com o SQL Server; a string de conexao "ConexaoSql" vem do App.config do programa
    /// </summary>
    public class ConexaoSql
    {
        private SqlConnection conexao;

        public SqlConnection Open()
        {
            conexao = new SqlConnection(ConfigurationManager.ConnectionStrings["ConexaoSql"].ConnectionString);
            conexao.Open();
            return conexao;
        }

        public void Close()
        {
            conexao.Close();
        }
    }
}
