/*
 * Banner ad plugin that asks a native Android AdMob helper to load an ad and then polls it for
 * completion. LoadAds starts a load and stores the delegate. Synchronize, called periodically,
 * reads the native status and reports success or failure once, then clears the delegate so another
 * load can start. Only one load may be in flight.
 */
using UnityEngine;
using LitJson;
using Evsarix;

namespace EvsarixPlugin
{
    public class Admob : BannerAdsPlugin, Plugin, SynchronizePlugin
	{
		/// <summary>
		/// Status codes from the native getStatus; any other value, including 0 off Android, means
		/// keep waiting.
		/// </summary>
		private static int STATUS_LOADING = 1;
		private static int STATUS_DONE = 2;
		private static int STATUS_ERROR = 3;
		/// <summary>
		/// Delegate of the load in flight; while non-null, new loads fail at once.
		/// </summary>
		private BannerAdsDelegate pending;
		
		private static string AdMobClassPath = "com/tordavex/evsarix/unity/AdmobInterface";
		#region Admob Native Interface
		
		/// <summary>
		/// Returns 1 once the load was requested natively and 0 off Android, which LoadAds treats
		/// as an immediate failure.
		/// </summary>
		private int DisplayAdMob(int alignment, string appId)
		{
            if (Application.platform == RuntimePlatform.Android)
            {
                System.IntPtr clazz = AndroidJNI.FindClass(AdMobClassPath);
                System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, "loadAd", "(ILjava/lang/String;)V");
                jvalue[] args = new jvalue[2];
                args[0].i = alignment;
                args[1].l = new AndroidJavaObject("java.lang.String", appId).GetRawObject();
                AndroidJNI.CallStaticVoidMethod(clazz, method, args);
                return 1;
            }
			
			return 0;
		}
				
		private int GetAdMobStatus()
		{
            if (Application.platform == RuntimePlatform.Android)
            {
                System.IntPtr clazz = AndroidJNI.FindClass(AdMobClassPath);
                System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, "getStatus", "()I");
                int result = AndroidJNI.CallStaticIntMethod(clazz, method, new jvalue[]{});
                AndroidJNI.DeleteLocalRef(clazz);
                return result;
            }
			
			return 0;
		}
		
		private void CloseAdMob()
		{
            if (Application.platform == RuntimePlatform.Android)
            {
                System.IntPtr clazz = AndroidJNI.FindClass(AdMobClassPath);
                System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, "closeAds", "()V");
                AndroidJNI.CallStaticVoidMethod(clazz, method, new jvalue[]{});
            }
		}
		#endregion
		private string appId;
		#region Plugin Implementation
        public void Initialize(VariableProvider data)
        {
			// Taken from the plugin configuration and sent with every load request.
			appId = data.Get("appId").ToString();
        }

        public void Reconfigure(VariableProvider data)
        {
			appId = data.Get("appId").ToString();
        }
		#endregion
		
		#region Banner Plugin
		
		public void LoadAds(BannerAdOptions options, BannerAdsDelegate del)
		{
			if (pending != null)
			{
				del.FailedAds();
				return;
			}
			
			// The banner orientation value is passed as the native alignment integer.
			if (DisplayAdMob((int)options.orientation, appId) == 0)
			{
				del.FailedAds();
				return;
			}
			
			pending = del;
		}
		
		public void CloseAds()
		{
			CloseAdMob();
		}
		
		#endregion
		
		#region Synchronize Plugin
		/// <summary>
		/// Each call asks the native side for status only while a load is pending; the delegate is
		/// cleared after it is told, so it hears about each load once.
		/// </summary>
		public void Synchronize(float delta)
		{
			if (pending != null)
			{
				int status = GetAdMobStatus();
				if (status == STATUS_ERROR)
				{
					Manager.Log("AdMob ad loading failed");
					pending.FailedAds();
					pending = null;
				} else if (status == STATUS_DONE)
				{
					Manager.Log("Finished loading AdMob ad");
					pending.ReceivedAds();
					pending = null;
				}
			}
		}
		#endregion
	}
}
