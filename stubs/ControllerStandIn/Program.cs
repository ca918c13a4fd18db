// Stand-in for the LED display controllers (sending boxes), the X-Center service and the U-Server
// service with its controllers: devices and servers that cannot be had here. It reads a JSON file
// that describes them (standin.json beside it by default, or the file named as the first argument),
// keeps their state in memory and changes it on each request:
// - each direct controller listens on its own loopback address and apiPort, announces itself by UDP
//   to 127.0.0.1:54623 about once a second and answers /api/v1/device/... ; its lock is honoured;
// - X-Center listens on 127.0.0.1:19000 and routes the controller API by the header device-key
//   (ip:apiPort, or the bare M3/... name); its WebSocket /api/v1/xcenter/ws sends every line written
//   to standard input to each client, and the line "close" closes the clients' sockets;
//   its runline table is no real runline algorithm: a plain reversible encoding (the UTF-8 bytes of
//   the rcfgx2 text);
// - U-Server listens on 127.0.0.1:19999 with its device list; each of its controllers answers
//   /unico/v1/... on its own address after a login (a sign-in stand-in that accepts the credentials
//   of the JSON file) that gives a token.
// GET /standin/state on a controller answers its state, for the tests. "ready" is printed once all
// listen; "ws open" and "ws closed" as WebSocket clients come and go.
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using static Wire;

var file = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "standin.json");
var config = JsonNode.Parse(File.ReadAllText(file)).AsObject();
var direct = config["controllers"].AsArray().Select(c => new Controller(c.AsObject())).ToList();
var m3 = config["xcenter"]["m3"].AsArray().Select(c => new Controller(c.AsObject())).ToList();
var uServer = config["userver"].AsObject();
var uControllers = uServer["controllers"].AsArray().Select(c => new UController(c.AsObject(), uServer)).ToList();
var sockets = new List<WebSocket>();

var listener = new HttpListener();
foreach (var c in direct) listener.Prefixes.Add($"http://{c.Ip}:{c.ApiPort}/");
foreach (var c in uControllers) listener.Prefixes.Add($"http://{c.Ip}:{c.Port}/");
listener.Prefixes.Add("http://127.0.0.1:19000/");
listener.Prefixes.Add("http://127.0.0.1:19999/");
listener.Start();

foreach (var c in direct) new Thread(() => Announce(c)) { IsBackground = true }.Start();
new Thread(ReadInput) { IsBackground = true }.Start();
Console.WriteLine("ready");
while (true)
{
    var ctx = listener.GetContext();
    _ = Task.Run(() => Serve(ctx));
}

void Announce(Controller c)
{
    using var udp = new UdpClient(new IPEndPoint(IPAddress.Parse(c.Ip), 0));
    var datagram = Encoding.UTF8.GetBytes(new JsonObject { ["data"] = new JsonArray(new JsonObject { ["apiPort"] = c.ApiPort, ["https"] = false }) }.ToJsonString());
    while (true)
    {
        udp.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, 54623));
        Thread.Sleep(1000);
    }
}

void ReadInput()
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        WebSocket[] clients;
        lock (sockets) clients = sockets.ToArray();
        foreach (var ws in clients)
        {
            if (line == "close") ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "close", default).Wait();
            else ws.SendAsync(Encoding.UTF8.GetBytes(line), WebSocketMessageType.Text, true, default).Wait();
        }
    }
}

async Task Serve(HttpListenerContext ctx)
{
    try
    {
        var local = ctx.Request.LocalEndPoint;
        var path = ctx.Request.Url.AbsolutePath;
        var body = ReadBody(ctx.Request);
        JsonNode answer;
        if (local.Port == 19000 && path == "/api/v1/xcenter/ws" && ctx.Request.IsWebSocketRequest)
        {
            await KeepSocket(ctx);
            return;
        }
        if (local.Port == 19000)
            answer = XCenter(ctx, path, body);
        else if (local.Port == 19999)
            answer = path == "/unico/v1/ucenter/device-list"
                ? Ok(new JsonObject { ["list"] = new JsonArray(uControllers.Select(c => (JsonNode)c.ListEntry()).ToArray()) })
                : Fail(404, "unknown path");
        else if (uControllers.FirstOrDefault(c => c.Ip == local.Address.ToString() && c.Port == local.Port) is UController uc)
            answer = uc.Handle(ctx, path, body);
        else
            answer = direct.First(c => c.Ip == local.Address.ToString()).Handle(ctx, path, body, ctx.Request.RemoteEndPoint.Address.ToString());
        Write(ctx, answer);
    }
    catch (Exception ex)
    {
        Write(ctx, Fail(500, ex.Message));
    }
}

