// Stand-in of the Evsarix server for this project's runs and tests, not the real server.
// It answers the JSON commands posted by Evsarix.Manager.Request from data kept in memory.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace EvsarixServer
{
    public class Server
    {
        private readonly object gate = new object();
        private readonly JsonObject data;
        private readonly HttpListener listener = new HttpListener();
        private Thread thread;

        public int Port { get; private set; }

        public Server(string dataPath, int port)
        {
            data = JsonNode.Parse(File.ReadAllText(dataPath)).AsObject();
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true, Name = "EvsarixServer" };
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
            if (thread != null)
            {
                thread.Join(2000);
            }
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // listener closed by Stop()
                }
                try
                {
                    Handle(ctx);
                }
                catch (Exception e)
                {
                    Console.WriteLine("SERVER: error " + e.Message);
                    try { Send(ctx, 500, null); } catch (Exception) { }
                }
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            if (req.HttpMethod != "POST" || !req.Url.AbsolutePath.EndsWith("/commands/"))
            {
                Console.WriteLine("SERVER: " + req.HttpMethod + " " + req.Url.AbsolutePath + " -> 404");
                Send(ctx, 404, null);
                return;
            }
            string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            string expected = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(
                (string)data["bundleId"] + ":" + (string)data["appKey"]));
            if (req.Headers["Authorization"] != expected)
            {
                Console.WriteLine("SERVER: bad credentials -> 401");
                Send(ctx, 401, null);
                return;
            }
            JsonObject request;
            try
            {
                request = JsonNode.Parse(body).AsObject();
            }
            catch (Exception)
            {
                Console.WriteLine("SERVER: body is not JSON -> 400");
                Send(ctx, 400, null);
                return;
            }
            string method = request["method"]?.GetValue<string>();
            JsonObject args = request["params"] as JsonObject ?? new JsonObject();
            JsonObject result;
            lock (gate)
            {
                result = Answer(method, args, request["header"]);
            }
            int status = result == null ? (method == "getContent" ? 404 : 400) : 200;
            Console.WriteLine("SERVER: " + method + " " + args.ToJsonString() + " -> " + status);
            JsonObject reply = null;
            if (result != null)
            {
                reply = new JsonObject { ["header"] = request["header"]?.DeepClone(), ["params"] = result };
            }
            Send(ctx, status, reply);
        }

        // Returns the reply params, or null for an unknown method (400) or missing content (404).
        private JsonObject Answer(string method, JsonObject args, JsonNode header)
        {
            switch (method)
            {
                case "checkAppVersion":
                    string newest = (string)data["version"]?["newest"];
                    string ver = (string)header?["app"]?["ver"];
                    JsonObject v = new JsonObject();
                    if (newest != null && ver != newest)
                    {
                        v["ver"] = newest;
                        if ((bool?)data["version"]?["critical"] == true)
                        {
                            v["critical"] = true;
                        }
                    }
                    return v;
                case "getEnvars":
                    return data["envars"]?.DeepClone().AsObject() ?? new JsonObject();
                case "getMessages":
                    int types = (int?)args["types"] ?? -1;
                    int maxCount = (int?)args["maxCount"] ?? -1;
                    JsonArray waiting = data["messages"] as JsonArray ?? new JsonArray();
                    JsonArray sent = new JsonArray();
                    for (int i = 0; i < waiting.Count && (maxCount <= 0 || sent.Count < maxCount); )
                    {
                        JsonNode m = waiting[i];
                        if ((((int?)m["type"] ?? 0) & types) != 0)
                        {
                            waiting.RemoveAt(i);
                            sent.Add(m);
                        }
                        else
                        {
                            i++;
                        }
                    }
                    return new JsonObject { ["messages"] = sent };
                case "getContent":
                    string id = args["id"]?.ToString();
                    JsonNode content = id == null ? null : data["content"]?[id];
                    return content == null ? null : content.DeepClone().AsObject();
                case "logEvent": // events: the request line printed in Handle shows them
                case "logStartEvent":
                case "logEndEvent":
                case "beginSession":
                case "endSession":
                    return new JsonObject();
                default:
                    return null;
            }
        }

        private static void Send(HttpListenerContext ctx, int status, JsonObject reply)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(reply == null ? "" : reply.ToJsonString());
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8642;
            string path = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.json");
            Server server = new Server(path, port);
            server.Start();
            Console.WriteLine("Evsarix server stand-in listening on http://127.0.0.1:" + port + "/");
            ManualResetEvent done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
            // SIGTERM (kill from a script): let Main stop the server instead of exiting at once.
            using PosixSignalRegistration term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); });
            done.WaitOne();
            server.Stop();
            Console.WriteLine("Evsarix server stand-in stopped");
        }
    }
}
