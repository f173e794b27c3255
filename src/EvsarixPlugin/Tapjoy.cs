using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using UnityEngine;
using LitJson;
using Evsarix;

public class TapjoyConnectPlugin
{
    [DllImport ("__Internal")]
    private static extern void _RequestTapjoyConnect(string appID, string secretKey);
	
	[DllImport ("__Internal")]
    private static extern void _ActionComplete(string actionID);
	
	[DllImport ("__Internal")]
    private static extern void _SetUserID(string userID);
	
	[DllImport ("__Internal")]
    private static extern void _ShowOffers();
	
	[DllImport ("__Internal")]
	private static extern void _GetFeaturedApp();

	[DllImport ("__Internal")]
	private static extern void _SetFeaturedAppDisplayCount(int displayCount);

	[DllImport ("__Internal")]
	private static extern int _ShowFeaturedAppFullScreenAd();
	
	[DllImport ("__Internal")]
    private static extern int _GetFeaturedAppStatus();
	
	[DllImport ("__Internal")]
	private static extern int _IsVideoAdClosed();
	
	[DllImport ("__Internal")]
	private static extern void _ShowDefaultEarnedCurrencyAlert();
	
	[DllImport ("__Internal")]
	private static extern void _GetTapPoints();
	
	[DllImport ("__Internal")]
	private static extern void _SpendTapPoints(int points);
	
	[DllImport ("__Internal")]
	private static extern void _AwardTapPoints(int points);
	
	[DllImport ("__Internal")]
    private static extern int _GetTapPointsStatus();
	
	[DllImport ("__Internal")]
	private static extern int _QueryTapPoints();
	
	[DllImport ("__Internal")]
	private static extern int _QueryEarnedPoints();

	[DllImport ("__Internal")]
	private static extern int _GetEarnedCurrencyStatus();

	[DllImport ("__Internal")]
	private static extern void _GetDisplayAd(int alignment);
	
	[DllImport ("__Internal")]
	private static extern void _CloseAds();
	
	[DllImport ("__Internal")]
	private static extern void _RefreshDisplayAd();
	
	[DllImport ("__Internal")]
	private static extern void _MoveDisplayAd(int x, int y);
	
	[DllImport ("__Internal")]
	private static extern void _SetUserDefinedColorWithIntValue(int color);
	
	[DllImport ("__Internal")]
	private static extern void _SetTransitionEffect(int transition);
	
	[DllImport("__Internal")]
	private static extern void _InitVideoAd();
	
	[DllImport("__Internal")]
	private static extern void _CloseTapjoyTakeover();
	
	[DllImport("__Internal")]
	private static extern int _GetBannerAdStatus();
	
	private static string TapjoyClassPath = "com/tordavex/evsarix/unity/TapjoyInterface";
	
	public static void RequestTapjoyConnect(string appID, string secretKey){
		#if UNITY_ANDROID && !UNITY_EDITOR
		using( AndroidJavaClass tapjoyPlugin = new AndroidJavaClass("com.tapjoy.TapjoyConnectUnityPlugin")) {
            using( AndroidJavaObject appContext = new AndroidJavaObject("android.content.ContextWrapper", UnityAndroidHelper.GetActivity().GetRawObject())) {
                tapjoyPlugin.CallStatic("RequestTapjoyConnect", appContext, appID, secretKey);
            }
        }
		#endif
		#if UNITY_IPHONE && !UNITY_EDITOR
		_RequestTapjoyConnect(appID, secretKey);
		#endif
	}
	