JsonNode XCenter(HttpListenerContext ctx, string path, byte[] body)
{
    var key = ctx.Request.Headers["device-key"];
    if (path == "/api/v1/xcenter/device/device-list")
        return Ok(new JsonObject { ["list"] = new JsonArray(direct.Concat(m3).Select(c => (JsonNode)new JsonObject { ["ip"] = c.Ip, ["apiPort"] = c.ApiPort }).ToArray()) });
    if (path == "/api/v1/device/cabinet/get/scanBoardRunLineTable")
        return Ok(new JsonObject { ["scanBoardRunLineTable"] = Convert.ToBase64String(Encoding.UTF8.GetBytes((string)Json(body)["rcfgx2"])) });
    if (path == "/api/v1/device/cabinet/parse/scanBoardRunLineTable")
        return Ok(new JsonObject { ["rcfgx2"] = Encoding.UTF8.GetString(Convert.FromBase64String((string)Json(body)["scanBoardRunLineTable"])) });
    var controller = key == null ? null
        : key.StartsWith("M3/") ? m3.FirstOrDefault(c => c.Ip == key)
        : direct.FirstOrDefault(c => $"{c.Ip}:{c.ApiPort}" == key);
    if (controller == null) return Fail(3, "unknown device-key " + key);
    return controller.Handle(ctx, path, body, ctx.Request.RemoteEndPoint.Address.ToString());
}

async Task KeepSocket(HttpListenerContext ctx)
{
    var ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
    lock (sockets) sockets.Add(ws);
    Console.WriteLine("ws open");
    var buffer = new byte[4096];
    try
    {
        while (ws.State == WebSocketState.Open)
            if ((await ws.ReceiveAsync(buffer, default)).MessageType == WebSocketMessageType.Close) break;
    }
    catch (WebSocketException) { }
    lock (sockets) sockets.Remove(ws);
    ws.Dispose();
    Console.WriteLine("ws closed");
}

// A register memory: unwritten bytes read as 0x00.
class Memory
{
    private readonly Dictionary<string, byte> _bytes = new();

    public string Read(string area, JsonNode request)
    {
        var data = new byte[(int)request["dataLen"]];
        lock (_bytes)
            for (uint i = 0; i < data.Length; i++)
                _bytes.TryGetValue(Key(area, request, i), out data[i]);
        return Convert.ToBase64String(data);
    }

    public void Write(string area, JsonNode request)
    {
        var data = Convert.FromBase64String((string)request["data"]);
        lock (_bytes)
            for (uint i = 0; i < data.Length; i++)
                _bytes[Key(area, request, i)] = data[i];
    }

    private static string Key(string area, JsonNode request, uint i) =>
        $"{area}/{request["outputIndex"]}/{request["cardIndex"]}/{(uint)(long)request["address"] + i}";
}

// A direct controller (also reached through X-Center).
class Controller
{
    public readonly JsonObject Conf;
    public readonly JsonObject State = new() { ["positionReset"] = new JsonObject(), ["stateOp"] = null, ["paths"] = new JsonObject() };
    private readonly Memory _memory = new();

    public Controller(JsonObject conf)
    {
        Conf = conf;
        State["lock"] = new JsonObject { ["locked"] = conf["lockedBy"] == null ? 0 : 1, ["ip"] = (string)conf["lockedBy"] };
    }

    public string Ip => (string)Conf["ip"];
    public int ApiPort => (int)Conf["apiPort"];
    private JsonArray Cabinets => Conf["cabinets"].AsArray();

    public JsonNode Handle(HttpListenerContext ctx, string path, byte[] body, string caller)
    {
        lock (this) return HandleLocked(ctx, path, body, caller);
    }

