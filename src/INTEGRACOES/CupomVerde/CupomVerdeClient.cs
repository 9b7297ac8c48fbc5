/*
 * Wraps the API client with calls to a receipt service: looking up a customer document, uploading
 * invoice XML, sending a signed XML and cancelling by key. CupomVerdeClient owns one ApiClient and
 * one Manager and passes itself to Manager, so every operation posts through the same client and
 * reads its operator code. The upload paths fill a missing operator code from that client before
 * posting. The payload classes check document length and Base64-encode XML as soon as values are
 * assigned, and the response classes map JSON fields by name.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace INTEGRACOES.CupomVerde
{
    public class CupomVerdeClient
    {
        public readonly ApiClient api;
        public readonly Manager manager;

        public CupomVerdeClient(string apiKey)
        {
            api = new ApiClient(apiKey);
            manager = new Manager(this);
        }

        /// <summary>
        /// Uploads that bring no operator code of their own pick up this value.
        /// </summary>
        public void SetCodigoOperador(string co)
        {
            api.CodigoOperador = co;
        }

    }

    public class Manager
    {
        private readonly CupomVerdeClient _client;

        public Manager(CupomVerdeClient client)
        {
            _client = client;
        }

        /// <summary>
        /// With a null cpf the body goes out with documento left unset; any other value passes
        /// through the setter, which throws before a request is made if it is not 11 characters
        /// long.
        /// </summary>
        public CupomVerdeUsuarioResponse ConsultaCPF(string cpf = null)
        {
            CupomVerdeUsuario body = new CupomVerdeUsuario();

            if (cpf != null)
            {
                body.Documento = cpf;
            }

            return _client.api.Post<CupomVerdeUsuarioResponse>("/v2/integracao/usuarios", body);
        }

        /// <summary>
        /// Only null is replaced, so an empty string is kept as given. Unlike the bool methods
        /// below, request and parse errors are not caught here and reach the caller.
        /// </summary>
        public CupomVerdeUploadResponse EnviarXML(CupomVerdeUpload doc)
        {
            if (doc.CodigoOperador == null)
            {
                doc.CodigoOperador = _client.api.CodigoOperador;
            }

            return _client.api.Post<CupomVerdeUploadResponse>("/v2/integracao/upload", doc);
        }

        public CupomVerdeUploadResponse EnviarXML(string xml, string cpf = null, List<CupomVerdeComprovantePagamento> cp = null, string co = null)
        {
            // The Xml setter Base64-encodes on assignment, so the raw XML is passed here, not an
            // encoded one.
            var doc = new CupomVerdeUpload
            {
                Xml = xml
            };

            if (cpf != null)
            {
                doc.Cpf = cpf;
            }

            if (cp != null)
            {
                doc.ComprovantesPagamento = cp;
            }

            if (co == null)
            {
                co = _client.api.CodigoOperador;
            }

            doc.CodigoOperador = co;

            return this.EnviarXML(doc);
        }

        public bool EnviarXMLAssinado(string chave, string xml)
        {
            // The dictionary skips the Xml setter, so the encoding is done here; chave becomes the
            // last path segment.
            var body = new Dictionary<string, string>
            {
                { "xml", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xml)) }
            };

            // Any exception, from the network or from parsing, becomes false, and the response
            // content is thrown away.
            try
            {
                _client.api.Post<dynamic>("/v2/integracao/assinatura/" + chave, body);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool CancelarNFe(string chave)
        {
            try
            {
                // No body is sent, so no request stream is written.
                _client.api.Post<dynamic>("/v2/integracao/cancelamentos/" + chave);
                return true;
            }
            catch
            {
                return false;
            }
        }

    }

    public class CupomVerdeUsuario
    {
        private string _Documento;

        [JsonProperty("documento")]
        public string Documento
        {
            get { return _Documento; }
            set
            {
                // Only the length is checked: "12345678901" is accepted, while "123.456.789-01"
                // (14 characters) is rejected.
                if (value.Length != 11)
                {
                    throw new ArgumentOutOfRangeException("O documento informado não é válido.");
                }

                _Documento = value;
            }
        }
    }

    public class CupomVerdeUpload
    {
        private string _Xml;
        private string _Cpf;

        [JsonProperty("xml")]
        public string Xml
        {
            get { return _Xml; }
            set
            {
                // The getter returns the encoded text, not the XML; for example "<a/>" is stored
                // as "PGEvPg==".
                _Xml = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value));
            }
        }

        [JsonProperty("cpf")]
        public string Cpf
        {
            get { return _Cpf; }
            set
            {
                // Null is let through here, so Cpf can be cleared, while any set value must be
                // exactly 11 characters.
                if(value != null && value.Length != 11) 
                {
                    throw new ArgumentOutOfRangeException("O CPF informado não é válido.");
                }

                _Cpf = value;
            }
        }

        [JsonProperty("codigoOperador")]
        public string CodigoOperador { get; set; }

        [JsonProperty("comprovantesPagamento")]
        public List<CupomVerdeComprovantePagamento> ComprovantesPagamento { get; set; } = new List<CupomVerdeComprovantePagamento>();
    }

    public enum CupomVerdeImpressao
    {
        NAO_IMPRIMIR,
        REDUZIDO,
    }

    public class CupomVerdeComprovantePagamento
    {
        [JsonProperty("descricao")]
        public string Descricao { get; set; }

        [JsonProperty("parcelas")]
        public int Parcelas { get; set; }

        [JsonProperty("valorTotal")]
        public decimal ValorTotal { get; set; }
    }

    /// <summary>
    /// These properties have no JsonProperty attributes, so they bind to JSON keys of the same
    /// names.
    /// </summary>
    public class CupomVerdeReduzido
    {
        public string qrCode { get; set; }
        public string chave { get; set; }
        public string numeroCupom { get; set; }
        public string emissao { get; set; }
        public string valor { get; set; }
        public string mensagem { get; set; }
    }

    public class CupomVerdeUsuarioResponse
    {
        [JsonProperty("impressao")]
        public CupomVerdeImpressao Impressao { get; set; }

        [JsonProperty("mensagem")]
        public string Mensagem { get; set; }

        [JsonProperty("documento")]
        public string Documento { get; set; }

        [JsonProperty("cupomSempreVerde")]
        public bool CupomSempreVerde { get; set; }
    }

    public class CupomVerdeUploadResponse
    {
        [JsonProperty("impressao")]
        public CupomVerdeImpressao Impressao { get; set; }

        [JsonProperty("mensagem")]
        public string Mensagem { get; set; }

        [JsonProperty("qrCode")]
        public string QrCode { get; set; }
    }

    public class CupomVerdeErrorResponse
    {
        public string name { get; set; }
        public string message { get; set; }
    }
}
