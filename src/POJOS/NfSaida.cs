/*
 * Holds the series and number of one outgoing invoice as plain data.
 */
namespace POJOS
{
    public class NfSaida
    {
        public string serie { get; set; }
        public int numero_nota { get; set; }
    }
}
