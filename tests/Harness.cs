// Starts the game as example/Program.cs does, on a fresh Manager, against a server stand-in of the test's own.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Evsarix;
using EvsarixServer;
using LitJson;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Placed on the EventReceiver object that Start hands the SDK as eventReceiver; messages reach
/// these private methods by exact name through FrameLoop.Find, so renaming one stops it receiving.
/// </summary>
public class Receiver : MonoBehaviour
{
    public readonly List<string> Got = new List<string>();
    public readonly List<Message> Messages = new List<Message>();
    void onCreditsRecieved(int points) => Got.Add("credit:" + points);
    void onPurchaseSucceeded(string item) => Got.Add("bought:" + item);
    void onPurchaseFailed(string item) => Got.Add("failed:" + item);
    void onTextMessageReceived(EvsarixBehaviour.MessageData d) => Got.Add("text:" + d.subject + "|" + d.text);
    void onMessageReceived(Message m) { Messages.Add(m); Got.Add("message:" + m.GetID()); }
}

// Records what the SDK reports to a caller's delegate.
public class Recorder : TakeoverDelegate, BannerAdsDelegate, VersionDelegate, ContentDelegate, RequestCallback, AlertDelegate
{
    public readonly List<string> Got = new List<string>();
    public bool TakeoverLoadCompleted(Dictionary<string, object> info) { Got.Add("loaded"); return true; }
    public void TakeoverFinished(Dictionary<string, object> info) => Got.Add("finished");
    public void TakeoverLoadFailed() => Got.Add("loadFailed");
    public void ReceivedAds() => Got.Add("ads");
    public void FailedAds() => Got.Add("adsFailed");
    public void NoUpdateAvailable() => Got.Add("noUpdate");
    public void CriticalUpdateAvailable(string title, string message) => Got.Add("update:" + title + "|" + message);
    public void ContentReceived(string id, JsonData content) => Got.Add("content:" + id + "|" + content.ToJson());
    public void ContentFailed(string id) => Got.Add("contentFailed:" + id);
    public void RequestComplete(WWW req, JsonData data, JsonData header) => Got.Add("complete:" + data?.ToJson());
    public void RequestError(WWW req) => Got.Add("error:" + req.error);
    public void AlertClosed(string result) => Got.Add("closed:" + result);
}

/// <summary>
/// xUnit builds a new instance for each test, so Reset runs before every test and Dispose after it;
/// tests run one at a time because all of this state is static.
/// </summary>
public abstract class Harness : IDisposable
{
    protected const string Bundle = "test.bundle";
    protected const string NI = "com/tordavex/evsarix/unity/";
    protected const string Alert = NI + "NativeInterface.displayNativeMessage";
    protected const string AlertIndex = NI + "NativeInterface.getAlertIndex";
    const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// Filled once by the static constructor with every static field of Manager and NativeInterface
    /// that is neither const nor readonly; a reference-typed field gets back the same object with
    /// whatever a test left in it, so Reset replaces pendingAlerts separately.
    /// </summary>
    static readonly Dictionary<FieldInfo, object> snapshot = new Dictionary<FieldInfo, object>();
    static readonly List<string> lines = new List<string>();
    readonly List<GameObject> objects = new List<GameObject>();
    Server server;

    protected JsonObject Config, Data;
    protected Receiver Events;
    protected string Dir;
    protected int Port;

    protected JsonObject Plugins => Config["evsarix"]["plugins"].AsObject();
    protected JsonObject Ads => Plugins["mediation"]["ads"].AsObject();
    protected JsonObject Takeovers => Plugins["mediation"]["takeovers"].AsObject();
    protected string EnvarsFile => Path.Combine(Dir, "envars.json");

    static Harness()
    {
        foreach (Type type in new[] { typeof(Manager), typeof(NativeInterface) })
            foreach (FieldInfo f in type.GetFields(Statics).Where(f => !f.IsLiteral && !f.IsInitOnly))
                snapshot[f] = f.GetValue(null);
        Application.logMessageReceived += (text, stack, type) => Add((type == LogType.Error ? "ERROR: " : "") + text);
        // Debug.Log and LogError write to Console.Out, which now keeps only server lines; log
        // messages reach lines through logMessageReceived instead, so each is kept once, with the
        // same "ERROR: " prefix.
        Console.SetOut(new ServerLines());
    }

