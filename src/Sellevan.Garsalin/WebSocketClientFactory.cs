/*
 * Creates client websockets that send an HTTP Basic Authorization header built from Username and
 * Password, and returns them wrapped as IClientWebSocket. On Mono it uses reflection to switch on
 * the setting that routes certificate checks through the ServicePointManager callback. Where that
 * Mono type does not load, the lookup gives null and the following steps do nothing.
 */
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
            // Base64 of "username:password". Encoding.Default depends on the platform, so
            // non-ASCII credentials can encode differently across systems.
            var encodedAuth = Convert.ToBase64String(Encoding.Default.GetBytes(Username + ":" + Password));

            var client = new ClientWebSocket();
            client.Options.SetRequestHeader("Authorization", "Basic " + encodedAuth);
            // .NET Framework's ClientWebSocket checks the server's certificate through ServicePointManager's callback,
            // which the caller sets; Mono's does so only when its default TLS settings say so.
            var monoTlsSettings = Type.GetType("Mono.Security.Interface.MonoTlsSettings, Mono.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            var settings = monoTlsSettings?.GetProperty("DefaultSettings")?.GetValue(null);
            settings?.GetType().GetProperty("UseServicePointManagerCallback")?.SetValue(settings, true);

            var customClientWebSocket = new CustomClientWebSocket(client);
            return customClientWebSocket;
        }
    }
}
