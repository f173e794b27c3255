/*
 * Wraps the native AdColony interface through JNI and exposes it as a takeover, message and
 * synchronize plugin. Initialize sends the app id, app version and zone list to the Java side.
 * LoadTakeover checks that the zone is ready, asks the caller to accept, plays the video and then
 * keeps the callback in takeoverDelegate. Synchronize, polled each frame, reports the takeover
 * finished once the native video has closed and clears that field, which lets another takeover
 * load. RequestMessages separately turns accumulated native points into credit messages. Off
 * Android the native wrappers return 0 or false, so takeovers fail and no credits appear.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System;
using System.Collections.Generic;
using Evsarix;
using LitJson;
using System.Collections.ObjectModel;

namespace EvsarixPlugin
{
	/// <summary>
	/// AdColony video takeovers on Android; rewards earned are handed out as credit messages.
	/// </summary>
	public class Adcolony : MessagePlugin, Plugin, SynchronizePlugin, TakeoverPlugin
	{
		private VariableProvider config = null;
		/// <summary>
		/// Non-null only from the moment a video is seen open in LoadTakeover until Synchronize
		/// sees it closed; while it is set, new takeover requests fail.
		/// </summary>
		private TakeoverDelegate takeoverDelegate = null;
		/// <summary>
		/// Gives each credit message a distinct id within this instance, e.g. ADCOLONY_MSG_0 and
		/// then ADCOLONY_MSG_1; a new instance starts again at 0.
		/// </summary>
		private int msgId = 0;

		public Adcolony()
		{
			
		}

		private static string AdcolonyClassPath = "com/tordavex/evsarix/unity/AdcolonyInterface";

		#region AdColony native interface
		/// <summary>
		/// Passes the three strings to the Java initialize method; does nothing off Android.
		/// </summary>
		private void InitializeAdColony(string appId, string appVersion, string zoneData)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				System.IntPtr clazz = AndroidJNI.FindClass(AdcolonyClassPath);
				System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, "initialize", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");
				AndroidJavaObject arg1 = new AndroidJavaObject("java.lang.String", appId);
				AndroidJavaObject arg2 = new AndroidJavaObject("java.lang.String", appVersion);
				AndroidJavaObject arg3 = new AndroidJavaObject("java.lang.String", zoneData);
                jvalue[] args = new jvalue[3];
                args[0].l = arg1.GetRawObject();
                args[1].l = arg2.GetRawObject();
                args[2].l = arg3.GetRawObject();
				AndroidJNI.CallStaticVoidMethod(clazz, method, args);
			}
		}
		
		/// <summary>
		/// Returns the points the native side has accumulated, or 0 off Android, which
		/// RequestMessages treats as nothing to credit.
		/// </summary>
		private int GetAdColonyPoints()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				System.IntPtr clazz = AndroidJNI.FindClass(AdcolonyClassPath);
				System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, "getPoints", "()I");
				int result = AndroidJNI.CallStaticIntMethod(clazz, method, new jvalue[]{});
				return result;
			}
			
			return 0;
		}
		
		private void ResetAdColonyPoints()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				System.IntPtr clazz = AndroidJNI.FindClass(AdcolonyClassPath);
				System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, "resetPoints", "()V");
				AndroidJNI.CallStaticVoidMethod(clazz, method, new jvalue[]{});
			}
		}
		
		/// <summary>
		/// False off Android, so there a played video counts as a load failure.
		/// </summary>
		private bool IsAdColonyOpen()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				System.IntPtr clazz = AndroidJNI.FindClass(AdcolonyClassPath);
				System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, "isVideoOpen", "()Z");
				bool result = AndroidJNI.CallStaticBooleanMethod(clazz, method, new jvalue[]{});
				return result;
			}
			
			return false;
		}
		
		/// <summary>
		/// False off Android, so every LoadTakeover fails there.
		/// </summary>
		private bool IsAdColonyReady(string zone)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				System.IntPtr clazz = AndroidJNI.FindClass(AdcolonyClassPath);
				System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, "isVideoReady", "(Ljava/lang/String;)Z");
				AndroidJavaObject arg = new AndroidJavaObject("java.lang.String", zone);
                jvalue[] args = new jvalue[1];
                args[0].l = arg.GetRawObject();
				bool result = AndroidJNI.CallStaticBooleanMethod(clazz, method, args);
				arg.Dispose();
				return result;
			}
			
			return false;
		}

		/// <summary>
		/// The Java method returns a boolean, but its value is not used; LoadTakeover calls
		/// IsAdColonyOpen afterwards to learn whether playback started.
		/// </summary>
		private void PlayAdColony(string zone)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				System.IntPtr clazz = AndroidJNI.FindClass(AdcolonyClassPath);
				System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, "playVideo", "(Ljava/lang/String;)Z");
				AndroidJavaObject arg = new AndroidJavaObject("java.lang.String", zone);
                jvalue[] args = new jvalue[1];
                args[0].l = arg.GetRawObject();
				AndroidJNI.CallStaticBooleanMethod(clazz, method, args);
				arg.Dispose();
			}
		}
		
        #endregion

		#region Plugin Implementation

        public void Initialize(VariableProvider data)
        {
            config = data;

			// Zones are sent as key;value pairs, also parted by ";", e.g. {a:1,b:2} gives "a;1;b;2".
			JsonData zones = (JsonData)data.Get("zones");
			StringBuilder sb = new StringBuilder();
			foreach (DictionaryEntry zone in (IDictionary)zones)
			{
				if (sb.Length > 0)
					sb.Append(";");
				sb.Append(zone.Key);
				sb.Append(";");
				sb.Append(zone.Value);
			}
			Manager.Log(sb.ToString());
			InitializeAdColony(data.Get("appId").ToString(), Manager.GetApplicationVersion(), sb.ToString());
        }

        /// <summary>
        /// Initialize also stores config, so this re-runs the full native initialization.
        /// </summary>
        public void Reconfigure(VariableProvider data)
        {
            config = data;
            Initialize(data);
        }
		#endregion
		
		#region Takeover Plugin
		public void LoadTakeover(string zone, TakeoverDelegate callback)
		{
			Manager.Log("Loading AdColony takeover for zone: "+zone);
			// Only one takeover runs at a time; a second request fails at once while a video is
			// tracked.
			if (takeoverDelegate != null || !IsAdColonyReady(zone))
			{
				callback.TakeoverLoadFailed();	
			}
			else
			{
				Dictionary<string, object> loadinfo = new Dictionary<string, object>();
				loadinfo["plugin"] = this;
				// The video plays only if the caller accepts; when it declines nothing else is
				// signalled.
				if (callback.TakeoverLoadCompleted(loadinfo))
				{
					PlayAdColony(zone);
					// A video that does not open right after play counts as a load failure.
					if (!IsAdColonyOpen())
					{
						callback.TakeoverLoadFailed();
					}
					else
					{
						// Stored only once the video is open, so Synchronize later calls
						// TakeoverFinished on this same callback.
						takeoverDelegate = callback;
					}
				}
			}
		}
		

		#endregion
		
		#region Messages Plugin
		
		public void RequestMessages(MessageRequest inbox)
		{
			// Native points are turned into one credit message and reset, so each point is
			// credited once.
			int points = GetAdColonyPoints();
			if (points <= 0)
			{
				return;
			}
			
			JsonData data = new JsonData();
			// The point count and an empty JsonData are passed to the message.
			EvsarixMessage message = new EvsarixMessage("ADCOLONY_MSG_"+(msgId++), MessageTypes.EVSARIX_MESSAGE_CREDIT, data, "AdColony", points);
			inbox.Append(message);
			ResetAdColonyPoints();
		}

		/// <summary>
		/// Has no effect for this plugin.
		/// </summary>
		public void MarkUnread (ReadOnlyCollection<Message> messages)
		{
		}
		#endregion

		#region Synchronize Plugin
		/// <summary>
		/// Polled each frame; reports the takeover finished once the video is no longer open.
		/// </summary>
		public void Synchronize(float delta)
		{
			if (takeoverDelegate != null && !IsAdColonyOpen())
			{
				Dictionary<string, object> loadinfo = new Dictionary<string, object>();
				loadinfo["plugin"] = this;
				takeoverDelegate.TakeoverFinished(loadinfo);	
				// Cleared after the callback so that the next LoadTakeover is no longer refused.
				takeoverDelegate = null;
			}
		}
		#endregion
	}
}
