/*
 * Configures and starts the Evsarix Manager when the scene starts, then relays the Manager's
 * callbacks to the eventReceiver GameObject as Unity broadcast messages. Start picks the
 * per-platform keys, reads the ads preference, attaches four handlers and calls
 * Manager.Initialize. After that, a coroutine cycles banner ads, Update drives Manager.Synchronize
 * every frame, and pause or resume ends or begins a session. Both this object and eventReceiver
 * are kept alive across scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

using Evsarix;

/* 
 * EvsarixBehaviour.cs is an example of how to use the evsarix library with Unity.
 */
public class EvsarixBehaviour : MonoBehaviour
{
    [Serializable]
    public class PlatformSettings {
      public string bundleId;
      public string appKey;
    }

    public string appVersion;
    public GameObject eventReceiver;
    public bool debug;
    public PlatformSettings androidSettings = new PlatformSettings();
    public PlatformSettings iosSettings = new PlatformSettings();
    public string adsPrefName = "adsDisabled";
    // Use this for initialization
    void Start () 
    {
      InitializeInfo data = new InitializeInfo();
      DontDestroyOnLoad(eventReceiver);
      
      // Only an iPhone player uses iosSettings; every other platform, including the editor, gets
      // androidSettings.
      PlatformSettings settings = Application.platform == RuntimePlatform.IPhonePlayer ? this.iosSettings : this.androidSettings;
      
      data.bundleId = settings.bundleId;
      
      data.appKey = settings.appKey;
      
      data.appVersion = this.appVersion;
      
      data.debug = debug;
      
      data.adsEnabled = IsAdsEnabled();
      
      // Fixed rate handed to the Manager; it is not exposed as an inspector field.
      data.messagePollRate = 300.0f;
      
      data.onCreditReceived += onCreditsReceived;
      
      data.onPurchaseReceived += onPurchaseReceived;
      
      data.onTextMessageReceived += onTextMessageReceived;

      data.onMessageReceived += onMessageReceived;
      
      if (data.adsEnabled)
        Manager.Log ("Ads are enabled");
      else 
        Manager.Log ("Ads are disabled");
      
      Manager.Initialize(data);
      
      this.StartCoroutine("ShowAds");
      
      /* Keeps this object across scene changes. */
      DontDestroyOnLoad(this);
    }
    
    /// <summary>
    /// The preference is read again before each cycle, so a non-zero value stops the loop only
    /// after the current cycle ends. Each cycle shows a banner for 200 seconds, closes it and waits
    /// 5 seconds.
    /// </summary>
    IEnumerator ShowAds() {
      while (IsAdsEnabled()) {
        Manager.LoadBannerAds("zone",  new BannerAdOptions(BannerAdsOrientation.EVSARIX_BANNER_ADS_ORIENTATION_TOP));
        yield return new WaitForSeconds(200);
        Manager.CloseBannerAds();
        yield return new WaitForSeconds(5);
      }
    }

    /*
     * All these functions "relay" messages from the internal SDK to the eventReceiver
     * through a broadcast. The attacher should simply implement a function with the
     * corresponding call information as described in the README.
     */
    void onCreditsReceived(int points) {
      // BroadcastMessage calls the named method on eventReceiver and its children; with the
      // default options Unity logs an error if none of them implements it.
      eventReceiver.BroadcastMessage("onCreditsRecieved", points);
    }

    void onPurchaseReceived(string itemName, PurchaseStatus status) {
      // Every status other than EVSARIX_PURCHASE_SUCCESSFUL goes to onPurchaseFailed, and both
      // receive only the item name.
      eventReceiver.BroadcastMessage(status == PurchaseStatus.EVSARIX_PURCHASE_SUCCESSFUL ? "onPurchaseSucceeded" : "onPurchaseFailed", itemName);
    }

    void onTextMessageReceived(string subject, string text) {
      MessageData data = new MessageData();
      data.subject = subject;
      data.text = text;
      // Subject and text are packed into one MessageData because BroadcastMessage passes a single
      // argument.
      eventReceiver.BroadcastMessage("onTextMessageReceived", data);
    }

    void onMessageReceived(Message msg) {
      // DontRequireReceiver means no error is logged when no listener implements
      // onMessageReceived.
      eventReceiver.BroadcastMessage("onMessageReceived", msg, SendMessageOptions.DontRequireReceiver);
    }
    
    public class MessageData {
      public string subject;
      public string text;
    }
    
    /// <summary>
    /// Ads count as enabled while the preference is missing or 0; any non-zero value, such as 1,
    /// disables them.
    /// </summary>
    bool IsAdsEnabled() {
      int ret = PlayerPrefs.GetInt(adsPrefName, 0);
      if (ret != 0)
        return false;
      return true;
    }
    
    // Update is called once per frame
    void Update () {
      Manager.Synchronize();
    }

    void OnApplicationPause(bool pauseStatus) {
      // pauseStatus is true when the app goes to the background, which ends the session; resuming
      // begins a new one.
      if (pauseStatus)
        Manager.EndSession();
      else
        Manager.BeginSession();
    }
}
