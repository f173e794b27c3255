/*
 * Connects the game to a native Android helper class through JNI. It covers device facts, native
 * alert dialogs and generic static method calls, with fallbacks on other platforms. Alerts are
 * shown one at a time: DisplayAlert either shows a dialog or queues it, and CheckAlert must be
 * called repeatedly to poll the native side for the pressed button. CheckAlert then gives the
 * result to the caller's AlertDelegate and shows the next queued alert. The alert state lives in
 * static fields, so all callers share the one open alert. The JNI helpers build each method
 * signature from the runtime types of their arguments.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace Evsarix
{
	public static class NativeInterface
	{	
		#region Alert interface
		/// <summary>
		/// Receiver of the result of the alert now open; may be null when the caller wants no
		/// callback.
		/// </summary>
		private static AlertDelegate currentAlertDelegate = null;
		/// <summary>
		/// Button labels of the alert now open. It is non-null exactly while an alert counts as
		/// open, which makes DisplayAlert queue instead of show and makes CheckAlert poll.
		/// </summary>
		private static string[] alertOptions = null;
		
		private class AlertData
		{
			public string title;
			public string message;
			public string[] options;
			public AlertDelegate del;
			public AlertData(string title, string message, string[] options, AlertDelegate del)
			{
				this.title = title;
				this.message = message;
				this.options = options;
				this.del = del;
			}
		}
		
		/// <summary>
		/// Adapts a plain AlertCallback to the AlertDelegate interface so DisplayAlertDelegate can
		/// reuse the queueing path; a null callback makes AlertClosed do nothing.
		/// </summary>
		private class DelegateAlertDelegate : AlertDelegate
		{
			public AlertCallback cb;
			public DelegateAlertDelegate(AlertCallback cb)
			{
				this.cb = cb;
			}
			
			public void AlertClosed(string result)
			{
				if (cb != null)
				{
					cb(result);
				}
			}
		}

		/// <summary>
		/// First-in, first-out queue of alerts requested while another was open; CheckAlert shows
		/// the head once the current alert closes.
		/// </summary>
		private static List<AlertData> pendingAlerts = new List<AlertData>();
		#endregion
		
		#region JNI Interface

		public static string EvsarixClassPath = "com/tordavex/evsarix/unity/NativeInterface";

		/// <summary>
		/// On Android the native helper supplies the language; iOS and every other platform fall
		/// back to the name of Unity's SystemLanguage value, e.g. "English".
		/// </summary>
		public static string GetDeviceLanguage()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				System.IntPtr clazz = AndroidJNI.FindClass(EvsarixClassPath);
				System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, "getNativeDeviceLanguage", "()Ljava/lang/String;");
				string result = AndroidJNI.CallStaticStringMethod(clazz, method, new jvalue[]{});
				return result;
			}
			
			return Application.systemLanguage.ToString();
		}
		
		/// <summary>
		/// Android asks the native helper; every other platform returns Unity's device unique
		/// identifier.
		/// </summary>
		public static string GetDeviceID()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				System.IntPtr clazz = AndroidJNI.FindClass(EvsarixClassPath);
				System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, "getNativeDeviceID", "()Ljava/lang/String;");
				string result = AndroidJNI.CallStaticStringMethod(clazz, method, new jvalue[]{});
				return result;
			}
			
			return SystemInfo.deviceUniqueIdentifier;
		}
		
		/// <summary>
		/// Off Android this returns the device unique identifier rather than a MAC address, so
		/// callers get an ID string either way.
		/// </summary>
		public static string GetDeviceMACAddress()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				System.IntPtr clazz = AndroidJNI.FindClass(EvsarixClassPath);
				System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, "getNativeMACAddress", "()Ljava/lang/String;");
				string result = AndroidJNI.CallStaticStringMethod(clazz, method, new jvalue[]{});
				return result;
			}
			
			return SystemInfo.deviceUniqueIdentifier;
		}
		
		/// <summary>
		/// Platforms other than Android get the literal "Unknown".
		/// </summary>
		public static string GetDeviceCountry()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				System.IntPtr clazz = AndroidJNI.FindClass(EvsarixClassPath);
				System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, "getNativeDeviceCountry", "()Ljava/lang/String;");
				string result = AndroidJNI.CallStaticStringMethod(clazz, method, new jvalue[]{});
				return result;
			}
			
			return "Unknown";
		}
		#endregion
		
		#region Alert


		public delegate void AlertCallback(string result);
		
		/// <summary>
		/// Records the delegate and options before the native call so CheckAlert can map the
		/// returned index back to a label. This state is set on every platform, though only Android
		/// shows a dialog.
		/// </summary>
		private static void DisplayNativeAlert(string title, string message, string[] options, AlertDelegate del)
		{
			currentAlertDelegate = del;
			alertOptions = options;
            if (Application.platform == RuntimePlatform.Android)
            {
                System.IntPtr clazz = AndroidJNI.FindClass(EvsarixClassPath);
                System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, "displayNativeMessage", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");

                // The native method takes all options as one string joined by ';', e.g.
                // {"Yes","No"} becomes "Yes;No"; an empty array gives an empty string.
                StringBuilder combined = new StringBuilder();
                for (int i = 0; i < options.Length; i++) {
                    combined.Append(options[i]);
                    if (i != options.Length-1) {
                        combined.Append(";");
                    }
                }
                jvalue[] args = new jvalue[3];
                args[0].l = new AndroidJavaObject("java.lang.String", title).GetRawObject();
                args[1].l = new AndroidJavaObject("java.lang.String", message).GetRawObject();
                args[2].l = new AndroidJavaObject("java.lang.String", combined.ToString()).GetRawObject();
                AndroidJNI.CallStaticVoidMethod(clazz, method, args);
            }
		}
		
		public static void DisplayAlertDelegate(string title, string message, string[] options, AlertCallback del)
		{
			DisplayAlert(title, message, options, new DelegateAlertDelegate(del));
		}
		
		/// <summary>
		/// Null options throw because CheckAlert later indexes into them. If an alert is already
		/// open, the request is queued with its delegate and shown later by CheckAlert, so the call
		/// returns before anything is displayed.
		/// </summary>
		public static void DisplayAlert(string title, string message, string[] options, AlertDelegate del)
		{
			if (options == null)
			{
				throw new System.Exception("No options provided for alert message");	
			}
			
			if (alertOptions != null)
			{
				pendingAlerts.Add(new AlertData(title, message, options, del));
				return;
			}
			
			DisplayNativeAlert(title, message, options, del);
		}
		
		public static void DisplayAlert(string title, string message, string[] options)
		{
			DisplayAlert(title, message, options, null);
		}
		
		/// <summary>
		/// Polls the native helper for the index of the pressed button, where -1 means still open.
		/// Example: options {"Yes","No"} and index 1 give "No" to the delegate.
		/// </summary>
		public static void CheckAlert()
		{
			if (alertOptions == null)
			{
				return;
			}
			
			// Stays -1 off Android, so there the open alert is not resolved by this method.
			int result = -1;
            if (Application.platform == RuntimePlatform.Android)
            {
                System.IntPtr clazz = AndroidJNI.FindClass(EvsarixClassPath);
                System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, "getAlertIndex", "()I");
                result = AndroidJNI.CallStaticIntMethod(clazz, method, new jvalue[]{});
            }
            
            if (result != -1)
            {	
                if (currentAlertDelegate != null)
                {
                    // Exceptions from the delegate are logged and swallowed so the state below is
                    // still cleared and the queue keeps moving.
                    try {
						Manager.Log("Alert closed: "+alertOptions[result]);
                        currentAlertDelegate.AlertClosed(alertOptions[result]);
                    } catch (System.Exception e)
					{
						Manager.LogError(e.ToString());
					}
                }

				// Cleared so a later DisplayAlert shows at once; if a pending alert follows,
				// DisplayNativeAlert sets these again for it.
				currentAlertDelegate = null;
			    alertOptions = null;

                if (pendingAlerts.Count > 0)
                {
                    Manager.Log("Displaying pending alert message");
                    AlertData data = pendingAlerts[0];
                    pendingAlerts.RemoveAt(0);
                    DisplayNativeAlert(data.title, data.message, data.options, data.del);
                }
            }
		}
        #endregion

        #region Synchronization
        public static void Initialize()
        {
            
        }

        public static void Synchronize()
        {
        }
        #endregion

        #region JNICaller
        /// <summary>
        /// Turns boxed arguments into a jvalue array and a JNI signature, then appends ret as the
        /// return type. Only exact string, int and bool are accepted; e.g. ("abc", 5, true) with
        /// ret "V" gives "(Ljava/lang/String;IZ)V". Any other type throws, and a null element
        /// throws when GetType is called on it.
        /// </summary>
        private static void PrepareJNI(object[] input, out jvalue[] output, string ret, out string sig)
        {
            StringBuilder signature = new StringBuilder();
            signature.Append("(");
            output = new jvalue[input.Length];
            for (int i = 0; i < input.Length; i++)
            {
                System.Object curr_param = input[i];
                if (curr_param.GetType() == typeof(string))
                {
                    output[i].l = new AndroidJavaObject("java.lang.String", (string)curr_param).GetRawObject();
                    signature.Append("Ljava/lang/String;");
                }
                else if (curr_param.GetType() == typeof(int))
                {
                    output[i].i = (int)curr_param;
                    signature.Append("I");
                }
                else if (curr_param.GetType() == typeof(bool))
                {
                    output[i].z = (bool)curr_param;
                    signature.Append("Z");
                }
                else
                {
                    throw new System.Exception("Invalid JNI parameter type");
                }
            }
            signature.Append(")");
            signature.Append(ret);
            sig = signature.ToString();
        }

        /// <summary>
        /// The static method is looked up by the inferred signature, so the Java method's
        /// parameters must be exactly String, int or boolean in the same order as the arguments.
        /// </summary>
        public static void JNICallVoid(string classPath, string methodName, params object[] parameters)
        {
            string signature;
            jvalue[] argv;
            PrepareJNI(parameters, out argv, "V", out signature);
            System.IntPtr clazz = AndroidJNI.FindClass(classPath);
            System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, methodName, signature);

            Manager.Log("Calling JNI method " + classPath + "." + methodName + ", signature: " + signature);

            AndroidJNI.CallStaticVoidMethod(clazz, method, argv);
        }

        /// <summary>
        /// Same as JNICallVoid but with an int result; the local class reference is released after
        /// the call.
        /// </summary>
        public static int JNICallInt(string classPath, string methodName, params object[] parameters)
        {
            string signature;
            jvalue[] argv;
            PrepareJNI(parameters, out argv, "I", out signature);
            System.IntPtr clazz = AndroidJNI.FindClass(classPath);
            System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, methodName, signature);
            int result = AndroidJNI.CallStaticIntMethod(clazz, method, argv);
            AndroidJNI.DeleteLocalRef(clazz);
            return result;
        }

        public static bool JNICallBool(string classPath, string methodName, params object[] parameters)
        {
            string signature;
            jvalue[] argv;
            PrepareJNI(parameters, out argv, "Z", out signature);
            System.IntPtr clazz = AndroidJNI.FindClass(classPath);
            System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, methodName, signature);
            return AndroidJNI.CallStaticBooleanMethod(clazz, method, argv);
        }

        /// <summary>
        /// String-returning variant, used for example to fetch ';'-joined entitlement lists.
        /// </summary>
        public static string JNICallString(string classPath, string methodName, params object[] parameters)
        {
            string signature;
            jvalue[] argv;
            PrepareJNI(parameters, out argv, "Ljava/lang/String;", out signature);
            System.IntPtr clazz = AndroidJNI.FindClass(classPath);
            System.IntPtr method = AndroidJNI.GetStaticMethodID(clazz, methodName, signature);
            return AndroidJNI.CallStaticStringMethod(clazz, method, argv);
        }
        #endregion

        #region Web
        /// <summary>
        /// Opens the URL only in the macOS editor and on Android; iOS and other platforms do
        /// nothing.
        /// </summary>
        public static void DisplayURL(string url)
        {
            if (Application.platform == RuntimePlatform.OSXEditor)
            {
                Application.OpenURL(url);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
				
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                Application.OpenURL(url);
            }        
        }
        #endregion
	}
}
