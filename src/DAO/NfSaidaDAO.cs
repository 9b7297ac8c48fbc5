/*
 * Loads only the requested columns of one nf_saida row into an NfSaida, or returns null when the
 * id is not found.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using POJOS;

namespace DAO
{
    public class NfSaidaDAO
    {
        private readonly SqlConnection conexao;

        public NfSaidaDAO(SqlConnection conexao)
        {
            this.conexao = conexao;
        }

        /// <summary>
        /// Os campos pedidos da nota, ou null se ela nao existir
        /// </summary>
        public NfSaida LocalizarRegistroByIdNfSaida(int idNfSaida, List<string> campos)
        {
            // campos are joined as given, so ["a", "b"] yields "SELECT a, b FROM ...". An empty
            // list produces a statement the server rejects.
            SqlCommand cmd = new SqlCommand("SELECT " + string.Join(", ", campos) + " FROM nf_saida (NOLOCK) WHERE nf_saida_id = @nf_saida_id", conexao);
            cmd.Parameters.AddWithValue("@nf_saida_id", idNfSaida);
            return Mapeador.Listar<NfSaida>(cmd).FirstOrDefault();
        }
    }
}
