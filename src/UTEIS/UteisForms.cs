/*
 * Static helpers for the forms: the database server clock, timestamped log lines, quoting comma
 * lists, file and folder operations, the local UTC offset and audit inserts. The three log methods
 * all end in GerarTXT, which serialises appends through one shared lock. Each database helper
 * opens its own ConexaoSql connection and disposes it when its using block ends.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DB;

namespace UTEIS
{
    public static class UteisForms
    {
        /// <summary>
        /// Every GerarTXT call shares this lock, but it only guards writers inside this process,
        /// not other programs appending to the same file.
        /// </summary>
        private static readonly object travaArquivo = new object();

        /// <summary>
        /// Data e hora do servidor de banco de dados
        /// </summary>
        public static DateTime DataServidor()
        {
            using (SqlConnection conexao = new ConexaoSql().Open())
            {
                SqlCommand cmd = new SqlCommand("SELECT GETDATE()", conexao);
                // ExecuteScalar returns the first column of the first row, so the time comes from
                // the server's clock rather than the local machine's.
                return Convert.ToDateTime(cmd.ExecuteScalar());
            }
        }

        public static void ArquivoLog(string arquivo, string mensagem)
        {
            // The timestamp comes from the local clock, not DataServidor, written as
            // day/month/year with 24-hour time.
            GerarTXT(arquivo, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - " + mensagem);
        }

        public static void ArquivoLogAuto(string arquivo, string mensagem, string metodo)
        {
            ArquivoLog(arquivo, "[" + metodo + "] " + mensagem);
        }

        public static void ArquivoLogErros(string tela, string metodo, string mensagem)
        {
            // The error log always goes to LogErros.txt beside the executable.
            ArquivoLog(Application.StartupPath + "\\LogErros.txt", tela + " - " + metodo + " - " + mensagem);
        }

        /// <summary>
        /// "a,b" para "'a','b'"
        /// </summary>
        public static string AdicionarAspasSimples(string lista)
        {
            // Each item is trimmed and has its single quotes doubled before it is wrapped, so "a,
            // b'c" becomes 'a','b''c'. Empty input yields '', and null input throws on Split.
            return string.Join(",", lista.Split(',').Select(item => "'" + item.Trim().Replace("'", "''") + "'"));
        }

        public static void CriarPasta(string pasta)
        {
            // CreateDirectory also creates missing parent folders and does nothing when the folder
            // already exists.
            Directory.CreateDirectory(pasta);
        }

        public static void ApagaArquivo(string arquivo)
        {
            if (File.Exists(arquivo))
            {
                File.Delete(arquivo);
            }
        }

        public static bool ExisteArquivo(string arquivo)
        {
            return File.Exists(arquivo);
        }

        /// <summary>
        /// Acrescenta uma linha ao arquivo, criando a pasta se preciso; as cargas gravam o mesmo log em paralelo
        /// </summary>
        public static void GerarTXT(string arquivo, string linha)
        {
            lock (travaArquivo)
            {
                string pasta = Path.GetDirectoryName(arquivo);
                // A bare file name has no directory part, so no folder is created and the file is
                // written relative to the current directory.
                if (!string.IsNullOrEmpty(pasta))
                {
                    CriarPasta(pasta);
                }
                File.AppendAllText(arquivo, linha + Environment.NewLine);
            }
        }

        /// <summary>
        /// Diferenca do horario local para o UTC em horas
        /// </summary>
        public static int RetornaIntUTC()
        {
            // Only the whole-hour part is kept, so a +5:30 offset gives 5 and -3:30 gives -3.
            // Daylight saving is included because the offset is taken for the current moment.
            return TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours;
        }

        public static void GravarAuditoriaConLocal(string origem, int idOperador, string modulo, string chave)
        {
            using (SqlConnection conexao = new ConexaoSql().Open())
            {
                // GETDATE() stamps the row with the server clock, and the values are passed as
                // parameters, so quotes inside them need no escaping.
                SqlCommand cmd = new SqlCommand("INSERT INTO auditoria (data, origem, operador_id, modulo, chave) VALUES (GETDATE(), @origem, @operador_id, @modulo, @chave)", conexao);
                cmd.Parameters.AddWithValue("@origem", origem);
                cmd.Parameters.AddWithValue("@operador_id", idOperador);
                cmd.Parameters.AddWithValue("@modulo", modulo);
                cmd.Parameters.AddWithValue("@chave", chave);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
