/*
 * Covers the request cycle against the test server. This includes the JSON envelope and header
 * each request carries, error replies, the version check and its alerts, and event logging to both
 * the server and the flurry plugin. It also covers session begin and end on pause, and content
 * download. Server log lines of the form "SERVER: method params -> status" and device Calls serve
 * as evidence of what went out. Most tests prime Data or Plugins, call Start and then loop frames
 * with RunUntil, since replies are handled from the frame loop.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Evsarix;
using UnityEngine;
using Xunit;

public class ServerJobTests : Harness
{
    const string Flurry = NI + "FlurryInterface.";
    const string Country = NI + "NativeInterface.getNativeDeviceCountry";
    /// <summary>
    /// Version config with autoCheck off, so the server is asked only by an explicit
    /// CheckAppVersion.
    /// </summary>
    const string VersionConfig = "{'autoCheck':false,'url':'market://app','title':'T','message':'M','criticalTitle':'CT','criticalMessage':'CM'}";

    [Fact] // Job 3
    public void RequestPostsTheEnvelopeWithCredentialsAndGivesParamsOrError()
    {
        Start();
        var r = new Recorder();
        // One valid and one unknown method go out together; replies may come back in either order,
        // hence Contains.
        Manager.Request("getContent", new Dictionary<string, object> { ["id"] = "levels" }, r);
        Manager.Request("noSuchMethod", r);
        RunUntil(() => r.Got.Count == 2);
        Assert.Contains("complete:{\"count\":3}", r.Got);
        // An unknown method comes back as HTTP 400, and the error callback receives the status
        // code and reason.
        Assert.Contains("error:400 Bad Request", r.Got);
        // The posted envelope carries the api version, the caller's params and a header naming the
        // app bundle.
        var post = Post("getContent");
        Assert.Equal("2.0.0", (string)post["api"]);
        Assert.Equal("levels", (string)post["params"]["id"]);
        Assert.Equal(Bundle, (string)post["header"]["app"]["packageName"]);
        // A reply that is not JSON is an error too.
        var bad = new HttpListener();
        // A one-shot local listener answers the next request with HTML instead of JSON.
        int port = EvsarixServer.Server.FreePort();
        bad.Prefixes.Add("http://127.0.0.1:" + port + "/");
        bad.Start();
        bad.BeginGetContext(a => { var c = bad.EndGetContext(a); c.Response.OutputStream.Write(Encoding.UTF8.GetBytes("<html>oops</html>")); c.Response.Close(); }, null);
        // The private static evsarixURL is rewritten by reflection so the next request goes to
        // this listener.
        typeof(Manager).GetField("evsarixURL", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, "http://127.0.0.1:" + port + "/api/");
        Manager.Request("getContent", r);
        RunUntil(() => r.Got.Count == 3);
        // A body that is not JSON produces an error with empty text.
        Assert.Equal("error:", r.Got[2]);
        bad.Close();
    }

    [Fact] // Mend: the stored header
    public void NextRequestGoesOutWithTheStoredReplyHeader()
    {
        // The country is NZ when the first header is built.
        Answer(Country, "NZ");
        Start();
        RunUntil(() => Has("Request completed: ", "method: getMessages"));
        // The device now reports FR, so a freshly built header would differ.
        Answer(Country, "FR");
        // built counts the country reads so far; mark skips the log lines written before this
        // point.
        int built = Calls(Country).Length, mark = Log().Length;
        Manager.LogEvent("after");
        RunUntil(() => Has("Request completed: ", "method: logEvent"));
        // The header still says NZ and no new country read happened, so later requests reuse the
        // header stored from the reply instead of building a new one.
        Assert.Equal("NZ", (string)Post("logEvent")["header"]["locale"]["country"]);
        Assert.Equal(built, Calls(Country).Length);
        Assert.True(Has("SERVER: logEvent {\"name\":\"after\",\"params\":{}} -> 200"));
        // No ERROR line is logged after the mark.
        Assert.DoesNotContain(Log().Skip(mark), l => l.StartsWith("ERROR"));
    }

    [Fact]
    public void HeaderSplitsTheOsAtItsVersionAndNamesTheAgentPlatform()
    {
        string os = SystemInfo.operatingSystem;
        // The OS string is split at its version number: the text before it becomes osName, the
        // number becomes osVer, and the rest is dropped.
        SystemInfo.operatingSystem = "Android OS 4.4.2 / API-19 (KOT49H/1234)";
        Start();
        var header = Post("beginSession")["header"];
        Assert.Equal("Android OS", (string)header["device"]["osName"]);
        Assert.Equal("4.4.2", (string)header["device"]["osVer"]);
        SystemInfo.operatingSystem = "Linux";
        var device = JSONHeader.BuildHeader().device;
        // With no version number, osVer is empty and the whole string becomes osName.
        Assert.Equal("Linux|", device.osName + "|" + device.osVer);
        // Restored before the assertions that follow, which read the header captured at Start.
        SystemInfo.operatingSystem = os;
        Assert.Equal("android", (string)header["agent"]["platform"]);
        Assert.Equal("1.0.0", (string)header["app"]["ver"]);
        // Each player maps to its own name, while both editors report android.
        var platforms = new Dictionary<RuntimePlatform, string> {
            [RuntimePlatform.IPhonePlayer] = "ios", [RuntimePlatform.LinuxPlayer] = "linux", [RuntimePlatform.OSXPlayer] = "osx",
            [RuntimePlatform.WindowsPlayer] = "windows", [RuntimePlatform.WindowsEditor] = "android", [RuntimePlatform.OSXEditor] = "android" };
        foreach (var p in platforms)
        {
            Application.platform = p.Key;
            Assert.Equal(p.Value, JSONHeader.BuildHeader().agent.platform);
        }
    }

    [Fact] // Job 4
    public void CheckAppVersionReportsACriticalUpdateWhoseAlertOpensTheUrl()
    {
        Plugins["version"] = J(VersionConfig);
        // The server reports 1.1.0 as newest and critical, against app version 1.0.0.
        Data["version"] = J("{'newest':'1.1.0','critical':true}");
        Start();
        var r = new Recorder();
        Manager.CheckAppVersion(r);
        RunUntil(() => Has("OpenURL: market://app"));
        // The callback receives the critical title and message, not the normal pair.
        Assert.Equal(new[] { "update:CT|CM" }, r.Got);
        // The critical alert offers a single Update Now button, and choosing it opens the
        // configured url.
        Assert.Equal(new object[] { "CT", "CM", "Update Now" }, Calls(Alert).Single().Args);
    }

    [Fact]
    public void SessionStartChecksTheVersionByDefaultAndShowsTheNonCriticalAlert()
    {
        // With no autoCheck key, the version is checked at session start.
        Plugins["version"] = J("{'title':'T','message':'M','criticalTitle':'CT','criticalMessage':'CM'}");
        Data["version"] = J("{'newest':'1.1.0'}");
        // A reply of -1 keeps the alert open, so exactly one alert call is expected.
        Answer(AlertIndex, -1);
        Start();
        RunUntil(() => Calls(Alert).Length == 1);
        // A non-critical newer version uses title and message rather than the critical pair.
        Assert.Equal(new object[] { "T", "M", "Update Now" }, Calls(Alert)[0].Args);
    }

    [Fact] // Mend: a reply without "ver"
    public void VersionReplyWithoutVerCallsNoUpdateAvailable()
    {
        Plugins["version"] = J(VersionConfig);
        // Without Data["version"], the reply carries no version; that reaches the noUpdate
        // callback and shows no alert.
        Start();
        var r = new Recorder();
        Manager.CheckAppVersion(r);
        RunUntil(() => r.Got.Count > 0);
        Assert.Equal(new[] { "noUpdate" }, r.Got);
        Assert.Empty(Calls(Alert));
    }

    [Fact]
    public void FailedVersionCheckIsRetried()
    {
        Plugins["version"] = J(VersionConfig);
        Data["appKey"] = "another-key"; // every request is refused with 401
        Start();
        var r = new Recorder();
        Manager.CheckAppVersion(r);
        // Each refused request is followed by another, so three requests show at least two
        // retries.
        RunUntil(() => Count("Making request to: ", "method: checkAppVersion") >= 3);
        Assert.True(Has("Retrying version check..."));
        // While retrying, the callback receives nothing: neither an update nor a failure.
        Assert.Empty(r.Got);
    }

    [Fact] // Job 11
    public void LogEventsReachTheServerAndFlurry()
    {
        Plugins["flurry"] = J("{'apiKey':'k'}");
        Start();
        // Arguments are a name followed by key/value pairs, so ("won", "level", 3) becomes params
        // {"level":3}.
        Manager.LogEventList("won", "level", 3);
        Manager.LogStartEvent("boss");
        Manager.LogEndEventList("boss", "score", 10);
        RunUntil(() => Has("SERVER: logEvent") && Has("SERVER: logStartEvent") && Has("SERVER: logEndEvent"));
        Assert.True(Has("SERVER: logEvent {\"name\":\"won\",\"params\":{\"level\":3}} -> 200"));
        Assert.True(Has("SERVER: logStartEvent {\"name\":\"boss\",\"params\":{}} -> 200"));
        Assert.True(Has("SERVER: logEndEvent {\"name\":\"boss\",\"params\":{\"score\":10}} -> 200"));
        // Flurry receives the same name with the params serialized to a JSON string, "{}" when
        // empty.
        Assert.Equal(new object[] { "won", "{\"level\":3}" }, Calls(Flurry + "logEvent").Single().Args);
        Assert.Equal(new object[] { "boss", "{}" }, Calls(Flurry + "logStartEvent").Single().Args);
        Assert.Equal(new object[] { "boss", "{\"score\":10}" }, Calls(Flurry + "logEndEvent").Single().Args);
    }

    [Fact] // Job 12
    public void PauseEndsTheSessionAndResumeBeginsANewOne()
    {
        Plugins["flurry"] = J("{'apiKey':'k'}");
        Start();
        // Pausing ends the session both on the server and in the flurry plugin.
        FrameLoop.ApplicationPause(true);
        RunUntil(() => Has("SERVER: endSession {} -> 200"));
        Assert.Single(Calls(Flurry + "endSession"));
        FrameLoop.ApplicationPause(false);
        // Resuming begins a second session; the first came from Start.
        RunUntil(() => Count("SERVER: beginSession {} -> 200") == 2);
        Assert.Equal(2, Calls(Flurry + "beginSession").Length);
    }

    [Fact] // Job 14
    public void DownloadContentGivesTheServersContentOrFails()
    {
        Start();
        var r = new Recorder();
        Manager.DownloadContent("levels", r);
        Manager.DownloadContent("nothing", r);
        RunUntil(() => r.Got.Count == 2);
        // A known content id returns its content; an unknown one reaches the failure callback with
        // its id.
        Assert.Contains("content:levels|{\"count\":3}", r.Got);
        Assert.Contains("contentFailed:nothing", r.Got);
    }
}
