/*
 * Tests of ad mediation, banners, takeovers, the offer wall and more-apps, each built on Harness.
 * A test edits the plugin and mediation config, scripts native answers with Answer, calls Start,
 * then drives frames with Frames or RunUntil. Results are read from three places: the native calls
 * recorded per "Class.Method" key, the shared log lines through Has and Count, and the tags a
 * Recorder collects from the SDK's delegate callbacks. A callback asserted right after a call,
 * with no frame run in between, shows that the SDK reported it synchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Evsarix;
using UnityEngine;
using Xunit;

public class AdsTests : Harness
{
    /// <summary>
    /// Class prefixes for Calls and Answer keys; a key is the class path plus the method name, as
    /// in Admob + "getStatus".
    /// </summary>
    const string Admob = NI + "AdmobInterface.", Mopub = NI + "MopubInterface.", Tapjoy = NI + "TapjoyInterface.";
    const string Adcolony = NI + "AdcolonyInterface.", Chartboost = NI + "ChartboostInterface.", Offers = NI + "OffersInterface.";
    /// <summary>
    /// Unlike the others, this prefix is not built on NI, so it names a different package path.
    /// </summary>
    const string Wasabi = "com/outblaze/evsarix/unity/WasabiInterface.";

    /// <summary>
    /// Gives Chartboost a config and scripts whether its isReady answers true or false.
    /// </summary>
    void AddChartboost(bool ready)
    {
        Plugins["chartboost"] = J("{'appId':'cb','appSignature':'sig'}");
        Answer(Chartboost + "isReady", ready);
    }

    [Fact] // Job 7
    public void ShowAdsLoadsTheMediatedBannerThenClosesAndReloadsIt()
    {
        Ads["zone"] = J("{'admob':1}");
        Plugins["admob"] = J("{'appId':'am'}");
        Answer(Admob + "getStatus", 2);
        Start();
        // The banner is loaded once by the end of Start's first frame, with arguments 0 and the
        // app id from the admob config.
        Assert.Equal(new object[] { 0, "am" }, Calls(Admob + "loadAd").Single().Args);
        RunUntil(() => Has("Finished loading AdMob ad"));
        // Every getStatus poll must be matched by one DeleteLocalRef naming the AdmobInterface
        // class, so no local reference is left behind per poll.
        Assert.Equal(Calls(Admob + "getStatus").Length, Calls("JNI.DeleteLocalRef").Count(c => (string)c.Args[0] == NI + "AdmobInterface"));
        // With a one-second step each frame moves Time.fixedTime by one second, so the 206 frames
        // below cover about 206 seconds of game time, in which exactly one close and one further
        // load are expected.
        FrameLoop.fixedDeltaTime = 1;
        Frames(206);
        Assert.Single(Calls(Admob + "closeAds"));
        Assert.Equal(2, Calls(Admob + "loadAd").Length);
    }

    [Fact]
    public void MediationFollowsWeightsSkipsExclusionsAndNeverPicksAWeightUnderOnePercent()
    {
        Ads["w"] = J("{'admob':2,'mopub':1,'tiny':0.005}");
        Start();
        // Seeding after Start makes the 300 picks below the same on every run.
        UnityEngine.Random.InitState(3);
        Func<List<string>, string> pick = ex => Manager.PerformMediation(MediationType.MEDIATION_ADS, "w", ex);
        var picks = Enumerable.Range(0, 300).Select(_ => pick(null)).ToList();
        Assert.DoesNotContain("tiny", picks);
        // Admob holds 2 of the 3.005 total weight, so about 200 of 300 picks are expected; 170 to
        // 230 leaves room on both sides.
        Assert.InRange(picks.Count(p => p == "admob"), 170, 230);
        // Excluding admob leaves mopub as the only pick, since tiny is still below one percent of
        // the remaining 1.005.
        Assert.All(Enumerable.Range(0, 30).Select(_ => pick(new List<string> { "admob" })), p => Assert.Equal("mopub", p));
        // With admob and mopub excluded, tiny carries all the remaining weight and is picked.
        Assert.Equal("tiny", pick(new List<string> { "admob", "mopub" }));
        // Excluding every entry must throw; Assert.Throws requires the exact type Exception, not a
        // subclass.
        Assert.Throws<Exception>(() => pick(new List<string> { "admob", "mopub", "tiny" }));
        // The zone exists only under ads, so a takeover mediation for it gives null.
        Assert.Null(Manager.PerformMediation(MediationType.MEDIATION_TAKEOVER, "w", null));
    }

    [Fact]
    public void BannerRetriesWithoutTheFailingPluginAndTellsTheCallerAfterTheLastRetry()
    {
        Plugins["iad"] = new JsonObject();
        Plugins["admob"] = J("{'appId':'am'}");
        Plugins["mopub"] = J("{'adUnitId':'mu'}");
        Plugins["tapjoy"] = J("{'appId':'tj','appSecret':'s'}");
        // Each real plugin has weight 1; 'none' at 0.001 is about 0.1 percent of rescue's 1.001
        // and less of doomed's 4.001.
        Ads["rescue"] = J("{'iad':1,'none':0.001}");
        Ads["doomed"] = J("{'iad':1,'admob':1,'mopub':1,'tapjoy':1,'none':0.001}");
        Answer(Admob + "getStatus", 3);
        Answer(Mopub + "getStatus", 3);
        Answer(Tapjoy + "getAdStatus", 3);
        Start();
        var r = new Recorder();
        Manager.LoadBannerAds("rescue", new BannerAdOptions(), r);
        // ads is recorded with no frame run, so the rescue zone reports success synchronously.
        Assert.Equal(new[] { "ads" }, r.Got);
        r.Got.Clear();
        Manager.LoadBannerAds("doomed", new BannerAdOptions(), r);
        RunUntil(() => r.Got.Count > 0);
        // Sixty more frames after the failure must bring no second callback, and each plugin
        // scripted with status 3 must have been loaded just once.
        Frames(60);
        Assert.Equal(new[] { "adsFailed" }, r.Got);
        Assert.Single(Calls(Admob + "loadAd"));
        Assert.Single(Calls(Mopub + "loadAd"));
        Assert.Single(Calls(Tapjoy + "loadAds"));
        // The iad loading line appears twice across the two zones.
        Assert.Equal(2, Count("Loading Banner Ads from iad"));
    }

    [Fact] // Job 8
    public void LoadTakeoverPlaysTheMediatedTakeoverAndRelaysItsFinish()
    {
        Plugins["adcolony"] = J("{'appId':'ac','zones':{'vz':'featured','vb':'bonus'}}");
        Takeovers["featured"] = J("{'adcolony':1}");
        Answer(Adcolony + "isVideoReady", true);
        int opens = 0, closed = 0;
        // The answer is a function whose result is true the first time it runs and false after, so
        // the video looks open once and then closed.
        Answer(Adcolony + "isVideoOpen", (Func<object>)(() => opens++ == 0));
        TakeoverImpl.onFeaturedAppClosed += () => closed++;
        Start();
        // initialize gets the app id, the app version Harness sets (1.0.0) and the zones flattened
        // as id;name pairs joined by ';'.
        Assert.Equal(new object[] { "ac", "1.0.0", "vz;featured;vb;bonus" }, Calls(Adcolony + "initialize").Single().Args);
        Manager.LoadTakeover("featured", new TakeoverImpl());
        // playVideo is called before any frame runs, while closed stays 0 until frames are driven.
        Assert.Equal("featured", Calls(Adcolony + "playVideo").Single().Args[0]);
        Assert.Equal(0, closed);
        RunUntil(() => closed == 1);
    }

    [Fact]
    public void TakeoverRetriesWithoutTheFailingPluginAndRelaysTheFinalFailure()
    {
        AddChartboost(false);
        Plugins["wasabi"] = new JsonObject();
        Plugins["adcolony"] = J("{'appId':'ac','zones':{}}");
        Plugins["tapjoy"] = J("{'appId':'tj','appSecret':'s'}");
        Takeovers["rescue"] = J("{'chartboost':1,'none':0.001}");
        Takeovers["doomed"] = J("{'chartboost':1,'wasabi':1,'adcolony':1,'tapjoy':1,'none':0.001}");
        Answer(Tapjoy + "getTakeoverStatus", 3);
        int closed = 0;
        TakeoverImpl.onFeaturedAppClosed += () => closed++;
        Start();
        var r = new Recorder();
        Manager.LoadTakeover("rescue", r);
        // Rescue must end in loaded then finished with no frame run, although Chartboost is
        // scripted as not ready.
        Assert.Equal(new[] { "loaded", "finished" }, r.Got);
        Manager.LoadTakeover("doomed", new TakeoverImpl());
        RunUntil(() => closed > 0);
        Frames(60);
        Assert.Equal(1, closed);
        // Chartboost is asked twice across both zones; each other plugin is tried once in doomed
        // before the failure is logged and closed rises to exactly 1.
        Assert.Equal(2, Calls(Chartboost + "isReady").Length);
        Assert.Single(Calls(Wasabi + "isReady"));
        Assert.Single(Calls(Adcolony + "isVideoReady"));
        Assert.Single(Calls(Tapjoy + "loadTakeover"));
        Assert.True(Has("TakeoverImpl: TAKE OVER LOAD FAILED"));
    }

    [Fact]
    public void WithAdsDisabledNothingLoadsButMediationOffersStillShow()
    {
        PlayerPrefs.SetInt("adsDisabled", 1);
        Ads["zone"] = J("{'admob':1}");
        Plugins["admob"] = J("{'appId':'am'}");
        AddChartboost(true);
        Takeovers["featured"] = J("{'none':1,'chartboost':1}");
        Start();
        Frames(30);
        var r = new Recorder();
        Manager.LoadBannerAds("zone", new BannerAdOptions(), r);
        Manager.LoadTakeover("featured", r);
        // Neither a banner nor a takeover gives any callback or native call while adsDisabled is
        // 1, yet ShowMediationOffers below still shows Chartboost for the same zone.
        Assert.Empty(r.Got);
        Assert.Empty(Calls(Admob + "loadAd"));
        Assert.Empty(Calls(Chartboost + "isReady"));
        Manager.ShowMediationOffers("featured", r);
        Assert.Equal(new[] { "loaded", "finished" }, r.Got);
        Assert.Equal("featured", Calls(Chartboost + "show").Single().Args[0]);
    }

    [Fact] // Mend: Tapjoy takeovers config without "zones"
    public void TapjoyTakeoverWithoutZonesLoadsUnderTheZonesOwnName()
    {
        // The takeovers section has no zones entry, so loadTakeover must get the zone's own name,
        // bonus.
        Plugins["tapjoy"] = J("{'appId':'tj','appSecret':'s','takeovers':{}}");
        Takeovers["bonus"] = J("{'tapjoy':1}");
        Start();
        Manager.LoadTakeover("bonus");
        Assert.Equal("bonus", Calls(Tapjoy + "loadTakeover").Single().Args[0]);
    }

    [Fact] // Job 9
    public void OfferWallWithSeveralZonesShowsTheWallThenTheZonePickedThere()
    {
        Plugins["offers"] = J("{'messages':{'title':'T','description':'D','errorMessage':'E'},"
            + "'offeringItems':[{'title':'One','zone':'featured'},{'title':'Two','zone':'bonus'}]}");
        Plugins["wasabi"] = new JsonObject();
        AddChartboost(true);
        Takeovers["featured"] = J("{'none':1,'wasabi':1}");
        Takeovers["bonus"] = J("{'chartboost':1}");
        Start();
        Assert.Equal(2, Manager.GetOfferCount());
        var r = new Recorder();
        Manager.ShowOfferWall(r);
        // showOfferWall gets the title, description and error message, then the items as
        // title,zone, with a trailing empty field, joined by ';'.
        Assert.Equal(new object[] { "T", "D", "E", "One,featured,;Two,bonus," }, Calls(Offers + "showOfferWall").Single().Args);
        Assert.Empty(r.Got);
        // Nothing reaches the recorder until getZone answers a zone; the frames run by RunUntil
        // then show the picked zone through Chartboost.
        Answer(Offers + "getZone", "bonus");
        RunUntil(() => r.Got.Contains("finished"));
        Assert.Equal("bonus", Calls(Chartboost + "show").Single().Args[0]);
    }

    [Fact] // Mend: one offer zone
    public void OfferWallWithOneZoneReportsItsTakeoverToTheGivenDelegate()
    {
        Plugins["offers"] = J("{'messages':{},'offeringItems':[{'title':'One','zone':'featured'}]}");
        AddChartboost(true);
        Takeovers["featured"] = J("{'chartboost':1}");
        Start();
        var r = new Recorder();
        Manager.ShowOfferWall(r);
        Assert.Equal(new[] { "loaded", "finished" }, r.Got);
        // With one item the wall is skipped: the takeover for its zone runs at once and reports to
        // the given recorder.
        Assert.Empty(Calls(Offers + "showOfferWall"));
    }

    [Fact] // Job 10
    public void MoreAppsIsEnabledAndOpensTheConfiguredUrl()
    {
        Plugins["moreapps"] = J("{'url':'market://more'}");
        Start();
        Assert.True(Manager.IsMoreAppsEnabled());
        var r = new Recorder();
        Manager.ShowMoreApps(r);
        Assert.Equal(new[] { "loaded", "finished" }, r.Got);
        // Application.OpenURL writes "OpenURL: " plus the address through Debug.Log, so the log
        // shows which address was opened.
        Assert.True(Has("OpenURL: market://more"));
    }
}
