/*
 * Sends JSON requests to a remote HTTP API and turns the JSON replies into whatever type the
 * caller asks for. The constructor picks a homologation or production base path from the dev flag,
 * and every request carries the key in an x-api-key header. Fetch writes an optional UTF-8 body,
 * then reads and deserializes the whole response; Post is Fetch with the POST verb. CodigoOperador
 * starts as "0" and is read by callers to fill payloads.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace INTEGRACOES.CupomVerde
{
    public class ApiClient
    {
        private readonly string apiKey;
        private readonly string apiUrl;
        public string CodigoOperador = "0";

        public ApiClient(string apikey, bool dev = false)
        {
            apiKey = apikey;
            apiUrl = "https://api.cupomverde.com.br/api" + (dev ? "/hom" : "/prod");
        }

        public void SetCodigoOperador(string co) {
            CodigoOperador = co;
        }

        public T Fetch<T>(string endpoint, dynamic body = null, HttpMethod method = null)
        {
            var url = apiUrl + endpoint;

            // ServicePointManager is process-wide, so this forces TLS 1.2 for every HTTP call in
            // the application, not just this one.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var httpWebRequest = WebRequest.CreateHttp(url);

            // With no method given, HttpWebRequest keeps its default GET.
            if (method != null)
            {
                httpWebRequest.Method = method.ToString();
            }

            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Headers.Add("x-api-key", this.apiKey);

            if (body != null)
            {
                var encoding = Encoding.UTF8;
                // A string body is sent as is, so JSON that is already serialized is not
                // serialized a second time.
                var stringed = body is string ? body : JsonConvert.SerializeObject(body);
                var stringedBytes = encoding.GetBytes(stringed);

                // This is a byte count, not a character count: "ã" is one character but two UTF-8
                // bytes.
                httpWebRequest.ContentLength = stringedBytes.Length;

                var stream = httpWebRequest.GetRequestStream();
                stream.Write(stringedBytes, 0, stringedBytes.Length);
                stream.Close();
            }

            // HttpWebRequest throws WebException on an error status, so a failure reaches the
            // caller before any deserialization.
            var httpResponse = httpWebRequest.GetResponse();
            var responseStream = httpResponse.GetResponseStream();

            try
            {
                var json = new StreamReader(responseStream).ReadToEnd();
                return JsonConvert.DeserializeObject<T>(json);
            }
            finally
            {
                responseStream.Close();
                httpResponse.Close();
            }
        }

        public T Post<T>(string endpoint, dynamic body = null)
        {
            return this.Fetch<T>(endpoint, body, HttpMethod.Post);
        }
    }
}
