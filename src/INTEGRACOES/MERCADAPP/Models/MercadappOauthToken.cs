/*
 * Models for the OAuth password-grant token request and its response. Patch copies the access
 * token and token type from a newer response into this instance, so code holding the instance uses
 * the new token.
 */
namespace MERCADAPP
{
    public class MercadappOauthTokenBody
    {
        public string grant_type { get; set; }
        public string scope { get; set; }
        public string client_id { get; set; }
        public string username { get; set; }
        public string password { get; set; }
    }

    public class MercadappOauthTokenResponse
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        /// <summary>
        /// Nunca vem da resposta
        /// </summary>
        public bool expired { get; private set; }

        /// <summary>
        /// Only the two token fields are copied; expired is not touched. A null resposta throws
        /// NullReferenceException.
        /// </summary>
        public void Patch(MercadappOauthTokenResponse resposta)
        {
            access_token = resposta.access_token;
            token_type = resposta.token_type;
        }
    }
}
