/*
 * Pairs the products EnviaProdutos sent with the parsed reply; no JSON names are mapped.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace INTEGRACOES.iMendes.Model
{
    public class RespostaEnvioProdutos
    {
        public List<Produto> ListaProdutosEnviados { get; set; }
        public RespostaApi respostaApi  { get; set; }
    }
}
