using System.Net.Http;
using System.Threading.Tasks;

namespace PixGateway.Service.RedeShiPay
{
    /// <summary>
    /// Chamadas do HttpClient com o endereco nomeado "url", como o PagamentoServiceRede as faz
    /// </summary>
    static class HttpClientExtensions
    {
        public static Task<HttpResponseMessage> PostAsync(this HttpClient httpClient, string url, HttpContent content)
        {
            return httpClient.PostAsync(requestUri: url, content: content);
        }

        public static Task<HttpResponseMessage> GetAsync(this HttpClient httpClient, string url)
        {
            return httpClient.GetAsync(requestUri: url);
        }

        public static Task<HttpResponseMessage> DeleteAsync(this HttpClient httpClient, string url)
        {
            return httpClient.DeleteAsync(requestUri: url);
        }
    }
}
