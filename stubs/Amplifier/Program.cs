// Stand-in for a Garsalin amplifier, a device that can't be had here. It speaks the protocol that the
// Sellevan.Garsalin client sends and reads: POST /am (READ, WRITE and SPECIALACTION requests), the
// /socket.io WebSocket (status-update and value-changed frames) and UDP discovery on port 8004.
// Its state comes from amplifier.json beside it, or the file named on the command line.
// Start: dotnet run --project stubs/Amplifier [-- STATE.json]
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

const string CurrentSnapshotId = "/Device/Audio/Presets/Live/ReadOnly/SnapshotSlotId/Current";
var typeCodes = new Dictionary<string, int> { ["STRING"] = 10, ["FLOAT"] = 20, ["INT"] = 30, ["BOOL"] = 40, ["FLOATARRAY"] = 50, ["UINT"] = 60 };
var valueFields = new Dictionary<string, string>
{
    ["STRING"] = "stringValue", ["FLOAT"] = "floatValue", ["INT"] = "intValue", ["BOOL"] = "boolValue",
    ["FLOATARRAY"] = "floatArrayValue", ["UINT"] = "uintValue"
};

var statePath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "amplifier.json"));
var state = JsonNode.Parse(File.ReadAllText(statePath))!.AsObject();
var parameters = state["parameters"]!.AsObject();
var presets = state["presets"]!.AsArray();
var clients = new List<Client>();

var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenAnyIP(4843, listen => listen.UseHttps(CreateCertificate())));
var app = builder.Build();
app.UseWebSockets();
app.Use(async (context, next) =>
{
    if (Authorized(context.Request.Headers.Authorization.ToString()))
        await next();
    else
    {
        Console.WriteLine($"{context.Request.Path}: wrong credentials, 401");
        context.Response.StatusCode = 401;
    }
});
app.MapPost("/am", async context =>
{
    var payload = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync())!["payload"]!;
    var answer = (string?)payload["type"] == "SPECIALACTION" ? SpecialAction(payload["specialAction"]!) : Action(payload["action"]!);
    context.Response.ContentType = "application/json";
    await context.Response.WriteAsync(new JsonObject { ["payload"] = answer }.ToJsonString());
});
app.Map("/socket.io", async context =>
{
    if (!context.WebSockets.IsWebSocketRequest)
    {
        context.Response.StatusCode = 400;
        return;
    }
    var client = new Client(await context.WebSockets.AcceptWebSocketAsync());
    lock (clients) clients.Add(client);
    Console.WriteLine("WebSocket client connected");
    try
    {
        var closed = client.ReceiveUntilClosed();
        while (!closed.IsCompleted)
        {
            var readings = ReadReadings();
            if (readings != null)
            {
                await client.Send(Frame("status-update", new JsonObject { ["readings"] = new JsonObject { ["meters"] = readings["meters"]?.DeepClone() } }));
                await client.Send(Frame("status-update", new JsonObject { ["readings"] = new JsonObject { ["slows"] = readings["slows"]?.DeepClone() } }));
            }
            await Task.WhenAny(closed, Task.Delay(1000));
        }
    }
    catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
    {
    }
    lock (clients) clients.Remove(client);
    Console.WriteLine("WebSocket client gone");
});

var discovery = new UdpClient(new IPEndPoint(IPAddress.Any, 8004));
_ = Task.Run(AnswerDiscovery);
await app.StartAsync();
Console.WriteLine($"Amplifier stand-in listening: HTTPS and WebSocket on 4843, UDP on 8004; state from {statePath}");
await app.WaitForShutdownAsync();

bool Authorized(string header)
{
    if (!header.StartsWith("Basic ", StringComparison.Ordinal))
        return false;
    try
    {
        var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6)));
        return credentials == $"{state["username"]}:{state["password"]}";
    }
    catch (FormatException)
    {
        return false;
    }
}

JsonObject Action(JsonNode action)
{
    var write = (string?)action["type"] == "WRITE";
    var values = new JsonArray();
    var changed = new JsonArray();
    lock (parameters)
    {
        foreach (var value in action["values"]!.AsArray())
        {
            var id = (string)value!["id"]!;
            var stored = parameters[id]?.AsObject();
            if (stored != null && write)
            {
                stored = ConvertTo((string)stored["type"]!, value["data"]!.AsObject());
                parameters[id] = stored;
                changed.Add(new JsonObject { ["id"] = id, ["data"] = Answer(stored) });
            }
            Console.WriteLine($"{(write ? "WRITE" : "READ")} {id}: {stored?.ToJsonString() ?? "unknown"}");
            values.Add(new JsonObject
            {
                ["id"] = id,
                ["data"] = stored == null ? new JsonObject { ["type"] = typeCodes["STRING"] } : Answer(stored),
                ["result"] = stored == null ? 20 : 10
            });
        }
    }
    if (changed.Count > 0)
        Broadcast(changed);
    return new JsonObject { ["type"] = "ACTION", ["action"] = new JsonObject { ["type"] = action["type"]?.DeepClone(), ["values"] = values } };
}

