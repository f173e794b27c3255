/*
 * Runs one SDK manager that loads a JSON config (envars), sets up a fixed set of plugins from it,
 * and sends each public call to the plugins that implement the matching interface. Initialize
 * builds the single instance, starts plugins, and begins a session. Request only queues server
 * calls. Synchronize checks them, polls messages and ticks plugins, so the host must call
 * Synchronize repeatedly. Ads and takeovers choose a plugin by weighted random mediation. Most
 * static methods read the singleton and assume Initialize has already run.
 */
using LitJson;
using System;
using System.IO;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Evsarix {
	public class Manager {
		private string apiVersion = "2.0.0";
		private string commandNamespace = "pelmevel";
		/// <summary>
		/// Set in the constructor before BeginInitialize, because JsonProvider and GetPluginConfig
		/// read the config through it.
		/// </summary>
		private static Manager singleton = null;
		/// <summary>
		/// The constructor replaces this with the bundle id, so the config loaded by Resources.Load
		/// is the TextAsset named after the bundle id.
		/// </summary>
		private static string resourceFile = "envars";
		private static string versionString = "2.1.0";
		private static string authenticationPassword = "hello";
		private static string evsarixURL = "https://api.sdk-service.example/api/";
		/// <summary>
		/// Filled from InitializeInfo by the constructor and returned by GetApplicationVersion.
		/// </summary>
		private string appVersion = null;
		private string appBundleId = null;
		/// <summary>
		/// When false, LoadBannerAds and non-forced LoadTakeover calls return without doing
		/// anything or calling their delegate. SetAdsEnabled changes it at run time.
		/// </summary>
		private bool adsEnabled = true;

		/// <summary>
		/// A saved copy of envars. SaveVariables writes it and LoadVariables reads it, so saved
		/// values override the bundled resource on later launches.
		/// </summary>
		private static string envarsPath = Application.persistentDataPath + "/envars.json";

		private static InitializeInfo initializeInfo = null;
		/// <summary>
		/// Minimum number of seconds between message polls in Synchronize. The constructor
		/// overwrites the default of 8 with InitializeInfo.messagePollRate.
		/// </summary>
		private static float messagePollRate = 8.0f;
		private static float lastMessagePoll = 0.0f;
		/// <summary>
		/// Non-null while a message request is waiting on plugins. GetMessages refuses to start
		/// another until MessageRequestCompleted clears it.
		/// </summary>
		private static MessageRequestImpl pendingMessageRequest = null;

		private List<Plugin> plugins = new List<Plugin>();
		private JsonData envars = new JsonData();
		/// <summary>
		/// Header from the latest successfully parsed reply. Request sends it back in the next
		/// envelope. Until the first reply it is null, and JSONHeader.BuildHeader is used.
		/// </summary>
		private JsonData storedHeader = null;
		private JsonProvider dataProvider;

		private static float lastSync = 0.0f;
		/// <summary>
		/// Synchronize does its work at most once per this many seconds of Time.fixedTime.
		/// SetSynchronizationRate changes it.
		/// </summary>
		private static float syncRate = 0.25f;

		/// <summary>
		/// Request only appends to newWWWRequests. ProcessPendingWWWRequests moves those into
		/// pendingWWWRequests before it iterates. A callback that starts a new request therefore
		/// never modifies the list being enumerated.
		/// </summary>
		List<PendingWWWRequest> pendingWWWRequests = new List<PendingWWWRequest>();
		List<PendingWWWRequest> newWWWRequests = new List<PendingWWWRequest>();

		public static string GetApplicationVersion() {
			return singleton.appVersion;
		}

		public static string GetBundleId() {
			return singleton.appBundleId;
		}

		/// <summary>
		/// Maps each key under evsarix/plugins to a class name by upper-casing its first letter, so
		/// "admob" becomes "EvsarixPlugin.Admob". The "mediation" key holds weights rather than a
		/// plugin, so it is skipped. An empty key would throw in Substring.
		/// </summary>
		private string[] GetPluginList() {
			List<string> list = new List<string>();

			// Pull the list of plugins from the input json.
			JsonData evsarixParams = (JsonData)dataProvider.Get("evsarix");
			if (evsarixParams != null && evsarixParams.HasKey("plugins")) {
				evsarixParams = evsarixParams["plugins"];

				foreach (System.Collections.DictionaryEntry pluginEntry in (IDictionary)evsarixParams) {
					string name = pluginEntry.Key.ToString();

					if (name == "mediation") {
						continue;
					}

					// Example: key "admob" gives n = "dmob" and f = "A" + "dmob" = "Admob".
					string n = pluginEntry.Key.ToString().Substring(1);
					string f = pluginEntry.Key.ToString().Remove (1).ToUpper() + n;

					string className = "EvsarixPlugin." + f;
					list.Add(className);
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// Looks up a top-level envars key first, then falls back to evsarix/plugins. The name is
		/// lowered, so "Admob" matches the key "admob". Returns null when neither key exists, and
		/// callers read that as "plugin not configured".
		/// </summary>
		public static VariableProvider GetPluginConfig(string name) {
			// Plugins pass their class name, so "Chartboost" is looked up as the key "chartboost".
			name = name.ToLower();
			JsonData data = (JsonData)singleton.dataProvider.Get(name);

			if (data == null) {
				// If this doesn't work, attempt the compatibility shift that checks
				// easily in the evsarix/plugins object.
				JsonData evsarix = (JsonData)singleton.dataProvider.Get("evsarix");
				if (evsarix != null && evsarix.HasKey("plugins")) {
					JsonData plugins = evsarix["plugins"];

					if(plugins.HasKey(name)) {
						data = plugins[name];
					}
				}
			}

			if(data == null)
				return null;

			// The provider wraps only this subtree. Its Get reads keys inside the plugin's own
			// config object, not inside top-level envars.
			return new JsonProvider(data);
		}

		/// <summary>
		/// Reads keys from a fixed JSON node, or from the live singleton.envars when built without
		/// one. The manager's own dataProvider uses the second form, so it sees envars after Update
		/// or LoadVariables replaces them.
		/// </summary>
		private class JsonProvider : VariableProvider {
			private JsonData data;

			public JsonProvider(JsonData data) {
				this.data = data;
			}

			public JsonProvider() {
				this.data = null;
			}

			public bool Update(JsonData data) {
				// Changes are detected by comparing the serialized JSON strings. Identical content
				// returns false and skips the disk write.
				if(data.ToJson() == singleton.envars.ToJson()) {
					Manager.Log("Envars have not changed...");
					return false;
				}
				// The new tree replaces envars and is saved to envarsPath, so the next launch's
				// LoadVariables starts from it.
				singleton.envars = data;
				SaveVariables();
				return true;
			}

			public object Get(string name) {
				JsonData lookup = data == null ? singleton.envars : data;
				if (lookup.HasKey(name)) {
					return lookup[name];
				}

				return null;
			}
		}

		private void BeginInitialize() {
			Log("INITIALIZATION BEGIN, VERSION: " + versionString);

			Log("Performing native initialization");
			// Native setup runs before anything else, including the resource check, so it happens
			// even when the config is missing.
			NativeInterface.Initialize();

			Log("Loading config file resource: " + resourceFile);
			TextAsset res = (TextAsset)Resources.Load(resourceFile, typeof(TextAsset));
			// Without the config the method returns early. No plugins are registered and
			// dataProvider stays unset.
			if(res == null) {
				LogError("EVSARIX: Unable to load envars json config file: " + resourceFile);
				return;
			}

			envars = JsonMapper.ToObject(res.text);
			Debug.Log(JsonMapper.ToJson(envars));
			// Overlays the saved copy on the bundled config. If the file is missing or unreadable,
			// LoadVariables fails before clearing envars, so the bundled values stay.
			LoadVariables();
			// The config's evsarix/url, when present, replaces the default server address.
			if (envars.HasKey("evsarix") && envars["evsarix"].HasKey("url")) {
				evsarixURL = envars["evsarix"]["url"].ToString();
			}

			// Built with no node, so lookups go to singleton.envars. GetPluginConfig below depends
			// on this being set before the plugin loop.
			dataProvider = new JsonProvider();

			// Statically register all known plugins.
			plugins.Add (new EvsarixPlugin.Admob());
			plugins.Add (new EvsarixPlugin.Analytics());
			plugins.Add (new EvsarixPlugin.Chartboost());
			plugins.Add (new EvsarixPlugin.Content());
			plugins.Add (new EvsarixPlugin.Envars());
			plugins.Add (new EvsarixPlugin.Flurry());
			plugins.Add (new EvsarixPlugin.Iad());
			plugins.Add (new EvsarixPlugin.Inbox());
			plugins.Add (new EvsarixPlugin.Mopub());
			plugins.Add (new EvsarixPlugin.Moreapps());
			plugins.Add (new EvsarixPlugin.Offers());
			plugins.Add (new EvsarixPlugin.Tapjoy());
			plugins.Add (new EvsarixPlugin.W3i());
			plugins.Add (new EvsarixPlugin.Adcolony());
			plugins.Add (new EvsarixPlugin.Version());
			plugins.Add (new EvsarixPlugin.None());
			plugins.Add (new EvsarixPlugin.Androidiap());
			plugins.Add (new EvsarixPlugin.Testiap());
			plugins.Add (new EvsarixPlugin.Wasabi());
			plugins.Add (new EvsarixPlugin.Itunesiap());
			plugins.Add (new EvsarixPlugin.Amazoniap());
			plugins.Add (new EvsarixPlugin.Samsungiap());

			// The plugin data will always be used from the exported envars plugin list.
			List<Plugin> removedPlugins = new List<Plugin>();
			// Failed plugins are collected and removed after the loop, because removing from
			// plugins inside this foreach would break the enumerator.
			foreach (Plugin plugin in plugins) {
				var className = plugin.GetType().Name;
				Log("Initializing plugin " + className);
				try {
					// The type name, such as "Admob", is the config key after lowering. A plugin
					// with no matching key under the top level or evsarix/plugins is dropped.
					VariableProvider config = GetPluginConfig(className);
					if (config == null) {
						LogError("No configuration present for plugin " + className + ", removing from plugin list.");
						removedPlugins.Add(plugin);
						continue;
					}

					// A plugin that throws here is logged and removed below. Initialization
					// continues with the rest.
					plugin.Initialize(config);
				}
				catch(Exception e) {
					LogError(e.ToString());
					removedPlugins.Add(plugin);
				}
			}

			foreach (var removedPlugin in removedPlugins) {
				LogError("Removing plugin " + removedPlugin.GetType().Name + " because it errored during initialization...");
				plugins.Remove(removedPlugin);
			}

			Log("INITIALIZATION COMPLETE");
		}

		public static InitializeInfo GetInitializeInfo() {
			return initializeInfo;
		}

		/// <summary>
		/// Called by MessageRequestImpl.Completed once every registered plugin has finished. This
		/// lets the next GetMessages go ahead.
		/// </summary>
		public static void MessageRequestCompleted(MessageRequest req) {
			pendingMessageRequest = null;
		}

		public static void GetMessages(GetMessageOptions options) {
			// We only want one request at any given time.
			if(singleton == null)
				return;

			if (pendingMessageRequest != null) {
				Log("Request for messages will be ignored before a previous request is still pending...");
				return;
			}

			Log("Requesting messages...");

			{
				// Each MessagePlugin gets the same request. A plugin that calls Pending on it
				// delays delivery until it calls Completed.
				MessageRequestImpl request = new MessageRequestImpl(options, initializeInfo);

				foreach (var plugin in singleton.plugins) {
					var messagePlugin = plugin as MessagePlugin;
					if (messagePlugin != null) {
						messagePlugin.RequestMessages(request);
					}
				}

				// If no plugin registered as pending, the messages appended so far are delivered
				// at once. Otherwise the request is kept and delivered from Completed.
				if (request.IsCompleted()) {
					request.CallDelegate();
				}
				else {
					pendingMessageRequest = request;
				}
			}
		}

		public static void GetMessages() {
			GetMessageOptions options = new GetMessageOptions();
			GetMessages(options);
		}

		public static object GetVariable(string key) {
			return singleton.dataProvider.Get(key);
		}

		public static Manager GetSingleton() {
			return singleton;
		}

		public Manager(InitializeInfo data) {

			if (data.debug) {
				commandNamespace = "test";
			}

			// The singleton is set before BeginInitialize because plugin config lookups go through
			// singleton.dataProvider.
			singleton = this;
			messagePollRate    = data.messagePollRate;
			// The app key becomes the password half of the Basic Authorization header built in
			// Request.
			authenticationPassword = data.appKey;
			appBundleId        = data.bundleId;
			appVersion         = data.appVersion;
			resourceFile       = data.bundleId;
			adsEnabled		= data.adsEnabled;
			initializeInfo = data;

			BeginInitialize();
		}

		public static void Log(string data) {
			Debug.Log ("*** EVSARIX LOG: " + data);
		}

		public static void LogError(string data) {
			Debug.LogError ("*** EVSARIX ERROR: " + data);
		}

		/// <summary>
		/// A second call is ignored while an instance exists. The first call builds the manager,
		/// then begins a session, which also requests messages.
		/// </summary>
		public static void Initialize(InitializeInfo data) {
			if (singleton != null) {
				return;
			}

			new Manager(data);
			BeginSession();
		}

		public static string GetVersion() {
			return versionString;
		}

		public static void Request(string method, Dictionary<string, object> parameters, RequestCallback cb) {
			// NOTE: Using the Sample Code from:  http://docs.unity3d.com/Documentation/ScriptReference/WWW-class.html
			// Construct a standard json request header:
			Dictionary<string, object> request = new Dictionary<string, object>();
			// The envelope serializes to an object with method, api, header and, when given,
			// params keys.
			request["method"] = method;
			request["api"] = singleton.apiVersion;
			if (singleton.storedHeader != null) {
				request["header"] = singleton.storedHeader;
			}
			else {
				request["header"] = JSONHeader.BuildHeader();
			}

			if (parameters != null) {
				request["params"] = parameters;
			}

			// A writer of our own lets the stored JsonData header write itself into the envelope.
			JsonWriter writer = new JsonWriter ();
			JsonMapper.ToJson (request, writer);
			string requestString = writer.ToString ();

			Log ("POST data is: " + requestString);
			byte[] dataBytes = System.Text.Encoding.ASCII.GetBytes (requestString);
			var headers = new Hashtable ();

			// The credentials are the bundle id and app key, joined as "id:key" and Base64-encoded
			// as in standard HTTP Basic authentication.
			headers ["Authorization"] = "Basic " + Base64Encode(GetBundleId() + ":" + authenticationPassword);
			headers ["Content-Type"] = "application/json";

			// A debug InitializeInfo switches commandNamespace to "test". This changes the path
			// segment before "/commands/".
			string url = evsarixURL + singleton.commandNamespace + "/commands/";
			Log("Making request to: " + url + ", method: " + method);
			WWW www = new WWW (url, dataBytes, headers);
			// The request is only queued here. Its callback runs from a later Synchronize, once
			// the WWW reports isDone.
			singleton.newWWWRequests.Add (new PendingWWWRequest (method, www, cb));
		}

		public static void Request(string method, RequestCallback cb) {
			Request(method, null, cb);
		}

		private static string Base64Encode(string input)
		{
		    byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
		    return System.Convert.ToBase64String(inputBytes);
		}

		/// <summary>
		/// Merges newly queued requests, then fires callbacks for finished ones. A reply that fails
		/// to parse is logged and reported to its callback as an error. Finished requests are
		/// removed and disposed afterward, so a callback that issues a new Request only touches
		/// newWWWRequests.
		/// </summary>
		private void ProcessPendingWWWRequests() {
			foreach (PendingWWWRequest newRequest in newWWWRequests) {
				pendingWWWRequests.Add (newRequest);
			}
			newWWWRequests.Clear ();

			List<PendingWWWRequest> completedPWR = new List<PendingWWWRequest> ();

			foreach (PendingWWWRequest wwwRequest in pendingWWWRequests) {
				var www = wwwRequest.request;
				if (www.isDone) {
					Log("Request completed: " + www.url + ", method: " + wwwRequest.method);
					Log (www.text);

					if (www.error == null && wwwRequest.cb != null) {
						JsonData outputData  = null;
						try {
							outputData = JsonMapper.ToObject (www.text.Trim());
							// The reply header is kept before the callback runs, so a Request made
							// inside the callback already sends it.
							storedHeader = outputData ["header"];
							// A reply with no params key still completes, and the callback
							// receives null params.
							wwwRequest.cb.RequestComplete(wwwRequest.request, outputData.HasKey("params") ? outputData["params"] : null, storedHeader);
						}
						catch (Exception e) {
							LogError (e.ToString ());
							wwwRequest.cb.RequestError(wwwRequest.request);
						}
					} else if (wwwRequest.cb != null) {
						wwwRequest.cb.RequestError(wwwRequest.request);
					}

					// Every finished request is removed and disposed, even when it had no
					// callback.
					completedPWR.Add(wwwRequest);
				}
			}

			foreach (var request in completedPWR) {
				pendingWWWRequests.Remove(request);
				request.request.Dispose();
			}
		}

		private class PendingWWWRequest {
			public WWW request;
			public RequestCallback cb;
			public string method;

			public PendingWWWRequest(string method, WWW r, RequestCallback c) {
				this.method = method;
				this.request = r;
				this.cb = c;
			}
		}

		public static void CheckAppVersion(VersionDelegate callback) {
			foreach (var plugin in singleton.plugins) {

				var versionPlugin = plugin as VersionPlugin;
				if (versionPlugin != null) {
					versionPlugin.CheckVersion(callback);
				}
			}
		}

		// Log events
		public static void LogEvent(string name) {
			Manager.LogEvent(name, new Dictionary<string, object>());
		}

		public static void LogEventList(string name, params object[] p) {
			Dictionary<string, object> parameters = new Dictionary<string, object> ();
			// p must alternate name and value. For ("level", 3, "score", 120) this builds {level:
			// 3, score: 120}. An odd count makes p[i + 1] throw.
			for (int i = 0; i < p.Length; i+=2) {
				string n = p[i].ToString ();
				object v = p[i + 1];
				parameters[n] = v;
			}
			Manager.LogEvent(name, parameters);
		}

		public static void LogEvent(string name, Dictionary<string, object> parameters) {
			// Every AnalyticsPlugin receives the event. With none registered the call does
			// nothing.
			foreach (var plugin in singleton.plugins) {
				var analyticsPlugin = plugin as AnalyticsPlugin;
				if (analyticsPlugin != null) {
					analyticsPlugin.LogEvent(name, parameters);
				}
			}
		}

		public static void LogStartEvent(string name) {
			Manager.LogStartEvent(name, new Dictionary<string, object>());
		}

		public static void LogStartEvent(string name, Dictionary<string, object> parameters) {
			foreach (var plugin in singleton.plugins) {
				var analyticsPlugin = plugin as AnalyticsPlugin;
				if (analyticsPlugin != null) {
					analyticsPlugin.LogStartEvent(name, parameters);
				}
			}
		}

		public static void LogStartEventList(string name, params object[] p) {
			Dictionary<string, object> parameters = new Dictionary<string, object> ();
			for (int i = 0; i < p.Length; i+=2) {
				string n = p[i].ToString ();
				object v = p[i+1];
				parameters[n] = v;
			}
			Manager.LogStartEvent(name, parameters);
		}

		public static void LogEndEvent(string name) {
			Manager.LogEndEvent(name, new Dictionary<string, object>());
		}

		public static void LogEndEvent(string name, Dictionary<string, object> parameters) {
			foreach (var plugin in singleton.plugins) {
				var analyticsPlugin = plugin as AnalyticsPlugin;
				if (analyticsPlugin != null) {
					analyticsPlugin.LogEndEvent(name, parameters);
				}
			}
		}

		public static void LogEndEventList(string name, params object[] p) {
			Dictionary<string, object> parameters = new Dictionary<string, object> ();
			for (int i = 0; i < p.Length; i+=2) {
				string n = p[i].ToString ();
				object v = p[i+1];
				parameters[n] = v;
			}
			Manager.LogEndEvent(name, parameters);
		}

		// Private helpers
		private Plugin GetPlugin(string name) {
			// Turns a mediation key into a plugin type name by upper-casing its first letter, so
			// "mopub" matches the class Mopub. An empty name throws in Substring.
			string n = name.Substring(1);
			string f = name.Remove (1).ToUpper() + n;
			foreach (var module in singleton.plugins) {
				if (module.GetType().Name == f) {
					return module;
				}
			}

			return null;
		}

		// Envars
		public static void GetEnvars() {
			if(singleton == null)
				return;

			foreach (var plugin in singleton.plugins) {
				var evp = plugin as EnvarsPlugin;
				if (evp != null) {
					evp.GetEnvars ();
				}
			}
		}

		// Session
		public static void BeginSession() {
			if(singleton == null)
				return;

			Log("Beginning session...");
			foreach (var plugin in singleton.plugins) {
				var sessionPlugin = plugin as SessionPlugin;
				if (sessionPlugin != null) {
					sessionPlugin.BeginSession();
				}
			}

			GetMessages();
		}

		public static void EndSession() {
			if(singleton == null)
				return;

			Log("Ending session...");
			foreach (var plugin in singleton.plugins) {
				var sessionPlugin = plugin as SessionPlugin;
				if (sessionPlugin != null) {
					sessionPlugin.EndSession();
				}
			}
		}

		public static bool IsPurchasingEnabled() {
			// Returns true as soon as any purchase plugin reports purchasing enabled, and false
			// when none do or none exist.
			foreach (var plugin in singleton.plugins) {
				var purchasePlugin = plugin as PurchasePlugin;
				if (purchasePlugin != null) {
					if (purchasePlugin.IsPurchasingEnabled()) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Turns a purchase result into an EvsarixMessage and passes it to
		/// InitializeInfo.submitMessage. The message id is "PURCHASE:" plus the item name, and the
		/// item name is also the body and the purchase id.
		/// </summary>
		private class SafePurchaseDelegate : PurchaseDelegate {
			private InitializeInfo info;

			public SafePurchaseDelegate(InitializeInfo info) {
				this.info = info;
			}

			public void PurchaseSucceeded(string itemName) {
				info.submitMessage(new EvsarixMessage("PURCHASE:" + itemName, MessageTypes.EVSARIX_MESSAGE_PURCHASE, new JsonData(), "Purchase Succeeded", itemName, 0, itemName, PurchaseStatus.PURCHASE_SUCCEEDED));
			}

			public void PurchaseFailed(string itemName) {
				info.submitMessage(new EvsarixMessage("PURCHASE:" + itemName, MessageTypes.EVSARIX_MESSAGE_PURCHASE, new JsonData(), "Purchase Failed", itemName, 0, itemName, PurchaseStatus.PURCHASE_FAILED));
			}
		}

		// Purchasing
		public static void PurchaseItem(string itemName) {
			PurchaseDelegate dlg = new SafePurchaseDelegate (initializeInfo);
			bool hadPurchasePlugin = false;
			// Every purchase plugin is asked to buy the item with the same delegate, so more than
			// one plugin can report a result.
			foreach (var plugin in singleton.plugins) {
				var purchasePlugin = plugin as PurchasePlugin;
				if (purchasePlugin != null) {
					purchasePlugin.PurchaseItem(itemName, dlg);
					hadPurchasePlugin = true;
				}
			}

			// With no purchase plugin registered, a failed-purchase message is submitted at once.
			if (hadPurchasePlugin == false) {
				dlg.PurchaseFailed(itemName);
			}
		}

		public static void RestorePurchases() {
			PurchaseDelegate dlg = new SafePurchaseDelegate (initializeInfo);
			foreach (var plugin in singleton.plugins) {
				var purchasePlugin = plugin as PurchasePlugin;
				if (purchasePlugin != null) {
					purchasePlugin.RestorePurchases(dlg);
				}
			}
		}

		// Miscellaneous
		public static string GetInstallID() {
			// The id is a GUID created on first use and stored in PlayerPrefs. A stored empty
			// string counts as absent and is replaced.
			var rtn = PlayerPrefs.GetString ("__EVSARIX_INSTALL_ID", string.Empty);
			if (rtn == string.Empty) {
				rtn = System.Guid.NewGuid ().ToString ();
				PlayerPrefs.SetString ("__EVSARIX_INSTALL_ID", rtn);
			}
			return rtn;
		}

		// Takeover ads
		public static void LoadTakeover(string zone) {
			LoadTakeover (zone, null, null);
		}

		public static void LoadTakeover(string zone, TakeoverDelegate callback) {
			LoadTakeover (zone, callback, null);
		}

		public static void LoadTakeover(string zone, TakeoverDelegate callback, List<string> mediationExclusions) {
			LoadTakeover (zone, callback, mediationExclusions, false);
		}

		/// <summary>
		/// Excludes the "none" mediation entry and forces the load, so it runs even while ads are
		/// disabled.
		/// </summary>
		public static void ShowMediationOffers(string zone, TakeoverDelegate callback) {
			List<string> exclusions = new List<string> ();
			exclusions.Add ("none");
			LoadTakeover (zone, callback, exclusions, true);
		}

		public static void LoadTakeover(string zone, TakeoverDelegate callback, List<string> mediationExclusions, bool force) {
			// Before initialization the callback is told the load failed. The failures below throw
			// instead.
			if(singleton == null) {
				Log ("LoadTakeover called before initialization, request will fail.");
				if(callback != null)
					callback.TakeoverLoadFailed();
				return;
			}

			if (!force && !singleton.adsEnabled) {
				return;
			}

			// Picks a plugin key by weighted random from mediation/takeovers/zone, skipping
			// excluded keys.
			string targetPlugin = PerformMediation (MediationType.MEDIATION_TAKEOVER, zone, mediationExclusions);
			if (targetPlugin == null) {
				throw new Exception ("Unable to perform Takeover mediation for zone: " + zone);
			}

			Log ("Loading Takeover from " + targetPlugin);
			Plugin plugin = singleton.GetPlugin (targetPlugin);
			if (plugin == null) {
				throw new Exception ("Unable to find Takeover plugin: " + targetPlugin);
			}

			TakeoverPlugin takeoverPlugin = plugin as TakeoverPlugin;
			if (takeoverPlugin == null) {
				throw new Exception ("Plugin does not implement Takeover interface: " + targetPlugin);
			}

			// On a first call the caller's delegate is wrapped in a PendingTakeoverRequest with
			// the zone and exclusions. If the passed delegate is already such a wrapper, it is
			// given the newly chosen plugin through NextAttempt instead of being wrapped again.
			var pendingTReq = callback as PendingTakeoverRequest;
			if (pendingTReq == null) {
				callback = new PendingTakeoverRequest (takeoverPlugin, callback, zone, mediationExclusions);
			} else {
				pendingTReq.NextAttempt(takeoverPlugin);
			}

			takeoverPlugin.LoadTakeover (zone, callback);
		}

		public static void LoadBannerAds(string zone, BannerAdOptions options, BannerAdsDelegate del, List<string> mediationExclusions) {
			if(singleton == null) {
				Log ("LoadBannerAds called before initialization, request will fail.");
				if(del != null)
					del.FailedAds();
				return;
			}

			if (!singleton.adsEnabled) {
				return;
			}

			string targetPlugin = PerformMediation (MediationType.MEDIATION_ADS, zone, mediationExclusions);
			if (targetPlugin == null) {
				throw new Exception ("Unable to perform Ad mediation for zone: " + zone);
			}

			Log ("Loading Banner Ads from " + targetPlugin);
			Plugin plugin = singleton.GetPlugin (targetPlugin);
			if (plugin == null) {
				throw new Exception ("Unable to find BannerAd plugin: " + targetPlugin);
			}

			BannerAdsPlugin bap = plugin as BannerAdsPlugin;
			if (bap == null) {
				throw new Exception ("Plugin does not implement BannerAds interface: " + targetPlugin);
			}

			// The same wrap-once rule as LoadTakeover: a PendingBannerAdRequest passed back in is
			// advanced with NextAttempt rather than wrapped again.
			var pendingAdReq = del as PendingBannerAdRequest;
			if (pendingAdReq == null)
				del = new PendingBannerAdRequest (bap, options, del, zone, mediationExclusions);
			else
				pendingAdReq.NextAttempt(bap);

			bap.LoadAds (options, del);
		}

		public static bool IsMessageTypesSupported(int types) {
			//Not Currently Supported for Unity 
			return false;
		}

		public static void LoadBannerAds(string zone, BannerAdOptions options, BannerAdsDelegate del) {
			LoadBannerAds (zone, options, del, null);
		}

		public static void LoadBannerAds(string zone, BannerAdOptions options) {
			LoadBannerAds (zone, options, null, null);
		}

		// Close Banner Ads
		public static void CloseBannerAds() {
			foreach (var plugin in singleton.plugins) {
				var bannerAdsPlugin = plugin as BannerAdsPlugin;
				if (bannerAdsPlugin != null) {
					bannerAdsPlugin.CloseAds ();
				}
			}
		}


		// Offer walls
		public static void ShowOfferWall(TakeoverDelegate del) {
			foreach (var plugin in singleton.plugins) {
				var offerWallPlugin = plugin as OfferWallPlugin;
				if (offerWallPlugin != null) {
					offerWallPlugin.ShowOfferWall (del);
				}
			}
		}

		public static bool IsMoreAppsEnabled() {
			foreach (var plugin in singleton.plugins) {
				var moreAppsPlugin = plugin as MoreAppsPlugin;
				if (moreAppsPlugin != null) {
					if (moreAppsPlugin.IsEnabled()) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Every MoreAppsPlugin receives the same delegate, so several plugins could each show
		/// their screen.
		/// </summary>
		public static void ShowMoreApps(TakeoverDelegate del) {
			foreach (var plugin in singleton.plugins) {
				var moreAppsPlugin = plugin as MoreAppsPlugin;
				if (moreAppsPlugin != null) {
					moreAppsPlugin.ShowMoreApps (del);
				}
			}
		}
		public static void SetAdsEnabled(bool enabled) {
			singleton.adsEnabled = enabled;
		}

		/// <summary>
		/// Sums the counts from all offer wall plugins, and returns 0 when there are none.
		/// </summary>
		public static int GetOfferCount() {
			int rtn = 0;
			foreach (var plugin in singleton.plugins) {
				var offerWallPlugin = plugin as OfferWallPlugin;
				if (offerWallPlugin != null) {
					rtn += offerWallPlugin.GetOfferCount();
				}
			}

			return rtn;
		}

		// Variables
		public static bool SaveVariables()
		{
			Log ("Saving envar copy to: " + envarsPath);
			String jsonString = JsonMapper.ToJson(singleton.envars);
			Log("Built output string: " + jsonString);

			// Overwrites any previous file at envarsPath with the whole current envars tree.
			StreamWriter sw = new StreamWriter(envarsPath);
			sw.Write(jsonString);
			sw.Flush();
			sw.Close();
			return true;
		}

		public static bool LoadVariables()
		{
			Log("Loading envars copy from: " + envarsPath);
			try
			{
				// If the file does not exist, the StreamReader constructor throws before envars is
				// cleared. The catch below returns false and leaves the bundled config in place.
				StreamReader sr = new StreamReader(envarsPath);
				String jsonString = sr.ReadToEnd ();
				Debug.Log("LOADING DATA: " + jsonString);
				sr.Close();

				JsonData jd = JsonMapper.ToObject(jsonString);
				// The existing envars object is cleared and refilled key by key, instead of being
				// replaced by the parsed tree.
				singleton.envars.Clear();
				foreach (System.Collections.DictionaryEntry element in (IDictionary)jd)
				{
					singleton.envars[element.Key.ToString()] = (JsonData)element.Value;
				}

			}
			catch (Exception e)
			{
				LogError(e.ToString());
				return false;
			}

			return true;
		}

		// Mediation & Plugins
		private class MediationEntry {
			public string name;
			public float val;

			public MediationEntry(string n, float v) {
				name = n;
				val = v;
			}
		}

		/// <summary>
		/// Config shape: mediation holds "takeovers" and "ads" objects, each mapping a zone to an
		/// object of plugin key to weight. Any missing level, or a zone that is empty or not an
		/// object, logs an error and returns null.
		/// </summary>
		public static string PerformMediation(MediationType type, string zone, List<string> exclusions) {
			VariableProvider mediationData = GetPluginConfig("mediation");
			if(mediationData == null) {
				LogError("No mediation data available");
				return null;
			}

			JsonData lookup = (JsonData)mediationData.Get(type == MediationType.MEDIATION_TAKEOVER ? "takeovers" : "ads");
			if (lookup == null) {
				LogError("No mediation type data available: " + type);
				return null;
			}

			JsonData mediationState = null;
			if (lookup.HasKey (zone)) {
				mediationState = lookup [zone];
			} else {
				LogError("No mediation zone available: " + zone);
				return null;
			}

			if (! mediationState.IsObject) {
				LogError("Mediation data is not a map");
				return null;
			}

			// Determine number of plugins.
			if (mediationState.Count == 0) {
				LogError("No mediation entries available");
				return null;
			}

			// Only non-excluded weights are summed, so shares are relative to the keys still
			// eligible.
			float total = 0;
			foreach (System.Collections.DictionaryEntry entry in (IDictionary)mediationState) {
				if (exclusions != null && exclusions.Contains((string)entry.Key)) {
					continue;
				}

				total += ((JsonData)entry.Value).ToFloat ();
			}

			// Build a set of 100 entries representing the total.
			List<string> set = new List<string> ();
			foreach (System.Collections.DictionaryEntry entry in (IDictionary)mediationState) {
				if (exclusions != null && exclusions.Contains((string)entry.Key)) {
					continue;
				}

				float val = ((JsonData)entry.Value).ToFloat () / total;
				// Each key gets its share of 100 slots, truncated. Weights admob 3 and chartboost
				// 1 give 75 and 25 slots. Three equal weights give 33 each, 99 in all. A share
				// under 1% gets no slot.
				int count = (int)(val * 100);
				for (int i = 0; i < count; ++i) {
					set.Add ((string)entry.Key);
				}
			}

			// If we are left with zero options, do throw an exception.
			if (set.Count == 0) {
				// This is reached when every key is excluded, or when every remaining share
				// truncates to zero slots.
				throw new Exception ("No services available to mediate from");
			}

			// Return a semi-random element from our set list, that provides
			// nice bias towards favored networks.
			return set[UnityEngine.Random.Range(0, set.Count)];
		}

		// Content Management
		public static void SetSynchronizationRate(float rate) {
			syncRate = rate;
		}

		public static void DownloadContent(string contentID, ContentDelegate del) {
			foreach (var plugin in singleton.plugins) {
				var cmsPlg = plugin as ContentPlugin;
				if (cmsPlg != null) {
					cmsPlg.RetrieveContent (contentID, del);
				}
			}
		}

		/// <summary>
		/// Passes refreshed config to each plugin. A plugin whose config key is now missing, or
		/// that throws, is removed for good, and only reinitializing the manager brings it back.
		/// </summary>
		public static void ReconfigurePlugins() {
			List<Plugin> removedPlugins = new List<Plugin>();
			foreach(Plugin plugin in singleton.plugins) {
				var className = plugin.GetType().Name;
				Log("Reconfiguring plugin " + className);
				try {
					VariableProvider config = GetPluginConfig(className);
					if (config == null) {
						LogError("No configuration present for plugin " + className + ", removing from plugin list.");
						removedPlugins.Add(plugin);
						continue;
					}

					plugin.Reconfigure(config);
				}
				catch(Exception e) {
					removedPlugins.Add(plugin);
					LogError(e.ToString());
				}
			}

			foreach (var removedPlugin in removedPlugins) {
				LogError("Removing plugin " + removedPlugin.GetType().Name + " because it errored during reconfiguration...");
				singleton.plugins.Remove(removedPlugin);
			}
		}

		public static void Synchronize() {

			// The native calls run on every call, before the rate check below.
			NativeInterface.Synchronize ();
			NativeInterface.CheckAlert ();
			// On the first call the timer starts from now, so delta is 0 and the call returns
			// early.
			if (lastSync == 0.0f) {
				lastSync = Time.fixedTime;
			}
			float delta = Time.fixedTime - lastSync;
			if (delta < syncRate) {
				return;
			}

			float messageDelta = Time.fixedTime - lastMessagePoll;
			// lastMessagePoll starts at 0, so the first poll happens once fixedTime passes
			// messagePollRate. After that, polls are at least messagePollRate seconds apart. Each
			// poll asks only for credit and text messages.
			if (messageDelta > messagePollRate) {
				lastMessagePoll = Time.fixedTime;
				GetMessages(new GetMessageOptions(MessageTypes.EVSARIX_MESSAGE_CREDIT | MessageTypes.EVSARIX_MESSAGE_TEXT));
			}

			lastSync = Time.fixedTime;

			// Request callbacks fire only here, so replies wait until the next sync that passes
			// the syncRate check.
			singleton.ProcessPendingWWWRequests ();

			foreach (var plugin in singleton.plugins) {
				var sync = plugin as SynchronizePlugin;
				if (sync != null) {
					// Each plugin receives the seconds elapsed since the previous throttled sync,
					// not since the last frame.
					sync.Synchronize(delta);
				}
			}
		}
	}
}
