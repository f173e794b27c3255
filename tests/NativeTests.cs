/*
 * Exercises the native bridge against a scripted device. Each test primes device replies with
 * Answer, drives the code, then checks the recorded device calls (Calls), the log (Has) or its
 * callbacks. Tests that rely on queued alerts or frame-driven polling call Start first. The JNI
 * and device-fact tests call straight through without it. Facts, Game and TapjoyPlugin are key
 * prefixes naming the Java target and method that each Answer and Calls lookup refers to.
 */
using System;
using System.Linq;
using Evsarix;
using UnityEngine;
using Xunit;

public class NativeTests : Harness
{
    const string Facts = NI + "NativeInterface.getNative";
    const string Game = "com/x/Game";
    const string TapjoyPlugin = "com.tapjoy.TapjoyConnectUnityPlugin.";

    [Fact] // Job 15
    public void AlertWaitsForTheDeviceAndMapsItsButtonIndexToTheOptionText()
    {
        Start();
        int polls = 0;
        // The device reply turns from -1 (still open) to 1 only on its third poll, so the callback
        // must stay silent until then.
        Answer(AlertIndex, (Func<object>)(() => ++polls < 3 ? -1 : 1));
        string result = null;
        NativeInterface.DisplayAlertDelegate("Quit?", "Sure", new[] { "Yes", "No" }, r => result = r);
        // The options reach the device joined with ';' in the order given.
        Assert.Equal(new object[] { "Quit?", "Sure", "Yes;No" }, Calls(Alert).Single().Args);
        Frames(1);
        Assert.Null(result);
        Frames(3);
        // Index 1 selects the second option, so the callback receives the option text "No", not
        // the index.
        Assert.Equal("No", result);
    }

    [Fact]
    public void AlertsShowOneAtATimeInTheOrderAsked()
    {
        Start();
        // A reply of -1 keeps the first alert open, so the other two must wait in the queue.
        Answer(AlertIndex, -1);
        var r = new Recorder();
        foreach (string t in new[] { "A", "B", "C" }) NativeInterface.DisplayAlert(t, t, new[] { t + "0", t + "1" }, r);
        Frames(2);
        // Only A has reached the device after two frames; B and C stay queued while A is open.
        Assert.Single(Calls(Alert));
        Answer(AlertIndex, 1);
        Frames(3);
        Assert.Equal(new object[] { "A", "B", "C" }, Calls(Alert).Select(c => c.Args[0]));
        // With every answer at 1, each alert closes on its second option in turn, and the next one
        // is shown only after the previous one has closed.
        Assert.Equal(new[] { "closed:A1", "closed:B1", "closed:C1" }, r.Got);
        // A null option list is refused with an exception rather than queued.
        Assert.Throws<Exception>(() => NativeInterface.DisplayAlert("x", "y", null));
    }

