/*
 * Static client for the tax lookup service. Every request goes through EnviarAsync, which POSTs a
 * JSON body with login and senha headers to one of two endpoints and returns the raw response
 * text. The matching Tratar method then deserializes that text. On the shared endpoint, the body's
 * NomeServico picks the service. GetStatusClienteAsync is the only method that both sends and
 * deserializes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using INTEGRACOES.iMendes.Model;
using Newtonsoft.Json;

namespace INTEGRACOES.iMendes.Services
{
    public static class ApiService
    {
        private const string url_base = "http://consultatributos.com.br:8080/api";
        private const string url_saneamento = url_base + "/v1/public/SaneamentoGrades";
        private const string url_envia_recebe = url_base + "/v1/public/EnviaRecebeDados";
        /// <summary>
        /// One client serves every call. Credentials go on each request message, not on the client,
        /// so calls with different logins do not mix headers.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Envia o corpo em JSON com os cabecalhos login e senha e devolve o corpo da resposta
        /// </summary>
        private static async Task<string> EnviarAsync(string url, object corpo, string login, string senha)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Headers.Add("login", login);
            request.Headers.Add("senha", senha);
            // Newtonsoft serializes the body, so JsonProperty names such as "cabecalho" are used.
            request.Content = new StringContent(JsonConvert.SerializeObject(corpo), Encoding.UTF8, "application/json");

            HttpResponseMessage response = await httpClient.SendAsync(request);
            // Any non-2xx reply throws with its code and reason, for example "401 - Unauthorized",
            // and the body is not read.
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"{(int)response.StatusCode} - {response.ReasonPhrase}");
            }
            return await response.Content.ReadAsStringAsync();
        }

        public static Task<string> EnviarJsonParaApiAsync(RootEnvio root, string login, string senha)
        {
            return EnviarAsync(url_saneamento, root, login, senha);
        }

        public static RespostaApi TratarRespostaApi(string json)
        {
            return JsonConvert.DeserializeObject<RespostaApi>(json);
        }

        /// <summary>
        /// This and EnviarJsonAlteradosApiAsync post to the same endpoint, and the RequisicaoApi
        /// content decides the service. They differ only in which Tratar method the caller uses on
        /// the reply.
        /// </summary>
        public static Task<string> EnviarJsonConsultaDescricaoApiAsync(RequisicaoApi requisicao, string login, string senha)
        {
            return EnviarAsync(url_envia_recebe, requisicao, login, senha);
        }

        public static RetornoConsultaDescricaoApi TratarRespostaConsultaDescricaoApi(string json)
        {
            return JsonConvert.DeserializeObject<RetornoConsultaDescricaoApi>(json);
        }

        public static Task<string> EnviarJsonAlteradosApiAsync(RequisicaoApi requisicao, string login, string senha)
        {
            return EnviarAsync(url_envia_recebe, requisicao, login, senha);
        }

        public static RetornoAlteradosApi TratarRespostaAlteradosApi(string json)
        {
            return JsonConvert.DeserializeObject<RetornoAlteradosApi>(json);
        }

        public static Task<string> EnviarHistoricoAcessoAsync(string cnpj, string login, string senha)
        {
            // Dados carries the CNPJ string itself.
            HistoricoAcessoRequest requisicao = new HistoricoAcessoRequest { NomeServico = "HISTORICO_ACESSO", Dados = cnpj };
            return EnviarAsync(url_envia_recebe, requisicao, login, senha);
        }

        public static HistoricoAcessoResponse TratarRespostaHistoricoAcesso(string json)
        {
            return JsonConvert.DeserializeObject<HistoricoAcessoResponse>(json);
        }

        public static Task<string> EnviarRemoveDevolvidosAsync(string cnpj, List<long> ids, string login, string senha)
        {
            // The ids become Produtos entries, for example [7, 9] becomes Id 7 and Id 9. The
            // result is serialized to a string, so Dados is JSON text nested inside the outer JSON
            // and is encoded twice.
            DadosRemocao dados = new DadosRemocao { Cnpj = cnpj, Produtos = ids.Select(id => new ProdutoRemovido { Id = id }).ToList() };
            RemoveDevolvidosRequest requisicao = new RemoveDevolvidosRequest { NomeServico = "REMOVE_DEVOLVIDOS", Dados = JsonConvert.SerializeObject(dados) };
            return EnviarAsync(url_envia_recebe, requisicao, login, senha);
        }

        public static RemoveDevolvidosResponse TratarRespostaRemoveDevolvidos(string json)
        {
            return JsonConvert.DeserializeObject<RemoveDevolvidosResponse>(json);
        }

        public static async Task<StatusCliente> GetStatusClienteAsync(string cnpj, string login, string senha)
        {
            RequisicaoApi requisicao = new RequisicaoApi { NomeServico = "STATUS_CLIENTE", Dados = cnpj };
            // The response text is deserialized directly into StatusCliente.
            return JsonConvert.DeserializeObject<StatusCliente>(await EnviarAsync(url_envia_recebe, requisicao, login, senha));
        }
    }
}