	public static void ActionComplete(string actionID){
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			_ActionComplete(actionID);
		}
	}
	
	public static void SetUserID(string userID){
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			_SetUserID(userID);
		}
	}
	
	public static void ShowOffers() {
		#if UNITY_ANDROID && !UNITY_EDITOR
		Testbed.log("Unity ShowOffers");
		using( AndroidJavaClass tapjoyPlugin = new AndroidJavaClass("com.tapjoy.TapjoyConnectUnityPlugin") ) {
			tapjoyPlugin.CallStatic("ShowOffers");
		}
		#endif
        #if UNITY_IPHONE && !UNITY_EDITOR
		_ShowOffers();
		#endif
	}
	
	public static void GetFeaturedApp()
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
			using( AndroidJavaClass tapjoyPlugin = new AndroidJavaClass("com.tapjoy.TapjoyConnectUnityPlugin")) { 
				 tapjoyPlugin.CallStatic("GetFeaturedApp");
			}
		#endif
        #if UNITY_IPHONE && !UNITY_EDITOR
		_GetFeaturedApp();
		#endif
	}

	public static void SetFeaturedAppDisplayCount(int displayCount)
	{
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			_SetFeaturedAppDisplayCount(displayCount);
		}
	}

	public static int ShowFeaturedAppFullScreenAd()
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
			using( AndroidJavaClass tapjoyPlugin = new AndroidJavaClass("com.tapjoy.TapjoyConnectUnityPlugin")) {
				return tapjoyPlugin.CallStatic<int>("ShowFeaturedAppFullScreenAd");
			}
		#endif
        #if UNITY_IPHONE && !UNITY_EDITOR
		return _ShowFeaturedAppFullScreenAd();
		#else
		return 0;
		#endif
	}
	
	public static int GetFeaturedAppStatus()
	{
        #if UNITY_ANDROID && !UNITY_EDITOR
			using( AndroidJavaClass tapjoyPlugin = new AndroidJavaClass("com.tapjoy.TapjoyConnectUnityPlugin")) {
				return tapjoyPlugin.CallStatic<int>("GetFeaturedAppStatus");
			}
		#endif
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			return _GetFeaturedAppStatus();
		}
		return 0;
	}
	
	public static void ShowDefaultEarnedCurrencyAlert()
	{
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			_ShowDefaultEarnedCurrencyAlert();
		}
	}
	
	public static void GetTapPoints()
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
			using( AndroidJavaClass tapjoyPlugin = new AndroidJavaClass("com.tapjoy.TapjoyConnectUnityPlugin")) { 
			  	tapjoyPlugin.CallStatic("GetTapPoints");
			}
		#endif
        #if UNITY_IPHONE && !UNITY_EDITOR
		_GetTapPoints();
		#endif
	}
	
	public static void SpendTapPoints(int points)
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
			using( AndroidJavaClass tapjoyPlugin = new AndroidJavaClass("com.tapjoy.TapjoyConnectUnityPlugin")) { 
				tapjoyPlugin.CallStatic("SpendTapPoints", points);
			}
		#endif
        #if UNITY_IPHONE && !UNITY_EDITOR
		_SpendTapPoints(points);
		#endif
	}
	
	public static void AwardTapPoints(int points)
	{
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			_AwardTapPoints(points);
		}
	}
	
	public static int GetTapPointsStatus()
	{
        #if UNITY_ANDROID && !UNITY_EDITOR
        using( AndroidJavaClass tapjoyPlugin = new AndroidJavaClass("com.tapjoy.TapjoyConnectUnityPlugin")) { 
			return tapjoyPlugin.CallStatic<int>("GetTapPointsStatus");
		}
		#endif
        #if UNITY_IPHONE && !UNITY_EDITOR
		return _GetTapPointsStatus();
		#else
		return 0;
		#endif
	}
	
	public static int GetAdStatus()
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
			using( AndroidJavaClass tapjoyPlugin = new AndroidJavaClass("com.tapjoy.TapjoyConnectUnityPlugin") ) {
				return tapjoyPlugin.CallStatic<int>("GetAdStatus");
			}
		#endif
		#if UNITY_IPHONE && !UNITY_EDITOR
			return _GetBannerAdStatus();
		#else
		return 0;
		#endif
	}
	
	public static int QueryTapPoints()
	{
        #if UNITY_ANDROID && !UNITY_EDITOR
			using( AndroidJavaClass tapjoyPlugin = new AndroidJavaClass("com.tapjoy.TapjoyConnectUnityPlugin") ) {
				return tapjoyPlugin.CallStatic<int>("QueryTapPoints");
			}
		#endif
        #if UNITY_IPHONE && !UNITY_EDITOR
		return _QueryTapPoints();
		#else
		return 0;
		#endif
	}
	
	public static int QueryEarnedPoints()
	{
        #if UNITY_ANDROID && !UNITY_EDITOR
			using( AndroidJavaClass tapjoyPlugin = new AndroidJavaClass("com.tapjoy.TapjoyConnectUnityPlugin") ) {
				return tapjoyPlugin.CallStatic<int>("QueryEarnedPoints");
			}
		#endif
        #if UNITY_IPHONE && !UNITY_EDITOR
		return _QueryEarnedPoints();
		#else
		return 0;
		#endif
	}
	
	public static int IsVideoAdClosed()
	{
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			return _IsVideoAdClosed();
		}
		return 1;
	}
	
	public static int GetEarnedCurrencyStatus()
	{
        #if UNITY_ANDROID && !UNITY_EDITOR
        using( AndroidJavaClass tapjoyPlugin = new AndroidJavaClass("com.tapjoy.TapjoyConnectUnityPlugin")) { 
			return tapjoyPlugin.CallStatic<int>("GetEarnedCurrencyStatus");
		}
		#endif
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			return _GetEarnedCurrencyStatus();
		}
		return 0;
	}

	public static void GetDisplayAd(int orientation)
	{
        #if UNITY_ANDROID && !UNITY_EDITOR
        using( AndroidJavaClass tapjoyPlugin = new AndroidJavaClass("com.tapjoy.TapjoyConnectUnityPlugin") ) { 
            tapjoyPlugin.CallStatic("GetDisplayAd", orientation);
        }
		#endif
        #if UNITY_IPHONE && !UNITY_EDITOR
		_GetDisplayAd(orientation);
		#endif
	}

	public static void RefreshDisplayAd()
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
			using( AndroidJavaClass tapjoyPlugin = new AndroidJavaClass("com.tapjoy.TapjoyConnectUnityPlugin")) { 
				tapjoyPlugin.CallStatic("RefreshDisplayAd");
			}
		#endif
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			_RefreshDisplayAd();
		}
	}

	public static void MoveDisplayAd(int x, int y)
	{
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			_MoveDisplayAd(x, y);
		}
	}

	public static void CloseAds()
	{
		#if UNITY_ANDROID && !UNITY_EDITOR
			using( AndroidJavaClass tapjoyPlugin = new AndroidJavaClass("com.tapjoy.TapjoyConnectUnityPlugin")) { 
				tapjoyPlugin.CallStatic("CloseAds");
			}
		#endif
        #if UNITY_IPHONE && !UNITY_EDITOR
		_CloseAds();
		#endif
	}

	public static void SetUserDefinedColorWithIntValue(int color)
	{
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			_SetUserDefinedColorWithIntValue(color);
		}
	}

	public static void SetTransitionEffect(int transition)
	{
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			_SetTransitionEffect(transition);
		}
	}
	
	public static void InitVideoAd()
	{
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			_InitVideoAd();
		}
	}
	
	public static void CloseTakeover()
	{
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			_CloseTapjoyTakeover();
		}
	}
}

