/*
 * Covers startup and the periodic sync. It checks which plugins Start configures or removes, the
 * first session and message request, and that Initialize takes effect only once. It also checks
 * how often plugins and the server are polled in game time. Finally, it checks how envars fetched
 * from the server or saved on disk replace the bundled configuration. Game time advances through
 * FrameLoop.Frame, either directly, via Frames or via RunUntil, and Reset clears the harness for a
 * second start within one test.
 */
using System;
using System.IO;
using System.Linq;
using Evsarix;
using LitJson;
using UnityEngine;
using Xunit;

public class StartAndSyncTests : Harness
{
    const string Flurry = NI + "FlurryInterface.";
    const string Admob = NI + "AdmobInterface.";

    [Fact] // Job 1
    public void StartInitializesConfiguredPluginsRemovesOthersBeginsSessionAndAsksForMessages()
    {
        Plugins["flurry"] = J("{'apiKey':'fk'}");
        Start();
        Assert.Equal(new object[] { "fk" }, Calls(Flurry + "initialize").Single().Args);
        // A plugin without config is removed and logged both as missing and as errored; the
        // configured flurry plugin is kept.
        Assert.True(Has("No configuration present for plugin Mopub, removing from plugin list."));
        Assert.True(Has("Removing plugin Mopub because it errored during initialization..."));
        Assert.False(Has("Removing plugin Flurry"));
        Assert.Single(Calls(Flurry + "beginSession"));
        // Start issues beginSession and then getMessages with types and maxCount both -1.
        RunUntil(() => Has("SERVER: beginSession {} -> 200") && Has("SERVER: getMessages {\"types\":-1,\"maxCount\":-1} -> 200"));

        // A second Initialize with another bundle is ignored: the bundle id and plugin calls stay
        // as they were after the first.
        Manager.Initialize(new InitializeInfo { bundleId = "other.bundle", appKey = "k" });
        Assert.Equal(Bundle, Manager.GetBundleId());
        Assert.Single(Calls(Flurry + "beginSession"));
        Assert.Single(Calls(Flurry + "initialize"));
    }

    [Fact] // Job 1
    public void StartWithABundleIdWithoutConfigResourceLogsAnError()
    {
        Start("missing.bundle");
        // An unknown bundle id has no config resource, and this is logged as an error.
        Assert.True(Has("ERROR: *** EVSARIX ERROR: EVSARIX: Unable to load envars json config file: missing.bundle"));
    }

    [Fact] // Job 1
    public void StartOnIPhoneInitializesWithTheIosSettings()
    {
        Application.platform = RuntimePlatform.IPhonePlayer;
        Start(ios: true);
        Assert.Equal(Bundle, Manager.GetBundleId());
        RunUntil(() => Has("SERVER: beginSession {} -> 200"));
    }

    [Fact] // Job 2
    public void SynchronizeHandsRepliesToCallbacksRunsPluginsAndPollsMessagesEveryPollRate()
    {
        Data["messages"] = J("[{'id':'M1','type':1,'subject':'s','message':'m','points':5,'data':{}}]");
        Ads["zone"] = J("{'admob':1}");
        Plugins["admob"] = J("{'appId':'am'}");
        Answer(Admob + "getStatus", 2);
        float t0 = Time.fixedTime;
        Start();
        // Status 2 lets the admob banner finish loading, and the first message poll credits 5
        // points.
        RunUntil(() => Events.Got.Contains("credit:5") && Has("Finished loading AdMob ad"));
        // From here each Frame advances fixedTime by one second, so the loops below count whole
        // seconds.
        FrameLoop.fixedDeltaTime = 1;
        while (Time.fixedTime - t0 < 299) FrameLoop.Frame();
        // At 299 s only the startup request for messages has run.
        Assert.Equal(1, Count("Requesting messages..."));
        while (Time.fixedTime - t0 < 302) FrameLoop.Frame();
        RunUntil(() => Has("SERVER: getMessages {\"types\":3,\"maxCount\":-1} -> 200"));
        // By 302 s a second poll has gone out, with types 3 instead of the startup -1, which
        // places the poll interval between 299 and 302 s.
        Assert.Equal(2, Count("Requesting messages..."));
    }

