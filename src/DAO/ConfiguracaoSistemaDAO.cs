/*
 * Reads and writes configuracao_sistema rows keyed by parameter name and company id, on a
 * connection the caller has already opened. Atualizar updates first and inserts only when no row
 * matched. LocalizarRegistro maps the matching row through Mapeador, or returns null.
 */
using System.Data.SqlClient;
using System.Linq;
using POJOS;

namespace DAO
{
    public class ConfiguracaoSistemaDAO
    {
        private readonly SqlConnection conexao;

        public ConfiguracaoSistemaDAO(SqlConnection conexao)
        {
            this.conexao = conexao;
        }

        /// <summary>
        /// Grava o valor do parametro da empresa, incluindo o registro se ainda nao existir
        /// </summary>
        public void Atualizar(ConfiguracaoSistema config)
        {
            SqlCommand cmd = new SqlCommand("UPDATE configuracao_sistema SET valor_parametro = @valor_parametro WHERE parametro = @parametro AND empresa_id = @empresa_id", conexao);
            cmd.Parameters.AddWithValue("@valor_parametro", config.ValorParametro);
            cmd.Parameters.AddWithValue("@parametro", config.Parametro);
            cmd.Parameters.AddWithValue("@empresa_id", config.IdEmpresa);
            // ExecuteNonQuery returns the number of affected rows. Zero means this company has no
            // row for the parameter, so the same command and its three parameters are reused for
            // the INSERT.
            if (cmd.ExecuteNonQuery() == 0)
            {
                cmd.CommandText = "INSERT INTO configuracao_sistema (parametro, valor_parametro, empresa_id) VALUES (@parametro, @valor_parametro, @empresa_id)";
                cmd.ExecuteNonQuery();
            }
        }

        public ConfiguracaoSistema LocalizarRegistro(string parametro, int idEmpresa)
        {
            // The aliases make the column names match the ValorParametro and IdEmpresa properties.
            // parametro already matches Parametro because Mapeador ignores case.
            SqlCommand cmd = new SqlCommand("SELECT parametro, valor_parametro AS ValorParametro, empresa_id AS IdEmpresa FROM configuracao_sistema (NOLOCK) " +
                                            "WHERE parametro = @parametro AND empresa_id = @empresa_id", conexao);
            cmd.Parameters.AddWithValue("@parametro", parametro);
            cmd.Parameters.AddWithValue("@empresa_id", idEmpresa);
            // FirstOrDefault gives null when no row matches.
            return Mapeador.Listar<ConfiguracaoSistema>(cmd).FirstOrDefault();
        }
    }
}
