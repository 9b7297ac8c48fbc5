/*
 * Stores PIX transactions in transacao_pix. It inserts within the caller's transaction, finds a
 * transaction by uuid, updates one column group chosen by tipo, and lists a terminal's open
 * transactions. status_transacao_local holds the local codes 'T', 'A', 'P' and 'F' described by
 * PixStatus.ConverterStatusTransacao. status holds the status reported for the payment.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using POJOS;

namespace DAO
{
    public class TransacaoPixDAO
    {
        private readonly SqlConnection conexao;

        /// <summary>
        /// The trailing space lets callers append a WHERE clause directly. The names match the
        /// properties Mapeador fills.
        /// </summary>
        private const string camposTransacao = "SELECT empresa_id, terminal_id, nf_saida_id, integradora, valor, data_cadastro, data_aprovacao, " +
                                               "sincronizado, status_transacao_local, status, transacao_uuid FROM transacao_pix (NOLOCK) ";

        public TransacaoPixDAO(SqlConnection conexao)
        {
            this.conexao = conexao;
        }

        public void InserirRegistro(TransacaoPix transacao, SqlTransaction transaction)
        {
            // The command is enlisted in the caller's SqlTransaction, which SqlClient requires
            // while that transaction is open on the connection. data_aprovacao is not inserted;
            // tipo 2 of AtualizarStatus sets it later.
            SqlCommand cmd = new SqlCommand("INSERT INTO transacao_pix (empresa_id, terminal_id, nf_saida_id, integradora, valor, data_cadastro, sincronizado, " +
                                            "status_transacao_local, status, transacao_uuid) VALUES (@empresa_id, @terminal_id, @nf_saida_id, @integradora, @valor, " +
                                            "@data_cadastro, @sincronizado, @status_transacao_local, @status, @transacao_uuid)", conexao, transaction);
            cmd.Parameters.AddWithValue("@empresa_id", transacao.empresa_id);
            cmd.Parameters.AddWithValue("@terminal_id", transacao.terminal_id);
            cmd.Parameters.AddWithValue("@nf_saida_id", transacao.nf_saida_id);
            cmd.Parameters.AddWithValue("@integradora", transacao.integradora);
            cmd.Parameters.AddWithValue("@valor", transacao.valor);
            cmd.Parameters.AddWithValue("@data_cadastro", transacao.data_cadastro);
            cmd.Parameters.AddWithValue("@sincronizado", transacao.sincronizado);
            cmd.Parameters.AddWithValue("@status_transacao_local", transacao.status_transacao_local);
            cmd.Parameters.AddWithValue("@status", transacao.status);
            cmd.Parameters.AddWithValue("@transacao_uuid", transacao.transacao_uuid);
            cmd.ExecuteNonQuery();
        }

        public TransacaoPix LocalizarRegistro(string uuid)
        {
            SqlCommand cmd = new SqlCommand(camposTransacao + "WHERE transacao_uuid = @transacao_uuid", conexao);
            cmd.Parameters.AddWithValue("@transacao_uuid", uuid);
            return Mapeador.Listar<TransacaoPix>(cmd).FirstOrDefault();
        }

        /// <summary>
        /// Tipo 1: status local; tipo 2: data de aprovacao e status da integradora; tipo 3: nota fiscal
        /// </summary>
        public void AtualizarStatus(int tipo, TransacaoPix transacao)
        {
            // The command starts empty, and the branch below supplies the SET part.
            SqlCommand cmd = new SqlCommand("", conexao);
            // Only 1 and 2 are tested; any other tipo, such as 3 or 0, updates nf_saida_id.
            if (tipo == 1)
            {
                cmd.CommandText = "UPDATE transacao_pix SET status_transacao_local = @status_transacao_local";
                cmd.Parameters.AddWithValue("@status_transacao_local", transacao.status_transacao_local);
            }
            else if (tipo == 2)
            {
                cmd.CommandText = "UPDATE transacao_pix SET data_aprovacao = @data_aprovacao, status = @status";
                cmd.Parameters.AddWithValue("@data_aprovacao", transacao.data_aprovacao);
                cmd.Parameters.AddWithValue("@status", transacao.status);
            }
            else
            {
                cmd.CommandText = "UPDATE transacao_pix SET nf_saida_id = @nf_saida_id";
                cmd.Parameters.AddWithValue("@nf_saida_id", transacao.nf_saida_id);
            }
            // The filter is appended after every branch, so only this uuid on this terminal is
            // updated.
            cmd.CommandText += " WHERE transacao_uuid = @transacao_uuid AND terminal_id = @terminal_id";
            cmd.Parameters.AddWithValue("@transacao_uuid", transacao.transacao_uuid);
            cmd.Parameters.AddWithValue("@terminal_id", transacao.terminal_id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Transacoes do terminal ainda em andamento ('T')
        /// </summary>
        public List<TransacaoPix> TransacaoPendente(int idTerminal)
        {
            // Only 'T', in progress.
            return BuscaPorTerminal(camposTransacao + "WHERE terminal_id = @terminal_id AND status_transacao_local = 'T'", idTerminal);
        }

        /// <summary>
        /// Transacoes do terminal ainda nao finalizadas ('F')
        /// </summary>
        public List<TransacaoPix> BuscaTransacaoPendente(int idTerminal)
        {
            // Every state but 'F', so 'T', 'A' and 'P' are all returned.
            return BuscaPorTerminal(camposTransacao + "WHERE terminal_id = @terminal_id AND status_transacao_local <> 'F'", idTerminal);
        }

        /// <summary>
        /// Both pending queries share this helper, which binds the terminal id and maps the rows.
        /// </summary>
        private List<TransacaoPix> BuscaPorTerminal(string sql, int idTerminal)
        {
            SqlCommand cmd = new SqlCommand(sql, conexao);
            cmd.Parameters.AddWithValue("@terminal_id", idTerminal);
            return Mapeador.Listar<TransacaoPix>(cmd);
        }
    }
}