    // Keeps the server stand-in's console lines ("SERVER: <method> <params> -> <status>").
    class ServerLines : TextWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
        public override void WriteLine(string s) { if (s != null && s.StartsWith("SERVER: ")) Add(s); }
    }

    /// <summary>
    /// Every access to lines locks it, and Log returns a copy, so lines can keep arriving while a
    /// test searches them.
    /// </summary>
    static void Add(string line) { lock (lines) lines.Add(line); }

    protected Harness() => Reset();

    protected void Reset()
    {
        Stop();
        foreach (var f in snapshot) f.Key.SetValue(null, f.Value);
        FieldInfo pending = typeof(NativeInterface).GetField("pendingAlerts", Statics);
        pending.SetValue(null, Activator.CreateInstance(pending.FieldType));
        // Setting the event backing fields to null drops handlers a test added, such as the closed
        // counters in AdsTests.
        typeof(TakeoverImpl).GetField("onFeaturedAppClosed", Statics).SetValue(null, null);
        typeof(MessageImpl).GetField("onMessageReceived", Statics).SetValue(null, null);
        typeof(NativeAlertManager).GetField("OnClick", Statics).SetValue(null, null);
        AndroidDevice.Reset();
        PlayerPrefs.DeleteAll();
        Application.platform = RuntimePlatform.Android;
        // Some tests change the step to one second; it goes back to 0.02 here.
        FrameLoop.fixedDeltaTime = 0.02f;
        Dir = Path.Combine(Path.GetTempPath(), "evsarix-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Dir);
        Application.persistentDataPath = Dir;
        typeof(Manager).GetField("envarsPath", Statics).SetValue(null, EnvarsFile);
        // Time.fixedTime is never reset between tests, so the poll time is set to the current
        // clock rather than the snapshot's old value.
        typeof(Manager).GetField("lastMessagePoll", Statics).SetValue(null, Time.fixedTime);
        lock (lines) lines.Clear();
        Port = Server.FreePort();
        // By default, zone and featured mediate only to 'none', and several plugins have empty
        // configs; tests edit this through Plugins, Ads and Takeovers before Start writes it out.
        Config = J("{'evsarix':{'url':'http://127.0.0.1:" + Port + "/api/','plugins':{'mediation':{'ads':{'zone':{'none':1}},"
            + "'takeovers':{'featured':{'none':1}}},'none':{},'inbox':{},'analytics':{},'envars':{},'content':{}}}}").AsObject();
        Data = J("{'bundleId':'" + Bundle + "','appKey':'test-key','version':{'newest':'1.0.0'},'messages':[],'content':{'levels':{'count':3}}}").AsObject();
    }

    // Writes the config resource and the server's data, starts the server, then the game's scene and its first frame.
    protected void Start(string bundleId = Bundle, bool ios = false)
    {
        // Unless a test set its own envars, the server data gets a deep copy of Config as it
        // stands at Start, test edits included.
        Data["envars"] ??= Config.DeepClone();
        string data = Path.Combine(Dir, "data.json");
        File.WriteAllText(data, Data.ToJsonString());
        // Resources.Load reads Resources/<path>.json beside the test binary, so the config is
        // written there under Bundle.
        string resources = Path.Combine(AppContext.BaseDirectory, "Resources");
        Directory.CreateDirectory(resources);
        File.WriteAllText(Path.Combine(resources, Bundle + ".json"), Config.ToJsonString());
        server = new Server(data, Port);
        server.Start();
        // AddComponent runs Awake at once, so the SDK's settings below are set after its Awake but
        // before the Frame call runs its Start.
        Events = Make("EventReceiver").AddComponent<Receiver>();
        Make("NativeAlertManager").AddComponent<NativeAlertManager>();
        EvsarixBehaviour sdk = Make("Evsarix").AddComponent<EvsarixBehaviour>();
        sdk.appVersion = "1.0.0";
        EvsarixBehaviour.PlatformSettings settings = ios ? sdk.iosSettings : sdk.androidSettings;
        settings.bundleId = bundleId;
        settings.appKey = "test-key";
        sdk.eventReceiver = Events.gameObject;
        FrameLoop.Frame();
    }

    GameObject Make(string name)
    {
        GameObject o = new GameObject(name);
        objects.Add(o);
        return o;
    }

    void Stop()
    {
        server?.Stop();
        server = null;
        // Destroy takes each object and its components out of the frame loop, and their coroutines
        // are dropped on the next frame.
        objects.ForEach(UnityEngine.Object.Destroy);
        objects.Clear();
        if (Dir != null && Directory.Exists(Dir)) Directory.Delete(Dir, true);
    }

    public void Dispose() => Stop();

    // JSON with ' for ".
    protected static JsonNode J(string json) => JsonNode.Parse(json.Replace('\'', '"'));

    /// <summary>
    /// Runs frames until the condition holds, sleeping 1 ms between them to give background HTTP
    /// posts time, and fails after the given seconds of real time; the game clock still moves one
    /// step per frame.
    /// </summary>
    protected static void RunUntil(Func<bool> done, double seconds = 10)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            if (watch.Elapsed.TotalSeconds > seconds) Assert.Fail("timed out");
            FrameLoop.Frame();
            Thread.Sleep(1);
        }
    }

    protected static void Frames(int n)
    {
        // No sleeping here: at the default 0.02 step, 60 frames advance Time.fixedTime by 1.2
        // seconds.
        for (int i = 0; i < n; i++) FrameLoop.Frame();
    }

    protected static string[] Log() { lock (lines) return lines.ToArray(); }
    protected static bool Has(params string[] parts) => Count(parts) > 0;
    /// <summary>
    /// A line counts only when it contains every part given.
    /// </summary>
    protected static int Count(params string[] parts) => Log().Count(l => parts.All(l.Contains));

    // The envelope of the last request posted for the method.
    protected static JsonNode Post(string method) =>
        JsonNode.Parse(Log().Last(l => l.Contains("POST data is: {\"method\":\"" + method + "\"")).Split("POST data is: ", 2)[1]);

    protected static AndroidCall[] Calls(string key) => AndroidDevice.Calls.Where(c => c.Class + "." + c.Method == key).ToArray();
    protected static void Answer(string key, object value) => AndroidDevice.Answers[key] = value;
}