namespace EvsarixPlugin
{
	public class Tapjoy : BannerAdsPlugin, MessagePlugin, SynchronizePlugin, TakeoverPlugin
	{
		private const string TapjoyClassPath = "com/tordavex/evsarix/unity/TapjoyInterface";
		
		private string secret;
		private string appID;
		private string transitionEnum;

		private bool loadingApp;
		private int messageIdCount;
		private float pointLoadTimer;
		private float appLoadTimer, loadTimeout = 10f;
		
		private MessageRequest pointsRequest;
		private TakeoverDelegate takeoverDelegate;
		private BannerAdsDelegate adsDelegate;
		
		private VariableProvider config;
		
		public void Initialize( VariableProvider data)
		{
			this.config = data;
			this.secret = data.Get("appSecret").ToString();
			this.appID = data.Get("appId").ToString();
			
			this.Connect();
		}
		
		public void Connect()
		{
			#if UNITY_ANDROID
			if( Application.platform == RuntimePlatform.Android )
			{
				IntPtr classPtr = UnityEngine.AndroidJNI.FindClass(Tapjoy.TapjoyClassPath);
				IntPtr methodPtr = UnityEngine.AndroidJNI.GetStaticMethodID(classPtr, "initialize", "(Ljava/lang/String;Ljava/lang/String;)V");
				UnityEngine.AndroidJavaObject param1 = new UnityEngine.AndroidJavaObject("java.lang.String", this.appID );
				UnityEngine.AndroidJavaObject param2 = new UnityEngine.AndroidJavaObject("java.lang.String", this.secret );
				UnityEngine.jvalue[] list = new UnityEngine.jvalue[2];
				list[0].l = param1.GetRawObject();
				list[1].l = param2.GetRawObject();
				UnityEngine.AndroidJNI.CallStaticVoidMethod(classPtr, methodPtr, list);
				param1.Dispose();
				param2.Dispose();
				UnityEngine.AndroidJNI.DeleteLocalRef(classPtr);
			}
			#endif
			#if UNITY_IPHONE
			if( Application.platform == RuntimePlatform.IPhonePlayer ) {
				TapjoyConnectPlugin.RequestTapjoyConnect(this.appID, this.secret);
			}
			#endif
		}
		
