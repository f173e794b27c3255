/*
 * Loads MoPub banners through the Android interface and reports the outcome on a later pass.
 * LoadAds starts a load and stores the delegate. On each pass, Synchronize polls getStatus and
 * calls that delegate once, on done or on error. It then clears the delegate, which lets the next
 * load through.
 */
using UnityEngine;
using Evsarix;

namespace EvsarixPlugin
{
    /// <summary>
    /// MoPub banners on Android, tracked by polling the native load status.
    /// </summary>
    public class Mopub : BannerAdsPlugin, Plugin, SynchronizePlugin
	{
		private static int STATUS_DONE = 2;
		private static int STATUS_ERROR = 3;
		/// <summary>
		/// Delegate of the load in progress, or null when none is running; only one load runs at a
		/// time.
		/// </summary>
		private BannerAdsDelegate pending;
		
		private static string MopubClassPath = "com/tordavex/evsarix/unity/MopubInterface";
		private string adUnitId;
		
        public void Initialize(VariableProvider data)
        {
			adUnitId = data.Get("adUnitId").ToString();
        }

        public void Reconfigure(VariableProvider data)
        {
			Initialize(data);
        }
		
		/// <summary>
		/// Off Android, or while a load is pending, the request fails at once.
		/// </summary>
		public void LoadAds(BannerAdOptions options, BannerAdsDelegate del)
		{
			if (pending != null || Application.platform != RuntimePlatform.Android)
			{
				del.FailedAds();
				return;
			}
			
			NativeInterface.JNICallVoid(MopubClassPath, "loadAd", (int)options.orientation, adUnitId);
			pending = del;
		}
		
		public void CloseAds()
		{
            if (Application.platform == RuntimePlatform.Android)
            {
				NativeInterface.JNICallVoid(MopubClassPath, "closeAds");
            }
		}
		
		public void Synchronize(float delta)
		{
			if (pending != null)
			{
				// Any status other than 2 or 3, such as still loading, leaves the delegate pending
				// for the next pass.
				int status = NativeInterface.JNICallInt(MopubClassPath, "getStatus");
				if (status == STATUS_ERROR)
				{
					Manager.Log("MoPub ad loading failed");
					pending.FailedAds();
					pending = null;
				} else if (status == STATUS_DONE)
				{
					Manager.Log("Finished loading MoPub ad");
					pending.ReceivedAds();
					pending = null;
				}
			}
		}
	}
}
