using System;
using System.Net.WebSockets;
using System.Text;

namespace Sellevan.Garsalin
{
    public class WebSocketClientFactory
    {
        public WebSocketClientFactory(string username = "garsalin", string password = "garsalin")
        {
            Username = username;
            Password = password;
        }

        public string Username { get; }
        public string Password { get; }

        public IClientWebSocket CreateClientWebSocket()
        {
            var encodedAuth = Convert.ToBase64String(Encoding.Default.GetBytes(Username + ":" + Password));

            var client = new ClientWebSocket();
            client.Options.SetRequestHeader("Authorization", "Basic " + encodedAuth);

            var customClientWebSocket = new CustomClientWebSocket(client);
            return customClientWebSocket;
        }
    }
}