// The written value, converted to the parameter's own type.
JsonObject ConvertTo(string type, JsonObject data)
{
    var written = data.First(field => field.Key != "type").Value!;
    object value = written.GetValueKind() switch
    {
        JsonValueKind.String => (object)(string)written!,
        JsonValueKind.True or JsonValueKind.False => (object)(bool)written,
        JsonValueKind.Number => (object)(double)written,
        _ => written
    };
    JsonNode converted = type switch
    {
        "STRING" => Convert.ToString(value, CultureInfo.InvariantCulture)!,
        "FLOAT" => Convert.ToSingle(value, CultureInfo.InvariantCulture),
        "INT" => Convert.ToInt32(value, CultureInfo.InvariantCulture),
        "BOOL" => Convert.ToBoolean(value, CultureInfo.InvariantCulture),
        "UINT" => Convert.ToUInt32(value, CultureInfo.InvariantCulture),
        _ => written.DeepClone()
    };
    return new JsonObject { ["type"] = type, [valueFields[type]] = converted };
}

// Stored data as the device answers it: its type as the numeric code.
JsonObject Answer(JsonObject stored)
{
    var data = stored.DeepClone().AsObject();
    data["type"] = typeCodes[(string)stored["type"]!];
    return data;
}

JsonObject SpecialAction(JsonNode specialAction)
{
    var type = (int)specialAction["type"]!;
    if (type == 50)
    {
        var management = specialAction["presetManagement"]!;
        var response = new JsonObject { ["type"] = 14 };
        if ((int)management["type"]! == 13)
        {
            // the presets of the kind and memory asked
            var asked = management["presetList"];
            Console.WriteLine($"presetManagement: List kind {asked?["kind"]} memory {asked?["memory"]}");
            var listed = presets.Where(preset => (int)preset!["kind"]! == (int?)asked?["kind"] && (int)preset["memory"]! == (int?)asked?["memory"]);
            response["presetListResponse"] = new JsonObject { ["presets"] = new JsonArray(listed.Select(preset => preset!.DeepClone()).ToArray()) };
        }
        else
        {
            var presetAction = management["presetAction"]!;
            var slot = (int)presetAction["slotId"]!;
            var played = (int)presetAction["action"]! == 31 && presets.Any(preset => (int)preset!["slot"]! == slot);
            Console.WriteLine($"presetManagement: action {presetAction["action"]} on slot {slot}: {played}");
            if (played)
            {
                var current = new JsonObject { ["type"] = "INT", ["intValue"] = slot };
                lock (parameters) parameters[CurrentSnapshotId] = current;
                Broadcast(new JsonArray(new JsonObject { ["id"] = CurrentSnapshotId, ["data"] = Answer(current) }));
            }
            response["presetActionResponse"] = new JsonObject { ["result"] = played };
        }
        return new JsonObject { ["type"] = "SPECIALACTION", ["specialAction"] = new JsonObject { ["type"] = 50, ["presetManagement"] = response } };
    }
    var blink = (string?)specialAction["deviceManagement"]?["type"];
    var known = blink == "BLINK" || blink == "BLINK_OFF";
    Console.WriteLine(known ? $"identify LED {(blink == "BLINK" ? "on" : "off")}" : $"deviceManagement: unknown {blink}");
    return new JsonObject
    {
        ["type"] = "SPECIALACTION",
        ["specialAction"] = new JsonObject { ["type"] = type, ["deviceManagementResponse"] = new JsonObject { ["result"] = known } }
    };
}

JsonNode? ReadReadings()
{
    try
    {
        return JsonNode.Parse(File.ReadAllText(statePath))?["readings"];
    }
    catch (Exception e) when (e is IOException || e is JsonException)
    {
        return null;
    }
}

string Frame(string name, JsonObject payload) => "42" + new JsonArray(name, new JsonObject { ["payload"] = payload }).ToJsonString();

void Broadcast(JsonArray values)
{
    var frame = Frame("value-changed", new JsonObject { ["type"] = "ACTION", ["action"] = new JsonObject { ["type"] = "WRITE", ["values"] = values } });
    lock (clients)
        foreach (var client in clients)
            _ = client.Send(frame);
}

async Task AnswerDiscovery()
{
    while (true)
    {
        var request = await discovery.ReceiveAsync();
        var text = Encoding.ASCII.GetString(request.Buffer);
        Console.WriteLine($"Discovery request from {request.RemoteEndPoint}");
        if (!text.StartsWith("@?") || !text.EndsWith("!"))
            continue;
        var session = text.Substring(text.LastIndexOf('\u001C') + 1).TrimEnd('!');
        string Read(string id) { lock (parameters) return (string?)parameters[id]?["stringValue"] ?? ""; }
        var reply = $"@?D{Read("/Device/Config/Hardware/Model/Model")}\u001C{Read("/Device/Config/Software/Firmware/Version")}" +
                    $"\u001C{Read("/Device/Config/Hardware/Model/Serial")}\u001C{session}!";
        await discovery.SendAsync(Encoding.ASCII.GetBytes(reply), request.RemoteEndPoint);
    }
}

static X509Certificate2 CreateCertificate()
{
    using var key = RSA.Create(2048);
    var request = new CertificateRequest("CN=garsalin-amplifier", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
}

class Client(WebSocket socket)
{
    readonly SemaphoreSlim _sending = new(1, 1);

    public async Task Send(string frame)
    {
        await _sending.WaitAsync();
        try
        {
            if (socket.State == WebSocketState.Open)
                await socket.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (WebSocketException)
        {
        }
        finally
        {
            _sending.Release();
        }
    }

    public async Task ReceiveUntilClosed()
    {
        var buffer = new byte[1024];
        while ((await socket.ReceiveAsync(buffer, CancellationToken.None)).MessageType != WebSocketMessageType.Close)
        {
        }
        await _sending.WaitAsync();
        try
        {
            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }
        finally
        {
            _sending.Release();
        }
    }
}