    [Fact]
    public void PluginsAreSyncedAtMostOncePerSyncRateOfGameTime()
    {
        Ads["zone"] = J("{'admob':1}");
        Plugins["admob"] = J("{'appId':'am'}");
        Start(); // the banner stays pending: admob polls its status at each sync pass
        Frames(125); // 2.5 s of game time at 0.02 s a frame, sync rate 0.25 s
        // 2.5 s at one pass per 0.25 s gives at most 10 status polls; the range from 8 allows for
        // where the first pass falls.
        Assert.InRange(Calls(Admob + "getStatus").Length, 8, 10);
    }

    [Fact]
    public void PluginFailingItsInitializationIsRemoved()
    {
        // An empty config with no appId makes admob fail its initialization.
        Plugins["admob"] = new System.Text.Json.Nodes.JsonObject(); // no appId
        Ads["banner"] = J("{'admob':1}");
        Start();
        Assert.True(Has("Removing plugin Admob because it errored during initialization..."));
        // Once removed, the plugin cannot serve the banner zone that names it, so loading throws.
        Exception e = Assert.Throws<Exception>(() => Manager.LoadBannerAds("banner", new BannerAdOptions()));
        Assert.Equal("Unable to find BannerAd plugin: admob", e.Message);
    }

    [Fact] // Job 13
    public void GetEnvarsSavesAChangedDocumentAndReconfiguresThePlugins()
    {
        Plugins["flurry"] = J("{'apiKey':'old'}");
        var doc = Config.DeepClone();
        // The changed apiKey and the added lives variable make the fetched document differ from
        // the bundled one.
        doc["evsarix"]["plugins"]["flurry"]["apiKey"] = "new";
        doc["lives"] = 5;
        Data["envars"] = doc;
        Start();
        Manager.GetEnvars();
        // A second initialize call shows flurry was reconfigured with the new key.
        RunUntil(() => Calls(Flurry + "initialize").Length == 2);
        Assert.Equal("new", Calls(Flurry + "initialize")[1].Args[0]);
        Assert.Equal(5, (int)(JsonData)Manager.GetVariable("lives"));
        // The changed document is saved to EnvarsFile.
        Assert.Contains("\"lives\":5", File.ReadAllText(EnvarsFile));
    }

    [Fact]
    public void GetEnvarsWithAnUnchangedDocumentSavesNothing()
    {
        Start();
        Manager.GetEnvars();
        RunUntil(() => Has("Envars have not changed..."));
        // An unchanged document writes no file and reconfigures nothing.
        Assert.False(File.Exists(EnvarsFile));
        Assert.False(Has("Reconfiguring plugin"));
    }

    [Fact]
    public void PersistedEnvarsReplaceTheResourceAndAnUnreadableCopyKeepsIt()
    {
        Plugins["flurry"] = J("{'apiKey':'resource'}");
        var saved = Config.DeepClone();
        saved["evsarix"]["plugins"]["flurry"]["apiKey"] = "persisted";
        // A saved file takes precedence over the bundled resource at Start.
        File.WriteAllText(EnvarsFile, saved.ToJsonString());
        Start();
        Assert.Equal("persisted", Calls(Flurry + "initialize").Single().Args[0]);

        // Reset clears the harness so the second Start begins fresh.
        Reset();
        Plugins["flurry"] = J("{'apiKey':'resource'}");
        // An unreadable saved file is ignored and the resource's key is used.
        File.WriteAllText(EnvarsFile, "{broken");
        Start();
        Assert.Equal("resource", Calls(Flurry + "initialize").Single().Args[0]);
    }
}
