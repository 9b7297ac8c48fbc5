/*
 * Client for a payment HTTP API at the host in url_base over HTTPS. It fetches and refreshes
 * tokens, creates orders, reads them by id, and cancels or refunds them. Each method builds and
 * disposes its own HttpClient, assigns TLS 1.2 to ServicePointManager and adds a Bearer header
 * from Params: tokenBasic for the refresh call, token for the order calls. Json.NET parses
 * responses into TokenRede or PagamentoRede, and order results are stamped with the HTTP status
 * name and reason phrase. Failure handling differs per method, and the Sync variants block on the
 * same calls with Wait and Result.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using PixGateway.Entity;
using PixGateway.Entity.RedeShiPay;
using Newtonsoft.Json;

namespace PixGateway.Service.RedeShiPay
{
    /// <summary>
    /// Has no fields, so each call depends only on its Params argument.
    /// </summary>
    class PagamentoServiceRede
    {

        /// <summary>
        /// Exchanges access_key, secret_key and client_id for a TokenRede via POST /pdvauth,
        /// blocking on the task. A 2xx or 403 body is parsed. Any other status leaves the result
        /// null and ends in the generic exception thrown after the finally.
        /// </summary>
        public TokenRede PostTokenAccess(Params _Params)
        {

            // Assigns the static, process-wide ServicePointManager value on every call; it is not
            // a per-client option.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpClient httpClient = new HttpClient();
            TokenRede tokenRede = null;
            try
            {
                var access_data = new
                {
                    access_key = _Params.access_key,
                    secret_key = _Params.secret_key,
                    client_id = _Params.client_id

                };

                // Serialized as {"access_key":...,"secret_key":...,"client_id":...} in UTF-8 with
                // a JSON content type.
                var content = new StringContent(JsonConvert.SerializeObject(access_data), Encoding.UTF8, "application/json");


                var task = httpClient.PostAsync(requestUri: $"https://{_Params.url_base}/pdvauth", content: content);
                // Wait rethrows request failures wrapped in AggregateException, which the catch
                // below logs and rethrows unchanged.
                task.Wait();
                HttpResponseMessage response = task.Result;

                if (response.IsSuccessStatusCode)
                {

                    tokenRede = JsonConvert.DeserializeObject<TokenRede>(response.Content.ReadAsStringAsync().Result);

                }
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    // The 403 body is still parsed, so the caller gets a TokenRede holding
                    // whatever fields the error body matched instead of an exception.
                    Console.WriteLine("A requisição não foi bem-sucedida. Código de status: " + response.StatusCode);
                    tokenRede = JsonConvert.DeserializeObject<TokenRede>(response.Content.ReadAsStringAsync().Result);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Ocorreu um erro durante a requisição: " + ex.Message);
                throw;
            }
            finally
            {
                // Runs on every path, including when the catch rethrows.
                httpClient.Dispose();
            }

            // Reached with null after a status other than 2xx or 403, or when the parsed body was
            // null.
            if (tokenRede == null)
            {
                throw new Exception("Ocorreu um erro ao gerar o objeto de pagamento");
            }
            return tokenRede;
        }


        /// <summary>
        /// Uses the same parse rules as PostTokenAccess, but it authenticates with
        /// _Params.tokenBasic and POSTs an empty JSON object "{}" to /refresh-token. Request
        /// exceptions are only logged here, so a network failure also surfaces as the generic
        /// exception below instead of the original error.
        /// </summary>
        public async Task<TokenRede> PostTokenRefresh(Params _Params)
        {

            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            HttpClient httpClient = new HttpClient();
            TokenRede tokenRede = null;
            try
            {
                HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(new
                {

                }), Encoding.UTF8, "application/json");

                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + _Params.tokenBasic);


                HttpResponseMessage response = await httpClient.PostAsync(requestUri: $"https://{_Params.url_base}/refresh-token", content: httpContent);

                if (response.IsSuccessStatusCode)
                {
                    // Blocks on Result to read the body, even inside this async method.
                    string validResult = response.Content.ReadAsStringAsync().Result;
                    tokenRede = JsonConvert.DeserializeObject<TokenRede>(validResult);
                }
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    Console.WriteLine("A requisição não foi bem-sucedida. Código de status: " + response.StatusCode);
                    string InvalidResult = response.Content.ReadAsStringAsync().Result;
                    tokenRede = JsonConvert.DeserializeObject<TokenRede>(InvalidResult);
                }
               
            }
            catch (Exception ex)
            {
                // Not rethrown: control continues to the null check.
                Console.WriteLine("Ocorreu um erro durante a requisição: " + ex.Message);
            }
            finally
            {
                httpClient.Dispose();
            }

            if (tokenRede == null)
            {
                throw new Exception("Ocorreu um erro ao gerar o objeto de pagamento");
            }
            
            return tokenRede;
        }




       

        /// <summary>
        /// Creates an order with POST /orderv and returns it stamped with the status. Any non-2xx
        /// status throws "code - reason"; a 401, for example, becomes "401 - Unauthorized".
        /// </summary>
        public async Task<PagamentoRede> PostPagamento(Params _Params)
        {
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            HttpClient httpClient = new HttpClient();
            PagamentoRede pagamento = null;

            try
            {

                // The body carries showQrCode as the string "false", the webhook URL, the expiry,
                // one item of quantity 1, the wallet as payer and the amount. With a single item
                // of quantity 1, totalAmount equals the item amount. Every request sends the same
                // merchantOrderNumber literal.
                HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(new
                {

                    showQrCode = "false",
                    urlNotification = _Params.url_webhook,
                    dateTimeExpiration = _Params.dateTime_expiration,
                    items = new[]
                    {
                         new
                        {
                            description = _Params.description,
                            quantity= 1,
                            amount = _Params.transaction_amount,
                        },
                    },
                    payer = _Params.wallet,
                    merchantOrderNumber = "pedido-qualquer-123",
                    totalAmount = _Params.transaction_amount,

                }), Encoding.UTF8, "application/json");


                // Added to the DefaultRequestHeaders of this short-lived client, so it applies
                // only to this call.
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + _Params.token);

                HttpResponseMessage response = await httpClient.PostAsync(requestUri: $"https://{_Params.url_base}/orderv", content: httpContent);
                if (response.IsSuccessStatusCode)
                {
                    pagamento = JsonConvert.DeserializeObject<PagamentoRede>(response.Content.ReadAsStringAsync().Result);
                    // HttpStatusCode.ToString gives the enum name, so 201 is stored as "Created"
                    // and 200 as "OK"; statusRequest holds the server's reason phrase.
                    pagamento.statusCode = response.StatusCode.ToString();
                    pagamento.statusRequest = response.ReasonPhrase;
                }
                else
                {
                    // Thrown inside the try, so it passes through the catch below, which rethrows
                    // the same exception object.
                    throw new Exception($"{(int)response.StatusCode} - {response.ReasonPhrase}");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                httpClient.Dispose();
            }

            return pagamento;
        }


        /// <summary>
        /// Blocking counterpart that posts to /order instead of /orderv and sends neither
        /// showQrCode nor dateTimeExpiration. Its success and failure rules match PostPagamento.
        /// </summary>
        public PagamentoRede PostPagamentoSync(Params _Params)
        {
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;



            HttpClient httpClient = new HttpClient();
            PagamentoRede pagamento = null;

            try
            {

                HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(new
                {

                    items = new[]
                    {
                         new
                        {
                            description = _Params.description,
                            quantity= 1,
                            amount = _Params.transaction_amount,
                        },
                    },
                    payer = _Params.wallet,
                    merchantOrderNumber = "pedido-qualquer-123",
                    urlNotification = _Params.url_webhook,
                    totalAmount = _Params.transaction_amount,

                   

                }), Encoding.UTF8, "application/json");

              

                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + _Params.token);

                var httpMessage = httpClient.PostAsync(requestUri: $"https://{_Params.url_base}/order", content: httpContent);
                // Request failures come out of Wait as AggregateException, and the catch below
                // rethrows them as such.
                httpMessage.Wait();
                var response = httpMessage.Result;

                if (response.IsSuccessStatusCode)
                {
                    pagamento = JsonConvert.DeserializeObject<PagamentoRede>(response.Content.ReadAsStringAsync().Result);
                    pagamento.statusCode = response.StatusCode.ToString();
                    pagamento.statusRequest = response.ReasonPhrase;
                }
                else
                {
                    // A 500, for example, gives "500 - Internal Server Error".
                    throw new Exception($"{(int)response.StatusCode} - {response.ReasonPhrase}");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                httpClient.Dispose();
            }

            return pagamento;
        }


        /// <summary>
        /// Reads one order with GET /order/{id}. A 2xx body is parsed and stamped, and any other
        /// status throws "code - reason". All four catch blocks rethrow the exception they caught,
        /// so they don't change what the caller sees.
        /// </summary>
        public async Task<PagamentoRede> GetPagamentoById(Params _Params)
        {
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpClient httpClient = new HttpClient();
            // Starts as an empty object rather than null, but every path either replaces it with
            // the parsed body or throws.
            PagamentoRede pagamento = new PagamentoRede();
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;


                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + _Params.token);

                HttpResponseMessage response = await httpClient.GetAsync(requestUri: $"https://{_Params.url_base}/order/{_Params.id}");

                if (response.IsSuccessStatusCode)
                {
                    pagamento = JsonConvert.DeserializeObject<PagamentoRede>(response.Content.ReadAsStringAsync().Result);
                    pagamento.statusCode = response.StatusCode.ToString();
                    pagamento.statusRequest = response.ReasonPhrase;

                }
                else
                {
                    throw new Exception($"{(int)response.StatusCode} - {response.ReasonPhrase}");

                }
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (ProtocolViolationException ex)
            {
                throw ex;
            }
            catch (ArgumentException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                httpClient.Dispose();
            }

            return pagamento;
        }



        /// <summary>
        /// Blocking read of /order/{id}. Unlike GetPagamentoById, it also returns a parsed 403 body
        /// and wraps most other failures in a new exception.
        /// </summary>
        public PagamentoRede GetPagamentoByIdSync(Params _Params)
        {
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpClient httpClient = new HttpClient();
            PagamentoRede pagamento = new PagamentoRede();
            try
            {

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;


                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + _Params.token);

                var task = httpClient.GetAsync(requestUri: $"https://{_Params.url_base}/order/{_Params.id}");
                // Failures from Wait arrive wrapped in AggregateException, so they skip the
                // WebException, ProtocolViolationException and ArgumentException handlers and
                // reach the general catch.
                task.Wait();

                HttpResponseMessage response = task.Result;

                if (response.IsSuccessStatusCode)
                {
                    
                    pagamento = JsonConvert.DeserializeObject<PagamentoRede>(response.Content.ReadAsStringAsync().Result);
                    pagamento.statusCode = response.StatusCode.ToString();
                    pagamento.statusRequest = response.ReasonPhrase;


                }
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    // The 403 body is returned stamped "Forbidden", so callers must check
                    // statusCode to tell it apart from a real order.
                    Console.WriteLine("A requisição não foi bem-sucedida. Código de status: " + response.StatusCode);
                    pagamento = JsonConvert.DeserializeObject<PagamentoRede>(response.Content.ReadAsStringAsync().Result);
                    pagamento.statusCode = response.StatusCode.ToString();
                    pagamento.statusRequest = response.ReasonPhrase;
                }
                else
                {
                    // Caught just below by the general handler, so a 404 reaches the caller as
                    // "Ocorreu um erro ao dividir 404 - Not Found" with this exception as
                    // InnerException.
                    throw new Exception($"{(int)response.StatusCode} - {response.ReasonPhrase}");
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine("Erro ao fazer a solicitação HTTP: " + ex.Message);
                throw ex;

            }
            catch (ProtocolViolationException ex)
            {
                Console.WriteLine("Violacao do protocolo HTTP: " + ex.Message);
                throw ex;
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine("Argumento inválido: " + ex.Message);
                throw ex;
            }

            catch (Exception ex)
            {

                // Keeps the original exception as InnerException behind the prefixed message.
                throw new Exception("Ocorreu um erro ao dividir " + ex.Message, ex);
            }
            finally
            {
                httpClient.Dispose();
            }

            return pagamento;
        }



        /// <summary>
        /// Cancels an order with DELETE /order/{id}. Every response status, success or not, is
        /// parsed and stamped, so the caller must read statusCode to learn the outcome.
        /// </summary>
        public async Task<PagamentoRede> DeletePagamentoById(Params _Params)
        {
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpClient httpClient = new HttpClient();
            PagamentoRede pagamento = null;
            try
            {

                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + _Params.token);

                HttpResponseMessage response = await httpClient.DeleteAsync(requestUri: $"https://{_Params.url_base}/order/{_Params.id}");

                if (response.IsSuccessStatusCode)
                {
                    string validResult = response.Content.ReadAsStringAsync().Result;
                    pagamento = JsonConvert.DeserializeObject<PagamentoRede>(validResult);
                    pagamento.statusCode = response.StatusCode.ToString();
                    pagamento.statusRequest = response.ReasonPhrase;


                }
                else
                {
                    // The error body is parsed into PagamentoRede exactly like a success body.
                    Console.WriteLine("A requisição não foi bem-sucedida. Código de status: " + response.StatusCode);
                    string InvalidResult = response.Content.ReadAsStringAsync().Result;
                    pagamento = JsonConvert.DeserializeObject<PagamentoRede>(InvalidResult);
                    pagamento.statusCode = response.StatusCode.ToString();
                    pagamento.statusRequest = response.ReasonPhrase;
                }

            }
            catch (WebException ex)
            {
                // This handler and the next two log and swallow their exception, leaving pagamento
                // null so the generic exception below is thrown instead.
                Console.WriteLine("Erro ao fazer a solicitação HTTP: " + ex.Message);
            }
            catch (ProtocolViolationException ex)
            {
                Console.WriteLine("Violacao do protocolo HTTP: " + ex.Message);
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine("Argumento inválido: " + ex.Message);
            }
            catch (Exception ex)
            {
                // Anything else is logged and rethrown, including the HttpRequestException that
                // HttpClient raises for network failures and any failure while stamping a body
                // that parsed to null.
                Console.WriteLine("Ocorreu um erro durante a requisição: " + ex.Message);
                throw;
            }
            finally
            {
                httpClient.Dispose();
            }

            // Null here only after one of the three swallowed exception types.
            if (pagamento == null)
            {
                throw new Exception("Ocorreu um erro ao gerar o objeto de pagamento");
            }
            return pagamento;
        }


        /// <summary>
        /// Refunds an order with DELETE /order/{id}/refund, sending the JSON body {"refundAmount":
        /// transaction_amount}. Every status is parsed and stamped, and every exception is logged
        /// and swallowed, so any failure reaches the caller only as the generic exception below.
        /// </summary>
        public async Task<PagamentoRede> DeletePagamentoByIdForRefund(Params _Params)
        {
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            HttpClient httpClient = new HttpClient();
            PagamentoRede pagamento = null;
            try
            {
                HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(new
                {

                    refundAmount = _Params.transaction_amount,


                }), Encoding.UTF8, "application/json");



                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + _Params.token);


                // Built as an HttpRequestMessage because HttpClient.DeleteAsync takes no request
                // body.
                var Request = new HttpRequestMessage
                {
                    Method = HttpMethod.Delete,
                    RequestUri = new Uri($"https://{_Params.url_base}/order/{_Params.id}/refund"),
                    Content = httpContent
                };
                var response = await httpClient.SendAsync(Request);

                if (response.IsSuccessStatusCode)
                {
                    string validResult = response.Content.ReadAsStringAsync().Result;
                    pagamento = JsonConvert.DeserializeObject<PagamentoRede>(validResult);
                    pagamento.statusCode = response.StatusCode.ToString();
                    pagamento.statusRequest = response.ReasonPhrase;
                }
                else
                {
                    Console.WriteLine("A requisição não foi bem-sucedida. Código de status: " + response.StatusCode);
                    string InvalidResult = response.Content.ReadAsStringAsync().Result;
                    pagamento = JsonConvert.DeserializeObject<PagamentoRede>(InvalidResult);
                    pagamento.statusCode = response.StatusCode.ToString();
                    pagamento.statusRequest = response.ReasonPhrase;
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine("Erro ao fazer a solicitação HTTP: " + ex.Message);
            }
            catch (ProtocolViolationException ex)
            {
                Console.WriteLine("Violacao do protocolo HTTP: " + ex.Message);
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine("Argumento inválido: " + ex.Message);
            }
            catch (Exception ex)
            {
                // Unlike DeletePagamentoById, this general case is not rethrown either.
                Console.WriteLine("Ocorreu um erro durante a requisição: " + ex.Message);
            }
            finally
            {
                httpClient.Dispose();
            }
            // Null here after any caught exception. That includes a body that parsed to null,
            // because the stamping line then throws into the catch.
            if (pagamento == null)
            {
                throw new Exception("Ocorreu um erro ao gerar o objeto de pagamento");
            }
            return pagamento;
        }


        /// <summary>
        /// Blocking twin of DeletePagamentoByIdForRefund with the same request and response
        /// handling; only the general catch behaves differently.
        /// </summary>
        public PagamentoRede DeletePagamentoByIdForRefundSync(Params _Params)
        {

            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            HttpClient httpClient = new HttpClient();
            PagamentoRede pagamento = null;
            try
            {

                HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(new
                {

                    refundAmount = _Params.transaction_amount,


                }), Encoding.UTF8, "application/json");



                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + _Params.token);


                var Request = new HttpRequestMessage
                {
                    Method = HttpMethod.Delete,
                    RequestUri = new Uri($"https://{_Params.url_base}/order/{_Params.id}/refund"),
                    Content = httpContent
                };


                var task = httpClient.SendAsync(Request);
                // Failures from Wait arrive as AggregateException, so they reach the general catch
                // rather than the three specific ones.
                task.Wait();

                HttpResponseMessage response = task.Result;


                if (response.IsSuccessStatusCode)
                {
                    pagamento = JsonConvert.DeserializeObject<PagamentoRede>(response.Content.ReadAsStringAsync().Result);
                    pagamento.statusCode = response.StatusCode.ToString();
                    pagamento.statusRequest = response.ReasonPhrase;

                }
                else
                {
                    Console.WriteLine("A requisição não foi bem-sucedida. Código de status: " + response.StatusCode);
                    pagamento = JsonConvert.DeserializeObject<PagamentoRede>(response.Content.ReadAsStringAsync().Result);
                    pagamento.statusCode = response.StatusCode.ToString();
                    pagamento.statusRequest = response.ReasonPhrase;
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine("Erro ao fazer a solicitação HTTP: " + ex.Message);
            }
            catch (ProtocolViolationException ex)
            {
                Console.WriteLine("Violacao do protocolo HTTP: " + ex.Message);
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine("Argumento inválido: " + ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Ocorreu um erro durante a requisição: " + ex.Message);
                // Rethrown as a new exception whose message is "Erro: " plus the original message,
                // without the original attached as InnerException.
                throw new Exception("Erro: " + ex.Message);

            }
            finally
            {
                httpClient.Dispose();
            }
            // Null here only after one of the three swallowed exception types.
            if (pagamento == null)
            {
                throw new Exception("Ocorreu um erro ao gerar o objeto de pagamento");
            }
            return pagamento;
        }

        /// <summary>
        /// Blocking cancel with DELETE /order/{id}, built as an HttpRequestMessage with no body.
        /// Every status is parsed and stamped, and every exception is logged and swallowed, so
        /// failures surface only as the generic exception below.
        /// </summary>
        public PagamentoRede DeletePagamentoByIdSync(Params _Params)
        {

            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            HttpClient httpClient = new HttpClient();
            PagamentoRede pagamento = null;
            try
            {


                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + _Params.token);


                var Request = new HttpRequestMessage
                {
                    Method = HttpMethod.Delete,
                    RequestUri = new Uri($"https://{_Params.url_base}/order/{_Params.id}"),

                };


                var task = httpClient.SendAsync(Request);
                task.Wait();

                HttpResponseMessage response = task.Result;


                if (response.IsSuccessStatusCode)
                {
                    pagamento = JsonConvert.DeserializeObject<PagamentoRede>(response.Content.ReadAsStringAsync().Result);
                    pagamento.statusCode = response.StatusCode.ToString();
                    pagamento.statusRequest = response.ReasonPhrase;

                }
                else
                {
                    // Non-2xx bodies are returned like successes; statusCode tells them apart.
                    Console.WriteLine("A requisição não foi bem-sucedida. Código de status: " + response.StatusCode);
                    pagamento = JsonConvert.DeserializeObject<PagamentoRede>(response.Content.ReadAsStringAsync().Result);
                    pagamento.statusCode = response.StatusCode.ToString();
                    pagamento.statusRequest = response.ReasonPhrase;
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine("Erro ao fazer a solicitação HTTP: " + ex.Message);
            }
            catch (ProtocolViolationException ex)
            {
                Console.WriteLine("Violacao do protocolo HTTP: " + ex.Message);
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine("Argumento inválido: " + ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Ocorreu um erro durante a requisição: " + ex.Message);
            }
            finally
            {
                httpClient.Dispose();
            }

            // Null here after any caught exception, since none is rethrown.
            if (pagamento == null)
            {
                throw new Exception("Ocorreu um erro ao gerar o objeto de pagamento");
            }
            return pagamento;
        }
    }
}
