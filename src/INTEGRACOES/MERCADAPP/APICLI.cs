using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace MERCADAPP
{
    public class MercadappClient
    {
        /// <summary>
        /// Base address that every relative request path in this file resolves against, applied to
        /// the HTTP client in the constructor.
        /// </summary>
        public readonly Uri baseUri = new Uri("https://www.merconnect.com.br");
        /// <summary>
        /// A single HttpClient is shared by this client and both managers, so default headers set
        /// on it, such as the version header and the bearer token, apply to every later request.
        /// </summary>
        readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Credentials for the password grant, filled in by the constructor and serialized to JSON
        /// as the body of each login request.
        /// </summary>
        readonly MercadappOauthTokenBody Auth = new MercadappOauthTokenBody();
        /// <summary>
        /// The token object is readonly, so login updates it in place through Patch instead of
        /// replacing it; callers holding this reference see the new values.
        /// </summary>
        public readonly MercadappOauthTokenResponse AccessToken = new MercadappOauthTokenResponse();
        public readonly Mercadapp.OrderManager order;
        public readonly Mercadapp.StockManager stock;
        
        /// <summary>
        /// Nothing is sent here: login happens lazily on the first SendAsync call when AccessToken
        /// reports it has expired, or when LoginAsync is called explicitly.
        /// </summary>
        public MercadappClient(string client_id, string username, string password)
        {
            Auth.grant_type = "password";
            Auth.scope = "api_cli";
            Auth.client_id = client_id;
            Auth.username = username;
            Auth.password = password;
            // Both managers get this client and route all their calls through its SendAsync, so
            // they share its token handling and headers.
            order = new Mercadapp.OrderManager(this);
            stock = new Mercadapp.StockManager(this);

            httpClient.BaseAddress = baseUri;
            // Added once as a default header, so every request, including the token request,
            // carries API version 2.
            httpClient.DefaultRequestHeaders.Add("Merconnect-Api-Version", "2");
        }

        /// <summary>
        /// Central send path: refreshes the token when needed, sends the request, and either
        /// deserializes the JSON body into T or throws with the raw body as the message.
        /// </summary>
        public async Task<T> SendAsync<T>(HttpRequestMessage request)
        {
            // The token endpoint is excluded because LoginAsync sends through this same method;
            // without the check, an expired token would make login call itself again and again.
            if (this.AccessToken.expired && request.RequestUri.OriginalString != "/oauth/token")
            {
                await this.LoginAsync();
            }
            var response = await httpClient.SendAsync(request);
            
            string resultado = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                response.EnsureSuccessStatusCode();
                // Newtonsoft maps the JSON onto T by property name; a body of "null" yields
                // default(T) rather than an exception.
                return JsonConvert.DeserializeObject<T>(resultado);
            }
            else
            {
                throw new Exception(resultado);
            }
        }

        /// <summary>
        /// Posts the stored credentials to the token endpoint and installs the returned token as
        /// the default Authorization header. It returns true on success; on any failure the
        /// exception is rethrown, so callers see an exception rather than false.
        /// </summary>
        public async Task<bool> LoginAsync()
        {
            bool retorno = true;
            try
            {
                StringContent Body = new StringContent(JsonConvert.SerializeObject(Auth));
                Body.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var request = new HttpRequestMessage(HttpMethod.Post, "/oauth/token")
                {
                    Content = Body
                };
                // Goes through SendAsync like any other call; the path check there keeps this
                // request from triggering another login.
                MercadappOauthTokenResponse tokenResponse = await this.SendAsync<MercadappOauthTokenResponse>(request);
                this.AccessToken.Patch(tokenResponse);
                // For example, token_type "Bearer" and access_token "abc" produce the header
                // "Authorization: Bearer abc" on all following requests.
                this.httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(this.AccessToken.token_type, this.AccessToken.access_token);
            }
            catch (Exception)
            {
                retorno = false;
                throw;
            }

            return retorno;
        }
    }
}

namespace Mercadapp
{
    using MERCADAPP;

    /// <summary>
    /// Wraps the order endpoints. Each method builds a request with a relative path and hands it to
    /// the shared client.
    /// </summary>
    public class OrderManager
    {
        public readonly MercadappClient client;