		public void Reconfigure( VariableProvider config )
		{
			this.config = config;
			this.secret = config.Get("appSecret").ToString();
			this.appID = config.Get("appId").ToString();
			
			this.Connect();
		}
		
		public void LoadAds( BannerAdOptions options, BannerAdsDelegate del)
		{	
			Manager.Log("Displaying TapJoy banner ads.");
			#if UNITY_ANDROID
			if( Application.platform == RuntimePlatform.Android )
			{
				IntPtr classPtr = UnityEngine.AndroidJNI.FindClass( Tapjoy.TapjoyClassPath);
				IntPtr methodPtr = UnityEngine.AndroidJNI.GetStaticMethodID(classPtr, "loadAds", "(I)V");
				UnityEngine.jvalue[] list = new UnityEngine.jvalue[1];
				list[0].i = (int)options.orientation;
				UnityEngine.AndroidJNI.CallStaticVoidMethod(classPtr, methodPtr, list);
			}
			#endif
			#if UNITY_IPHONE
			if( Application.platform == RuntimePlatform.IPhonePlayer)
			{
				if( options.orientation == BannerAdOrientation.Portrait )
					TapjoyConnectPlugin.GetDisplayAd( 0 );
				else
					TapjoyConnectPlugin.GetDisplayAd( 1 );
			}
			#endif
			
			this.adsDelegate = del;
		}

		public void LoadAds( float delta )
		{
			int status = BannerAdStatus.FAILED;
			#if UNITY_ANDROID
			if( Application.platform == RuntimePlatform.Android )
			{
				IntPtr classPtr = UnityEngine.AndroidJNI.FindClass( Tapjoy.TapjoyClassPath);
				IntPtr methodPtr = UnityEngine.AndroidJNI.GetStaticMethodID(classPtr, "getAdStatus", "()I");
				status = UnityEngine.AndroidJNI.CallStaticIntMethod(classPtr, methodPtr, new UnityEngine.jvalue[]{});
				UnityEngine.AndroidJNI.DeleteLocalRef(classPtr);
			}
			#endif
			#if UNITY_IPHONE
			if( Application.platform == RuntimePlatform.IPhonePlayer)
			{
			  	//We don't wait in iPhone
			  	status = BannerAdStatus.OK;
			}
			#endif
			if( status == BannerAdStatus.FAILED )
			{
				this.adsDelegate.FailedAds();
				this.adsDelegate = null;
			}
			else if( status == BannerAdStatus.OK )
			{
				this.adsDelegate.ReceivedAds();
				this.adsDelegate = null;
			}
		}
		
		public void CloseAds()
		{
			#if UNITY_ANDROID
			if( Application.platform == RuntimePlatform.Android )
			{
				IntPtr classPtr = UnityEngine.AndroidJNI.FindClass(Tapjoy.TapjoyClassPath);
				IntPtr methodPtr = UnityEngine.AndroidJNI.GetStaticMethodID(classPtr, "closeAds", "()V");
				UnityEngine.AndroidJNI.CallStaticVoidMethod(classPtr, methodPtr, new UnityEngine.jvalue[]{});
			}
			#endif
			#if UNITY_IPHONE
			if( Application.platform == RuntimePlatform.IPhonePlayer)
			{
				TapjoyConnectPlugin.CloseAds();
			}
			#endif
			this.adsDelegate = null;
		}
		
