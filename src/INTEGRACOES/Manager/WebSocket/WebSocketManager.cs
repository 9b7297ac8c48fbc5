/*
 * Wraps one ClientWebSocket that exchanges whole UTF-8 text messages and publishes what arrives
 * through events. The constructor creates the socket and starts a detached receive loop, which
 * polls once per second until ConnectAsync opens the connection. Each received message is raised
 * on OnMessage, whose built-in handler tries to parse it as JSON and re-raises the result on
 * OnJson. ReadString borrows the same events to await a single message. After the handshake,
 * ConnectAsync registers the client by sending a client_id message through SetClientId.
 */
using Newtonsoft.Json;
using PixGateway.Entity;
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace PixGateway.Manager.WebSocket
{
    public class WebSocketManager
    {
        public readonly Uri Uri;
        public readonly ClientWebSocket Socket;
        /// <summary>
        /// Filled by the constructor or by SetClientId; SetClientId only replaces it while it is
        /// empty, so a stored id outranks ids passed later.
        /// </summary>
        public string ClientId;

        private const int B = 1;
        private const int KB = 1024;
        private const int MB = 1048576;
        private const int MB10 = 10485760;
        /// <summary>
        /// Size of the per-message receive buffer in StartReceiving: 100 × 1,048,576 = 104,857,600
        /// bytes.
        /// </summary>
        private const int MB100 = 104857600;
        private const int GB = 1073741824;


        /// <summary>
        /// Raised with the parsed object for each message Json.NET can parse; text that fails to
        /// parse raises only OnMessage.
        /// </summary>
        public event EventHandler<object> OnJson;
        public event EventHandler<string> OnMessage;
        public event EventHandler OnConnect;
        /// <summary>
        /// Raised when a receive fails, when a close frame arrives or when SetClientId cannot send;
        /// ReadString also listens to it so it stops waiting.
        /// </summary>
        public event EventHandler OnClose;

        public bool Connected
        {
            get
            {
                if (Socket == null)
                    return false;

                return Socket.State == WebSocketState.Open;
            }
        }

        public bool Connecting
        {
            get
            {
                if (Socket == null)
                    return false;

                return Socket.State == WebSocketState.Connecting;
            }
        }

        /// <summary>
        /// The receive loop starts here, before any connection exists, and sits in its polling
        /// branch until the socket opens. OnMessageHandler is subscribed first so every message
        /// also feeds OnJson.
        /// </summary>
        public WebSocketManager(string url, string clientId = null) 
        {
            Uri = new Uri(url);
            Socket = new ClientWebSocket();

            var certificate = new X509Certificate();
            Socket.Options.ClientCertificates.Add(certificate);

            ClientId = clientId;

            OnMessage += OnMessageHandler;

            StartReceiving();
        }

        /// <summary>
        /// OnConnect fires before the client id is sent. The result is SetClientId's, so an open
        /// connection with no client id available still returns false. Only WebSocketException is
        /// turned into false.
        /// </summary>
        public async Task<bool> ConnectAsync(string clientId = null)
        {
            try
            {
                await Socket.ConnectAsync(Uri, default);

                if (Connected)
                    OnConnect?.Invoke(this, null);

                return await SetClientId(clientId);
            }
            catch(WebSocketException ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Runs detached as async void. Each pass reads messages while the socket is open, then
        /// stops for good if the socket is Closed or Aborted; otherwise it polls every second until
        /// the socket opens and calls itself again.
        /// </summary>
        private async void StartReceiving()
        {
            while (Connected)
            {
                // Frames are appended at offset recebidos until EndOfMessage, so a message split
                // over several frames is reassembled into this one array.
                byte[] buffer = new byte[MB100];
                int recebidos = 0;
                WebSocketReceiveResult result;
                try
                {
                    do
                    {
                        result = await Socket.ReceiveAsync(new ArraySegment<byte>(buffer, recebidos, buffer.Length - recebidos), default(System.Threading.CancellationToken));
                        recebidos += result.Count;
                    }
                    while (!result.EndOfMessage);
                }
                catch
                {
                    // A receive failure raises OnClose and ends the loop without reaching the
                    // reconnect polling below.
                    OnClose?.Invoke(this, null);
                    return;
                }

                // A close frame is answered with NormalClosure and then still falls through to
                // OnMessage with whatever payload bytes it carried; the next loop check sees the
                // socket is no longer open.
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    OnClose?.Invoke(this, null);
                    await Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, default(System.Threading.CancellationToken));
                }


                // Decodes only the recebidos bytes that were filled, not the whole buffer.
                string finalString = Encoding.UTF8.GetString(buffer, 0, recebidos);
                OnMessage?.Invoke(this, finalString);

            }

            if (Socket.State == WebSocketState.Closed || Socket.State == WebSocketState.Aborted)
                return;

            // Reached when the socket has not opened yet, as right after construction.
            while (!Connected)
                await Task.Delay(1000);

            StartReceiving();
        }

        /// <summary>
        /// Constructed with "A" and called with "B", this still sends "A": the argument is adopted
        /// only when ClientId is empty. If both are empty, it returns false without sending
        /// anything.
        /// </summary>
        public async Task<bool> SetClientId(string clientId = null)
        {
            if (string.IsNullOrEmpty(clientId) && string.IsNullOrEmpty(ClientId))
                return false;

            if (string.IsNullOrEmpty(ClientId))
                ClientId = clientId;

            try
            {
                // Waits out a handshake in progress, so a call made during ConnectAsync does not
                // fail early.
                while (Connecting)
                    await Task.Delay(1000);

                if (!Connected)
                    return false;

                if (await SendAsync(new
                {
                    type = "client_id",
                    data = ClientId,
                }))
                {
                    return true;
                }
                else
                {
                    // A failed registration raises OnClose and then closes the socket with
                    // InvalidPayloadData.
                    OnClose?.Invoke(this, null);
                    await Socket.CloseAsync(WebSocketCloseStatus.InvalidPayloadData, string.Empty, default(System.Threading.CancellationToken));
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Waits for the next OnMessage text and returns empty if OnClose fires first or the socket
        /// is not open. TrySetResult ignores every event after the first, and both handlers are
        /// detached once a result arrives.
        /// </summary>
        public async Task<string> ReadString()
        {
            if (!Connected)
                return string.Empty;

            TaskCompletionSource<string> mensagem = new TaskCompletionSource<string>();
            EventHandler<string> recebe = (sender, texto) => mensagem.TrySetResult(texto);
            EventHandler fecha = (sender, e) => mensagem.TrySetResult(string.Empty);
            OnMessage += recebe;
            OnClose += fecha;
            string retorno = await mensagem.Task;
            OnMessage -= recebe;
            OnClose -= fecha;
            return retorno;
        }

        /// <summary>
        /// Sends the whole string as one final text frame. Returns false for a socket that is not
        /// open, for a null or empty string, or when the send throws.
        /// </summary>
        public async Task<bool> SendAsync(string str)
        {
            if (!Connected)
                return false;

            if (string.IsNullOrEmpty(str))
                return false;

            try
            {
                byte[] encoded = Encoding.UTF8.GetBytes(str);
                ArraySegment<byte> buffer = new ArraySegment<byte>(encoded, 0, encoded.Length);
                await Socket.SendAsync(buffer, WebSocketMessageType.Text, true, default);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A null argument serializes to the text "null", which is not empty and so is sent.
        /// </summary>
        public async Task<bool> SendAsync(object data)
        { 
            string message = JsonConvert.SerializeObject(data);
            return await SendAsync(message);
        }

        private void OnMessageHandler(object sender, string message)
        {
            try
            {
                // Untyped deserialization yields a Json.NET token (object, array or value); parse
                // errors are swallowed.
                dynamic json = JsonConvert.DeserializeObject(message);
                OnJson?.Invoke(this, json);
            }
            catch
            {

            }
        }


    }
}