        public OrderManager(MercadappClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Returns the client's task directly without awaiting it, so HTTP and deserialization
        /// errors surface only when the caller awaits.
        /// </summary>
        public Task<MercadappApiPostOrdersResponse> FetchAsync()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/apicli/v2/orders");
            return this.client.SendAsync<MercadappApiPostOrdersResponse>(request);
        }

        /// <summary>
        /// Sends the given number as the order's code_erp field via PATCH. The target order id is
        /// not a parameter: it is read from the static MercadappController.mercadappPedido, which
        /// must be set before this is called.
        /// </summary>
        public async Task<send_number_order> EnviarNumeroOrcamento(string numeroOrcamento)
        {      
            // The anonymous object serializes to {"order":{"code_erp":"<numeroOrcamento>"}}.
            var content = JsonConvert.SerializeObject(new { order = new { code_erp = numeroOrcamento } });

            // The HttpMethod is built from the string because a PATCH constant is not available on
            // every HttpMethod version.
            var request = new HttpRequestMessage(new HttpMethod("PATCH"), string.Format("/apicli/v2/orders/{0}", Mercadapp.Controler.MercadappController.mercadappPedido.id));
            request.Content = new StringContent(content, Encoding.UTF8, "application/json");
            var enviarMercadapp = await this.client.SendAsync<send_number_order>(request);
            return enviarMercadapp;
        }

    }