		public void LoadTakeover( string zone, TakeoverDelegate callback )
		{
			this.takeoverDelegate = callback;
			
			string name = zone;
			JsonData takeovers = (JsonData)config.Get("takeovers");
			if( takeovers != null )
			{
				JsonData zones = takeovers.HasKey("zones") ? takeovers["zones"] : null;
				if( zones != null )
				{
					if( zones.HasKey(zone) )
					{
						name = zones[zone].ToString();
					}
				}
			}
			
			#if UNITY_ANDROID
			if( Application.platform == RuntimePlatform.Android )
			{
				IntPtr classPtr = UnityEngine.AndroidJNI.FindClass(Tapjoy.TapjoyClassPath);
				IntPtr methodPtr = UnityEngine.AndroidJNI.GetStaticMethodID(classPtr, "loadTakeover", "(Ljava/lang/String;)V");
				UnityEngine.AndroidJavaObject param1 = new UnityEngine.AndroidJavaObject("java.lang.String", name );
				UnityEngine.jvalue[] list = new UnityEngine.jvalue[2];
				list[0].l = param1.GetRawObject();
				this.loadingApp = true;
				UnityEngine.AndroidJNI.CallStaticVoidMethod(classPtr, methodPtr, list);
				param1.Dispose();
				UnityEngine.AndroidJNI.DeleteLocalRef(classPtr);
			}
			#endif
			#if UNITY_IPHONE
			if( Application.platform == RuntimePlatform.IPhonePlayer )
			{
				TapjoyConnectPlugin.GetFeaturedApp();
				this.loadingApp = true;
			}
			#endif
		}
		
		public void MarkUnread(ReadOnlyCollection<Message> messages)
		{
		}
		
		public void RequestMessages( MessageRequest request )
		{
			#if UNITY_ANDROID
			if( Application.platform == RuntimePlatform.Android )
			{
				IntPtr classPtr = UnityEngine.AndroidJNI.FindClass( Tapjoy.TapjoyClassPath);
				IntPtr methodPtr = UnityEngine.AndroidJNI.GetStaticMethodID(classPtr, "getPoints", "()V");
				UnityEngine.AndroidJNI.CallStaticVoidMethod(classPtr, methodPtr, new UnityEngine.jvalue[]{});
				
				request.Pending( this );
			}
			#endif
			#if UNITY_IPHONE
			if( Application.platform == RuntimePlatform.IPhonePlayer)
			{
				TapjoyConnectPlugin.GetTapPoints();
				
				request.Pending( this );
			}
			#endif
			this.pointsRequest = request;
			this.pointLoadTimer = 0;
		}
		
		private void ShowOfferWall()
		{
			if( this.takeoverDelegate != null )
			{
				Manager.Log("Showing TapJoy offer wall");
				Dictionary<string,object> providers = new Dictionary<string, object>();
				providers["TapJoy"] = this;
				if( this.takeoverDelegate.TakeoverLoadCompleted( providers ) )
					TapjoyConnectPlugin.ShowOffers();
				this.takeoverDelegate = null;
			}
			else
			{
				TapjoyConnectPlugin.ShowOffers();
			}
		}
		
		private void LoadFeaturedApp()
		{
			if( this.loadingApp )
				return;
			Manager.Log("Requesting TapJoy featured app ad");
			TapjoyConnectPlugin.GetFeaturedApp();
			this.appLoadTimer = 0;
			this.loadingApp = true;
		}
		
		private void LoadPoints( float delta )
		{
			int status = PointsStatus.LOADING;
			#if UNITY_ANDROID
			if( Application.platform == RuntimePlatform.Android )
			{
				IntPtr classPtr = UnityEngine.AndroidJNI.FindClass( Tapjoy.TapjoyClassPath);
				IntPtr methodPtr = UnityEngine.AndroidJNI.GetStaticMethodID(classPtr, "getPointsStatus", "()I");
				status = UnityEngine.AndroidJNI.CallStaticIntMethod(classPtr, methodPtr, new UnityEngine.jvalue[]{});
			}
			#endif
			#if UNITY_IPHONE
			if( Application.platform == RuntimePlatform.IPhonePlayer )
			{
				status = TapjoyConnectPlugin.GetTapPointsStatus();
			}
			#endif
			if( status == PointsStatus.READY )
			{
				int points = 0;
				if( Application.platform == RuntimePlatform.Android )
				{
					IntPtr classPtr = UnityEngine.AndroidJNI.FindClass( Tapjoy.TapjoyClassPath);
					IntPtr methodPtr = UnityEngine.AndroidJNI.GetStaticMethodID(classPtr, "queryPoints", "()I");
					points = UnityEngine.AndroidJNI.CallStaticIntMethod(classPtr, methodPtr, new UnityEngine.jvalue[]{});
				}
				#if UNITY_IPHONE
				else if( Application.platform == RuntimePlatform.IPhonePlayer )
				{
					points = TapjoyConnectPlugin.QueryTapPoints();
				}
				#endif
				Manager.Log("TapJoy points request completed: " + points );
				if( points == 0 )
				{
					this.pointsRequest.Completed( this );
					pointsRequest = null;
					return;
				}
				
				JsonData data = new JsonData();
				data["reason"] = "tapjoy point";
				data["credits"] = points;
				
				EvsarixMessage message = new EvsarixMessage( "TAPJOY_POINTS_"+ (this.messageIdCount++) , MessageTypes.EVSARIX_MESSAGE_CREDIT, data, "tapjoy", points );
				
				this.pointsRequest.Append( message );
				
				this.pointsRequest.Completed(this);
				pointsRequest = null;
				return;
			}
			else if( status == PointsStatus.ERROR )
			{
				Manager.LogError("Unable to receieve TapJoy points" );
				this.pointsRequest.Completed( this );
				pointsRequest = null;
				return;
			}
			//Otherwise try again next cycle...
		}
		