    private JsonNode HandleLocked(HttpListenerContext ctx, string path, byte[] body, string caller)
    {
        var method = ctx.Request.HttpMethod.ToUpperInvariant();
        var query = ctx.Request.QueryString;
        var lockState = State["lock"];
        switch (method + " " + path)
        {
            case "GET /standin/state": return Ok(State.DeepClone());
            case "GET /api/v1/device/hw": return Ok(Conf["hw"].DeepClone());
            case "GET /api/protocol/version": return Ok((string)Conf["protocolVersion"]);
            case "GET /api/v1/device/outputcard/info": return Ok(Conf["outputCards"].DeepClone());
            case "GET /api/v1/device/hw/ipaddress": return Ok(new JsonObject { ["address"] = Ip });
            case "GET /api/v1/device/cabinet":
            case "GET /api/v1/device/cabinet/baseinfo": return Ok(Cabinets.DeepClone());
            case "QUERY /api/v1/device/hw/lock": return Ok(lockState.DeepClone());
            case "LOCK /api/v1/device/hw/lock":
                if ((int)lockState["locked"] == 0) State["lock"] = new JsonObject { ["locked"] = 1, ["ip"] = caller };
                return Ok(State["lock"].DeepClone());
        }
        if ((int)lockState["locked"] == 1 && (string)lockState["ip"] != caller)
            return Fail(4, "locked by " + lockState["ip"]);
        switch (method + " " + path)
        {
            case "POST /api/v1/device/cabinet/state":
                State["stateOp"] = int.Parse(query["op"]);
                return Ok(null);
            case "PUT /api/v1/device/tool/read/rvcard/data": return Ok(_memory.Read("rvcard", Json(body)));
            case "PUT /api/v1/device/tool/write/rvcard/data": _memory.Write("rvcard", Json(body)); return Ok(null);
            case "PUT /api/v1/device/tool/read/sendcard/data": return Ok(_memory.Read("sendcard", Json(body)));
            case "PUT /api/v1/device/tool/write/sendcard/data": _memory.Write("sendcard", Json(body)); return Ok(null);
            case "POST /api/v1/device/cabinet/irregular/param/obtain":
                return Ok(new JsonArray(Json(body)["ids"].AsArray().Select(id => Cabinet((ulong)id)).Where(c => c != null)
                    .Select(c => (JsonNode)new JsonObject { ["id"] = c["id"].DeepClone(), ["rcfgx2"] = c["rcfgx2"]?.DeepClone() }).ToArray()));
            case "POST /api/v1/screen/cabinet/resetPosition":
                var reset = Json(body);
                return ForCabinets(new JsonArray(reset["cabinet"].DeepClone()), id => State["positionReset"][id] = reset["isInitial"].DeepClone());
            case "GET /api/v1/device/cabinet/displayparams":
                return Ok(new JsonArray(Cabinets.Select(c => (JsonNode)new JsonObject { ["id"] = c["id"].DeepClone(), ["scanDirection"] = c["scanDirection"]?.DeepClone() ?? 0, ["cascadeIndex"] = c["index"].DeepClone() }).ToArray()));
        }
        var paths = State["paths"].AsObject();
        switch (method)
        {
            case "PUT":
            case "POST":
                paths[path] = body.Length == 0 ? null : Json(body);
                return Ok(paths[path]?.DeepClone());
            case "GET":
                return paths.ContainsKey(path) ? Ok(paths[path]?.DeepClone()) : Fail(5, "nothing kept at " + path);
            case "DELETE":
                return paths.Remove(path) ? Ok(null) : Fail(5, "nothing kept at " + path);
        }
        return Fail(404, "unknown path " + path);
    }

    private JsonNode Cabinet(ulong id) => Cabinets.FirstOrDefault(c => (ulong)c["id"] == id);

    private JsonNode ForCabinets(JsonNode idList, Action<string> change)
    {
        var ids = idList.AsArray().Select(id => (ulong)id).ToList();
        if (ids.Any(id => Cabinet(id) == null)) return Fail(2, "cabinet not on this controller");
        ids.ForEach(id => change(id.ToString()));
        return Ok(null);
    }
}

// A controller behind U-Server: /unico/v1/..., each call with the token of its login.
class UController
{
    public readonly JsonObject Conf;
    private readonly JsonObject _server;
    private readonly Memory _memory = new();
    private readonly JsonObject _state = new()
    {
        ["bins"] = new JsonObject(), ["solid"] = new JsonObject(), ["reboot"] = new JsonObject(), ["firmware"] = new JsonObject(),
        ["refresh"] = null, ["dynamicBooster"] = null, ["syncLock"] = null, ["gamma"] = null
    };
    private string _token;
    private int _progressPolls;

    public UController(JsonObject conf, JsonObject server)
    {
        Conf = conf;
        _server = server;
    }

    public string Ip => (string)Conf["ip"];
    public int Port => (int)Conf["httpPort"];
    private JsonArray Cabinets => Conf["cabinets"].AsArray();

    public JsonObject ListEntry() => new()
    {
        ["ip"] = Ip, ["modelName"] = Conf["modelName"].DeepClone(),
        ["protocols"] = new JsonArray(new JsonObject { ["linkType"] = "http", ["port"] = Port })
    };

    public JsonNode Handle(HttpListenerContext ctx, string path, byte[] body)
    {
        lock (this) return HandleLocked(ctx, path, body);
    }