    /// <summary>
    /// Uploads CSV files as batch jobs. Every method posts to the same endpoint and differs only in
    /// the batch[kind] value and the attachment file name.
    /// </summary>
    public class StockManager
    {
        public readonly MercadappClient client;
        public StockManager(MercadappClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Posts the file with kind csv_set_no_longer_sold.
        /// </summary>
        public Task<MercadappApiBatchesResponse> CsvProductsInativos(string filePath)
        {
            
            // The whole file is read into memory before the request is built; a missing or
            // unreadable path throws here, before any network call.
            var byteArrayContent = new ByteArrayContent(System.IO.File.ReadAllBytes(filePath));
            var multipartFormDataContent = new MultipartFormDataContent();
            multipartFormDataContent.Add(new StringContent("csv_set_no_longer_sold"), "batch[kind]");
            // The server receives the fixed name csv_set_no_longer_sold.csv whatever the local
            // file is called; only the file's bytes come from filePath.
            multipartFormDataContent.Add(byteArrayContent, "batch[attachment]", "csv_set_no_longer_sold.csv");            
            var request = new HttpRequestMessage(HttpMethod.Post, "/apicli/v2/batches")
            {
                Content = multipartFormDataContent
            };
            return this.client.SendAsync<MercadappApiBatchesResponse>(request);
        }

        /// <summary>
        /// Same upload pattern with kind csv_create_products.
        /// </summary>
        public Task<MercadappApiBatchesResponse> CsvCreateProducts(string filePath)
        {            
            var byteArrayContent = new ByteArrayContent(System.IO.File.ReadAllBytes(filePath));
            var multipartFormDataContent = new MultipartFormDataContent();
            multipartFormDataContent.Add(new StringContent("csv_create_products"), "batch[kind]");
            multipartFormDataContent.Add(byteArrayContent, "batch[attachment]", "csv_create_products.csv");            
            var request = new HttpRequestMessage(HttpMethod.Post, "/apicli/v2/batches")
            {
                Content = multipartFormDataContent
            };
            return this.client.SendAsync<MercadappApiBatchesResponse>(request);
        }

        /// <summary>
        /// Same upload pattern with kind csv_offer_schedule.
        /// </summary>
        public Task<MercadappApiBatchesResponse> CsvOfferSchedule(string filePath)
        {
            
            var byteArrayContent = new ByteArrayContent(System.IO.File.ReadAllBytes(filePath));
            var multipartFormDataContent = new MultipartFormDataContent();
            multipartFormDataContent.Add(new StringContent("csv_offer_schedule"), "batch[kind]");
            multipartFormDataContent.Add(byteArrayContent, "batch[attachment]", "csv_offer_schedule.csv");
            
            var request = new HttpRequestMessage(HttpMethod.Post, "/apicli/v2/batches")
            {
                Content = multipartFormDataContent
            };
            return this.client.SendAsync<MercadappApiBatchesResponse>(request);
        }

        /// <summary>
        /// Same upload pattern with kind csv_msc_offer_schedule.
        /// </summary>
        public Task<MercadappApiBatchesResponse> CsvMscOfferSchedule(string filePath)
        {            
            var byteArrayContent = new ByteArrayContent(System.IO.File.ReadAllBytes(filePath));
            var multipartFormDataContent = new MultipartFormDataContent();
            multipartFormDataContent.Add(new StringContent("csv_msc_offer_schedule"), "batch[kind]");
            multipartFormDataContent.Add(byteArrayContent, "batch[attachment]", "csv_msc_offer_schedule.csv");            
            var request = new HttpRequestMessage(HttpMethod.Post, "/apicli/v2/batches")
            {
                Content = multipartFormDataContent
            };
            return this.client.SendAsync<MercadappApiBatchesResponse>(request);
        }

        /// <summary>
        /// Same upload pattern with kind csv_price.
        /// </summary>
        public Task<MercadappApiBatchesResponse> CsvPrice(string filePath)
        {
            
            var byteArrayContent = new ByteArrayContent(System.IO.File.ReadAllBytes(filePath));
            var multipartFormDataContent = new MultipartFormDataContent();
            multipartFormDataContent.Add(new StringContent("csv_price"), "batch[kind]");
            multipartFormDataContent.Add(byteArrayContent, "batch[attachment]", "csv_price.csv");            
            var request = new HttpRequestMessage(HttpMethod.Post, "/apicli/v2/batches")
            {
                Content = multipartFormDataContent
            };
            return this.client.SendAsync<MercadappApiBatchesResponse>(request);
        }

        /// <summary>
        /// Same upload pattern with kind csv_msc_price.
        /// </summary>
        public Task<MercadappApiBatchesResponse> CsvMscPrice(string filePath)
        {
            
            var byteArrayContent = new ByteArrayContent(System.IO.File.ReadAllBytes(filePath));
            var multipartFormDataContent = new MultipartFormDataContent();
            multipartFormDataContent.Add(new StringContent("csv_msc_price"), "batch[kind]");
            multipartFormDataContent.Add(byteArrayContent, "batch[attachment]", "csv_msc_price.csv");            
            var request = new HttpRequestMessage(HttpMethod.Post, "/apicli/v2/batches")
            {
                Content = multipartFormDataContent
            };
            return this.client.SendAsync<MercadappApiBatchesResponse>(request);
        }

        /// <summary>
        /// Same upload pattern with kind csv_stock; the kind string and attachment name must be
        /// changed together when adding a new batch type.
        /// </summary>
        public Task<MercadappApiBatchesResponse> CsvStock(string filePath)
        {
            var byteArrayContent = new ByteArrayContent(System.IO.File.ReadAllBytes(filePath));                                    
            var multipartFormDataContent = new MultipartFormDataContent();
            multipartFormDataContent.Add(new StringContent("csv_stock"), "batch[kind]");
            multipartFormDataContent.Add(byteArrayContent, "batch[attachment]", "csv_stock.csv");            
            var request = new HttpRequestMessage(HttpMethod.Post, "/apicli/v2/batches")
            {
                Content = multipartFormDataContent
            };
            return this.client.SendAsync<MercadappApiBatchesResponse>(request);
        }

        /// <summary>
        /// Same upload pattern with kind csv_msc_stock. As with the other uploads, the batch
        /// response is only deserialized; any error status arrives as an exception from SendAsync.
        /// </summary>
        public Task<MercadappApiBatchesResponse> CsvMscStock(string filePath)
        {            
            var byteArrayContent = new ByteArrayContent(System.IO.File.ReadAllBytes(filePath));
            var multipartFormDataContent = new MultipartFormDataContent();
            multipartFormDataContent.Add(new StringContent("csv_msc_stock"), "batch[kind]");
            multipartFormDataContent.Add(byteArrayContent, "batch[attachment]", "csv_msc_stock.csv");            
            var request = new HttpRequestMessage(HttpMethod.Post, "/apicli/v2/batches")
            {
                Content = multipartFormDataContent
            };
            return this.client.SendAsync<MercadappApiBatchesResponse>(request);
        }

    }
}