		private void ShowTakeover()
		{
			#if UNITY_ANDROID
			if( Application.platform == RuntimePlatform.Android )
			{
				IntPtr classPtr = UnityEngine.AndroidJNI.FindClass(Tapjoy.TapjoyClassPath);
				IntPtr methodPtr = UnityEngine.AndroidJNI.GetStaticMethodID(classPtr, "showTakeover", "()V");
				UnityEngine.AndroidJNI.CallStaticVoidMethod(classPtr, methodPtr, new UnityEngine.jvalue[]{});
			}
			#endif
			//IOS doesn't need anything. It has shown already.
		}
		
		private void LoadApp( float delta )
		{
			int status = TakeoverStatus.FAILED;
			#if UNITY_ANDROID
			if( Application.platform == RuntimePlatform.Android )
			{
				IntPtr classPtr = UnityEngine.AndroidJNI.FindClass( Tapjoy.TapjoyClassPath);
				IntPtr methodPtr = UnityEngine.AndroidJNI.GetStaticMethodID(classPtr, "getTakeoverStatus", "()I");
				status = UnityEngine.AndroidJNI.CallStaticIntMethod(classPtr, methodPtr, new UnityEngine.jvalue[]{});
			}
			#endif
			#if UNITY_IPHONE
			if( Application.platform == RuntimePlatform.IPhonePlayer)
			{
				//Featured app status was dropped: ok while loading; it shows at once, so finished after that.
				status = this.loadingApp ? TakeoverStatus.OK : TakeoverStatus.FINISHED;
			}
			#endif
			if( this.loadingApp && status == TakeoverStatus.OK )
			{
				Manager.Log("TapJoy takeover completed loading");
				this.loadingApp = false;
				Dictionary<string,object> providers = new Dictionary<string, object>();
				providers["TapJoy"] = this;
				if( this.takeoverDelegate.TakeoverLoadCompleted( providers ) )
					this.ShowTakeover();
				else
					this.takeoverDelegate = null;
			}
			else if( status == TakeoverStatus.FAILED )
			{
				Manager.Log("Tapjoy takeover load failed");
				this.takeoverDelegate.TakeoverLoadFailed();
				this.takeoverDelegate = null;
			}
			else if( status == TakeoverStatus.FINISHED )
			{
				Dictionary<string,object> providers = new Dictionary<string, object>();
				providers["TapJoy"] = this;
				this.takeoverDelegate.TakeoverFinished( providers );
				this.takeoverDelegate = null;
			}
			//Otherwise try again next cycle...
		}
		
		public void Synchronize( float delta )
		{
			if( this.takeoverDelegate != null )
			{
				this.LoadApp( delta );
			}
			if( this.pointsRequest != null )
			{
				this.LoadPoints( delta );
			}
			if( this.adsDelegate != null )
			{
				this.LoadAds( delta );
			}
		}
		
		public static void CompleteAction( string name )
		{
			#if UNITY_ANDROID
			if( Application.platform == RuntimePlatform.Android )
			{
				NativeInterface.JNICallVoid(
					Tapjoy.TapjoyClassPath,
					"completeAction", new System.Object[]{ name }
				);
			}
			#endif
			#if UNITY_IPHONE
			if( Application.platform == RuntimePlatform.IPhonePlayer)
			{
				Testbed.log("Completing tapjoy action: "+name);
				TapjoyConnectPlugin.ActionComplete(name);
			}
			#endif
		}
	}
}
