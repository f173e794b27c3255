/*
 * Banner-ad plugin that never shows an ad: LoadAds reports failure at once through the delegate,
 * and the other methods do nothing.
 */
using Evsarix;
using UnityEngine;
using LitJson;

namespace EvsarixPlugin {
  public class Iad :  Evsarix.BannerAdsPlugin, Evsarix.SynchronizePlugin {
    private static int STATUS_LOADING = 1;
    private static int STATUS_DONE = 2;
    private static int STATUS_ERROR = 3;

    private BannerAdsDelegate pending = null;

    public Iad () {
    }
    
    public void Initialize(VariableProvider data)
    {
    }

    public void Reconfigure(VariableProvider data) {}
    
    public void LoadAds(BannerAdOptions options, BannerAdsDelegate del) {
        // The caller is told synchronously, before LoadAds returns.
        del.FailedAds();
    }
    
    public void CloseAds() {
    }

    public void Synchronize(float delta) {
    }
    
  }
}
