/*
 * Plain data for one Pix payment, tying company, terminal and outgoing-invoice ids to its amount,
 * timestamps, sync flag and statuses.
 */
using System;

namespace POJOS
{
    public class TransacaoPix
    {
        public int empresa_id { get; set; }
        public int terminal_id { get; set; }
        public int nf_saida_id { get; set; }
        public string integradora { get; set; }
        public decimal valor { get; set; }
        public DateTime data_cadastro { get; set; }
        /// <summary>
        /// This is non-nullable, so a transaction that is not yet approved holds DateTime.MinValue
        /// unless a value is assigned.
        /// </summary>
        public DateTime data_aprovacao { get; set; }
        public string sincronizado { get; set; }
        public string status_transacao_local { get; set; }
        public string status { get; set; }
        public string transacao_uuid { get; set; }
    }
}