    private JsonNode HandleLocked(HttpListenerContext ctx, string path, byte[] body)
    {
        if (path == "/standin/state") return Ok(_state.DeepClone());
        if (path == "/unico/v1/system/auth/login")
        {
            var login = Json(body);
            if ((string)login["username"] != (string)_server["username"] || (string)login["password"] != (string)_server["password"])
                return Fail(401, "wrong user name or password");
            _token = Guid.NewGuid().ToString("N");
            return Ok(new JsonObject { ["token"] = _token });
        }
        if (_token == null || ctx.Request.Headers["Authorization"] != _token) return Fail(401, "not signed in");
        switch (path)
        {
            case "/unico/v1/node/detail": return Ok(Conf["detail"].DeepClone());
            case "/unico/v1/node/subcards": return Ok(new JsonObject { ["subcards"] = Conf["subcards"].DeepClone() });
            case "/unico/v1/cabinet/info-v2": return Ok(Cabinets.DeepClone());
            case "/unico/v1/cabinet/bin":
                var bin = Json(body);
                return ForCabinets(bin["cabinetIDs"], id => _state["bins"][id] = bin["binData"].DeepClone());
            case "/unico/v1/cabinet/solid":
                return ForCabinets(Json(body)["cabinetIDs"], id => _state["solid"][id] = ((int?)_state["solid"][id] ?? 0) + 1);
            case "/unico/v1/cabinet/reboot":
                return ForCabinets(Json(body)["cabinetIDs"], id => _state["reboot"][id] = ((int?)_state["reboot"][id] ?? 0) + 1);
            case "/unico/v1/cabinet/upgrade":
                var form = Multipart(ctx.Request, body);
                var moduleId = Encoding.UTF8.GetString(form["moduleID"]);
                _progressPolls = 0;
                return ForCabinets(new JsonArray(Encoding.UTF8.GetString(form["cabinetIds"]).Split(',').Select(id => (JsonNode)id).ToArray()),
                    id => _state["firmware"][id + "/" + moduleId] = Convert.ToBase64String(form["fileData"]));
            case "/unico/v1/cabinet/states-progress":
                // each upgraded cabinet goes 2 -> 3 (done), one step a poll
                _progressPolls++;
                return Ok(new JsonArray(_state["firmware"].AsObject().Select(f => (JsonNode)new JsonObject
                    { ["cabinetID"] = f.Key.Split('/')[0], ["status"] = Math.Min(3, _progressPolls + 1) }).ToArray()));
            case "/unico/v1/cabinet/read-data-transfer": return Ok(new JsonObject { ["data"] = _memory.Read("rvcard", Json(body)) });
            case "/unico/v1/cabinet/write-data-transfer": _memory.Write("rvcard", Json(body)); return Ok(null);
            case "/unico/v1/cabinet/refresh": _state["refresh"] = Json(body)["slotIds"].DeepClone(); return Ok(null);
            case "/unico/v1/screen/dynamic-booster": _state["dynamicBooster"] = Json(body); return Ok(null);
            case "/unico/v1/ledscreen/sync-lock": _state["syncLock"] = Json(body); return Ok(null);
            case "/unico/v1/ledscreen/gamma": _state["gamma"] = Json(body)["gammaValue"].DeepClone(); return Ok(null);
        }
        return Fail(404, "unknown path " + path);
    }

    private JsonNode ForCabinets(JsonNode idList, Action<string> change)
    {
        var ids = idList.AsArray().Select(id => (string)id).ToList();
        if (ids.Any(id => !Cabinets.Any(c => (string)c["cabinetID"] == id))) return Fail(2, "cabinet not on this controller");
        ids.ForEach(change);
        return Ok(null);
    }
}

// The wire format: {"code":0,"msg":"...","data":...}, and multipart forms.
static class Wire
{
    public static byte[] ReadBody(HttpListenerRequest request)
    {
        using var ms = new MemoryStream();
        request.InputStream.CopyTo(ms);
        return ms.ToArray();
    }

    public static void Write(HttpListenerContext ctx, JsonNode answer)
    {
        var bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
        ctx.Response.ContentType = "application/json";
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes);
        ctx.Response.Close();
    }

    public static JsonNode Json(byte[] body) => JsonNode.Parse(Encoding.UTF8.GetString(body));

    public static JsonNode Ok(JsonNode data) => new JsonObject { ["code"] = 0, ["msg"] = "ok", ["data"] = data };

    public static JsonNode Fail(int code, string msg) => new JsonObject { ["code"] = code, ["msg"] = msg, ["data"] = null };

    // multipart/form-data: field name -> bytes
    public static Dictionary<string, byte[]> Multipart(HttpListenerRequest request, byte[] body)
    {
        var parts = new Dictionary<string, byte[]>();
        var boundary = "--" + request.ContentType.Split("boundary=")[1].Trim('"');
        var text = Encoding.Latin1.GetString(body);
        foreach (var part in text.Split(boundary).Skip(1))
        {
            var split = part.IndexOf("\r\n\r\n");
            if (split < 0) continue;
            var name = part.Substring(0, split).Split("name=\"")[1].Split('"')[0];
            parts[name] = Encoding.Latin1.GetBytes(part.Substring(split + 4, part.Length - split - 6));
        }
        return parts;
    }
}