    [Fact] // Job 16
    public void DeviceFactsComeFromTheDeviceOnAndroidAndFallBackElsewhere()
    {
        // Each fact is read from the device under getNative followed by the fact's name.
        Answer(Facts + "DeviceLanguage", "fr");
        Answer(Facts + "DeviceID", "dev-1");
        Answer(Facts + "MACAddress", "aa:bb");
        Answer(Facts + "DeviceCountry", "FR");
        Assert.Equal("fr", NativeInterface.GetDeviceLanguage());
        Assert.Equal("dev-1", NativeInterface.GetDeviceID());
        Assert.Equal("aa:bb", NativeInterface.GetDeviceMACAddress());
        Assert.Equal("FR", NativeInterface.GetDeviceCountry());
        NativeInterface.DisplayURL("http://x.example/");
        Assert.True(Has("OpenURL: http://x.example/"));
        // The install ID parses as a GUID and is the same on a second call.
        string id = Manager.GetInstallID();
        Assert.True(Guid.TryParse(id, out _));
        Assert.Equal(id, Manager.GetInstallID());

        // Off Android, the country falls back to "Unknown" and the ID to
        // SystemInfo.deviceUniqueIdentifier.
        Application.platform = RuntimePlatform.LinuxPlayer;
        Assert.Equal("Unknown", NativeInterface.GetDeviceCountry());
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, NativeInterface.GetDeviceID());
        // The count stays at the four fact reads made on Android: the fallbacks, DisplayURL and
        // GetInstallID add no device call.
        Assert.Equal(4, AndroidDevice.Calls.Count);
    }

    [Fact] // Job 17
    public void JniCallsBuildTheSignatureFromArgumentTypesAndRefuseOthers()
    {
        Answer(Game + ".count", 42);
        Answer(Game + ".name", "bob");
        Answer(Game + ".ok", true);
        // The signature is built per argument (string to Ljava/lang/String;, int to I, bool to Z)
        // with the return type after the parenthesis, so "s", 3, true with an int result gives
        // (Ljava/lang/String;IZ)I.
        Assert.Equal(42, NativeInterface.JNICallInt(Game, "count", "s", 3, true));
        Assert.Equal("bob", NativeInterface.JNICallString(Game, "name"));
        Assert.True(NativeInterface.JNICallBool(Game, "ok", 7));
        NativeInterface.JNICallVoid(Game, "go", false);
        AndroidCall count = Calls(Game + ".count").Single();
        Assert.Equal("(Ljava/lang/String;IZ)I", count.Signature);
        Assert.Equal(new object[] { "s", 3, true }, count.Args);
        Assert.Equal("()Ljava/lang/String;", Calls(Game + ".name").Single().Signature);
        Assert.Equal("(I)Z", Calls(Game + ".ok").Single().Signature);
        Assert.Equal("(Z)V", Calls(Game + ".go").Single().Signature);
        // A float has no mapping, so the call throws before reaching the device, which the empty
        // Calls check below confirms.
        Exception e = Assert.Throws<Exception>(() => NativeInterface.JNICallVoid(Game, "bad", 1.5f));
        Assert.Equal("Invalid JNI parameter type", e.Message);
        Assert.Empty(Calls(Game + ".bad"));
    }

    [Fact] // Job 18
    public void NativeAlertBindingShowsTheAlertAndTheDevicesAnswerReachesOnClick()
    {
        Start();
        bool? clicked = null;
        NativeAlertManager.OnClick += b => clicked = b;
        NativeAlertBinding.ShowAlert("T", "M", "No", "Yes");
        // ShowAlert constructs the Java alert with title, message and both button labels in this
        // order, then calls show on it.
        Assert.Equal(new object[] { "T", "M", "No", "Yes" }, Calls("com.outblaze.util.UnityNativeAlert.<init>").Single().Args);
        Assert.Single(Calls("com.outblaze.util.UnityNativeAlert.show"));
        // The device's answer returns as a UnitySendMessage to NativeAlertManager.DidClick with
        // the text "True", which reaches OnClick as the bool true.
        AndroidDevice.UnitySendMessage("NativeAlertManager", "DidClick", "True");
        Assert.True(clicked);
    }

    [Fact] // Job 20
    public void SpriteMirrorReportsAChangedPixelRectangleAndMarksUvsUninitialized()
    {
        var sprite = new SimpleSprite { lowerLeftPixel = new Vector2(1, 2), pixelDimensions = new Vector2(3, 4), uvsInitialized = true };
        var mirror = new SimpleSpriteMirror();
        // Mirror keeps a copy of lowerLeftPixel and pixelDimensions; DidChange compares the sprite
        // against that copy.
        mirror.Mirror(sprite);
        // An unchanged rectangle reports false and leaves uvsInitialized alone.
        Assert.False(mirror.DidChange(sprite));
        Assert.True(sprite.uvsInitialized);
        sprite.lowerLeftPixel = new Vector2(5, 2);
        // Moving x from 1 to 5 counts as a change, and DidChange clears uvsInitialized as a side
        // effect.
        Assert.True(mirror.DidChange(sprite));
        Assert.False(sprite.uvsInitialized);
        // Re-mirroring takes (5,2) and (3,4) as the new baseline, so only the later height change
        // from 4 to 9 is detected.
        mirror.Mirror(sprite);
        sprite.uvsInitialized = true;
        sprite.pixelDimensions = new Vector2(3, 9);
        Assert.True(mirror.DidChange(sprite));
        Assert.False(sprite.uvsInitialized);
    }

    [Fact] // Job 21
    public void TapjoyNativeCallsReachTheDevice()
    {
        Answer("com.unity3d.player.UnityPlayer.currentActivity", new AndroidJavaObject("android.app.Activity"));
        Answer(TapjoyPlugin + "GetTapPointsStatus", 2);
        TapjoyConnectPlugin.RequestTapjoyConnect("app", "secret");
        // The first argument is recorded as android.content.ContextWrapper, not as the
        // android.app.Activity answered for currentActivity.
        Assert.Equal(new object[] { "android.content.ContextWrapper", "app", "secret" }, Calls(TapjoyPlugin + "RequestTapjoyConnect").Single().Args);
        TapjoyConnectPlugin.ShowOffers();
        Assert.Single(Calls(TapjoyPlugin + "ShowOffers"));
        TapjoyConnectPlugin.SpendTapPoints(5);
        Assert.Equal(new object[] { 5 }, Calls(TapjoyPlugin + "SpendTapPoints").Single().Args);
        // GetTapPointsStatus hands back the device's int reply unchanged.
        Assert.Equal(2, TapjoyConnectPlugin.GetTapPointsStatus());
        EvsarixPlugin.Tapjoy.CompleteAction("tutorial");
        // CompleteAction goes through TapjoyInterface rather than the plugin class used above,
        // with signature (String)V.
        AndroidCall action = Calls(NI + "TapjoyInterface.completeAction").Single();
        Assert.Equal("(Ljava/lang/String;)V", action.Signature);
        Assert.Equal(new object[] { "tutorial" }, action.Args);
    }
}
