/*
 * Bridges the W3i offer-wall SDK on Android to Evsarix credit messages and takeovers through
 * static JNI calls on a Java interface class. RequestMessages and LoadTakeover only start native
 * work and store one pending inbox or one pending delegate. Synchronize then polls the native
 * status every call and completes them. On other platforms the status getters report STATUS_ERROR,
 * so a pending request or takeover is finished as failed on the next Synchronize.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Evsarix;
using UnityEngine;
using LitJson;

namespace EvsarixPlugin {
public class W3i : Evsarix.MessagePlugin, Evsarix.TakeoverPlugin, Evsarix.SynchronizePlugin{

  private static int STATUS_LOADING = 1;
  private static int STATUS_DONE = 2;
  private static int STATUS_ERROR = 3;
  private static int STATUS_CLOSED = 4;
  
  /// <summary>
  /// Counts up from 0 per instance to give each credit message a distinct id.
  /// </summary>
  private int messageIdCount;
  private string offerwallName, advertiserId, appId;
  
  /// <summary>
  /// Java class in slash notation as JNI FindClass expects; every helper below looks it up and its
  /// static method again on each call.
  /// </summary>
  private static string W3iClassPath = "com/outblaze/evsarix/unity/W3iInterface";
  
  #region W3i Specific
  /// <summary>
  /// Outside Android this returns 0 points.
  /// </summary>
  private int QueryW3iPoints() {
    if (Application.platform == RuntimePlatform.Android) {
      System.IntPtr classRef = AndroidJNI.FindClass(W3iClassPath);
      System.IntPtr methodId = AndroidJNI.GetStaticMethodID(classRef, "queryPoints", "()I");
      return AndroidJNI.CallStaticIntMethod(classRef, methodId, new jvalue[]{});
    } else return 0;
  }
  
  private int GetW3iPointStatus() {
    if (Application.platform == RuntimePlatform.Android) {
      System.IntPtr classRef = AndroidJNI.FindClass(W3iClassPath);
      System.IntPtr methodId = AndroidJNI.GetStaticMethodID(classRef, "getPointStatus", "()I");
      return AndroidJNI.CallStaticIntMethod(classRef, methodId, new jvalue[]{});
    } else return STATUS_ERROR;
  }

  private void RequestW3iPoints() {
    if (Application.platform == RuntimePlatform.Android) {
      System.IntPtr classRef = AndroidJNI.FindClass(W3iClassPath);
      System.IntPtr methodId = AndroidJNI.GetStaticMethodID(classRef, "getPoints", "()V");
      AndroidJNI.CallStaticVoidMethod(classRef, methodId, new jvalue[]{});
    }
  }

  /// <summary>
  /// Each argument is wrapped in a java.lang.String object, and its raw reference is passed in the
  /// jvalue l slot to match the three-String signature.
  /// </summary>
  private void InitializeW3i(string name, string advertiser, string appId) {
    if (Application.platform == RuntimePlatform.Android) {
      System.IntPtr classRef = AndroidJNI.FindClass(W3iClassPath);
      System.IntPtr methodId = AndroidJNI.GetStaticMethodID(classRef, "initialize", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");
      
      AndroidJavaObject _name = new AndroidJavaObject("java.lang.String", name);
      AndroidJavaObject _adv = new AndroidJavaObject("java.lang.String", advertiser);
      AndroidJavaObject _appId = new AndroidJavaObject("java.lang.String", appId);
      AndroidJNI.CallStaticVoidMethod(classRef, methodId, new jvalue[]{
          new jvalue() { l = _name.GetRawObject() },
          new jvalue() { l = _adv.GetRawObject() },
          new jvalue() { l = _appId.GetRawObject()}
      });
    }
  }

  private void LoadW3iOffers() {
    if (Application.platform == RuntimePlatform.Android) {
      System.IntPtr classRef = AndroidJNI.FindClass(W3iClassPath);
      System.IntPtr methodId = AndroidJNI.GetStaticMethodID(classRef, "loadOffers", "()V");
      AndroidJNI.CallStaticVoidMethod(classRef, methodId, new jvalue[]{});
    }
  }

  private void LoadW3iFeaturedApp() {
    if (Application.platform == RuntimePlatform.Android) {
      System.IntPtr classRef = AndroidJNI.FindClass(W3iClassPath);
      System.IntPtr methodId = AndroidJNI.GetStaticMethodID(classRef, "loadFeatured", "()V");
      AndroidJNI.CallStaticVoidMethod(classRef, methodId, new jvalue[]{});
    }
  }

    private int GetW3iTakeoverStatus() {
        if (Application.platform == RuntimePlatform.Android) {
        System.IntPtr classRef = AndroidJNI.FindClass(W3iClassPath);
        System.IntPtr methodId = AndroidJNI.GetStaticMethodID(classRef, "getTakeoverStatus", "()I");
        return AndroidJNI.CallStaticIntMethod(classRef, methodId, new jvalue[]{});
      } else return STATUS_ERROR;
    }

  private void DisplayW3i() {
    if (Application.platform == RuntimePlatform.Android) {
      System.IntPtr classRef = AndroidJNI.FindClass(W3iClassPath);
      System.IntPtr methodId = AndroidJNI.GetStaticMethodID(classRef, "displayTakeover", "()V");
      AndroidJNI.CallStaticVoidMethod(classRef, methodId, new jvalue[]{});
    }
  }

  #endregion

    public void Initialize(VariableProvider data) {
      // offerwallName falls back to "Offers"; advertiserId and appId are read with ToString and
      // must be present.
      offerwallName  = (data.Get("offerwallName") == null) ? "Offers" : data.Get("offerwallName").ToString();
      advertiserId = data.Get("advertiserId").ToString();
      appId = data.Get("appId").ToString();
      InitializeW3i(offerwallName, advertiserId, appId);
    }

    public void Reconfigure(VariableProvider data) {
      this.Initialize(data);
    }

    public void MarkUnread(ReadOnlyCollection<Message> messages) {
    }

    private MessageRequest pendingPoints = null;
    /// <summary>
    /// Only one points request can be outstanding; a second inbox arriving meanwhile is ignored and
    /// never told Pending or Completed.
    /// </summary>
    public void RequestMessages(MessageRequest inbox) {
      if (pendingPoints != null) 
        return;
      
      Manager.Log("Requesting points from W3i");
      
      this.RequestW3iPoints();
      // The inbox is marked pending before being stored; Synchronize later appends any credit and
      // calls Completed on it.
      inbox.Pending(this);
      this.pendingPoints = inbox;
    }
    
    private TakeoverDelegate takeoverDelegate = null;
    
    public void LoadTakeover(string zone, TakeoverDelegate callback) {
      // Rejects a new takeover while one is still tracked, reporting failure at once.
      if (takeoverDelegate != null) {
        callback.TakeoverLoadFailed();
        return;
      }
      
      // Only the zone "featuredApp" loads the featured app; any other zone loads the offer wall.
      if (zone == "featuredApp")
        this.LoadW3iFeaturedApp();
      else
        this.LoadW3iOffers();
      
      takeoverDelegate = callback;
    }
    
    public void Synchronize(float delta) {
        
      if (pendingPoints != null) {

        // Any status other than STATUS_DONE or STATUS_ERROR leaves the request pending for a later
        // call.
        int status = GetW3iPointStatus();
        if (status == STATUS_DONE) {
          int points = QueryW3iPoints();
          
          // Zero points completes the inbox with no message; the return also skips the takeover
          // check for this call.
          if (points == 0) {
            pendingPoints.Completed(this);
            pendingPoints = null;
            return;
          }
          else {
            // For 120 points, the first message is "W3I_POINTS_0" with type credit, source "W3i",
            // 120 credits, and data {"reason":"W3i point","credits":120}.
            JsonData data = new JsonData();
            data["reason"] = "W3i point";
            data["credits"] = points;
            
            EvsarixMessage point = new EvsarixMessage("W3I_POINTS_" + (messageIdCount++), 
                                                         MessageTypes.EVSARIX_MESSAGE_CREDIT, data,
                                                         "W3i", points);
            
            pendingPoints.Append(point);
            pendingPoints.Completed(this);
            pendingPoints = null;
          }
          
        } else if (status == STATUS_ERROR) {
          // On error the inbox is still completed, just without a message.
          Manager.Log("Error while receiving W3i points");
          pendingPoints.Completed(this);
          pendingPoints = null;
        }
        
      }
      
      if (takeoverDelegate != null) {

        // CLOSED and ERROR both finish the takeover and clear the delegate; for CLOSED the
        // parameters carry this plugin.
        int status = GetW3iTakeoverStatus();
        if (status == STATUS_CLOSED) {
          Dictionary<string,object> parameters = new Dictionary<string, object>();
          parameters["plugin"] = this;
          takeoverDelegate.TakeoverFinished(parameters);
          takeoverDelegate = null;
        } else if (status == STATUS_ERROR) {
          takeoverDelegate.TakeoverLoadFailed();
          takeoverDelegate = null;
        } else if (status == STATUS_DONE) {
          Dictionary<string,object> parameters = new Dictionary<string, object>();
          parameters["plugin"] = this;
          // If the delegate accepts the load, the offers are displayed and the delegate is kept so
          // the later CLOSED status can be reported; if it declines, the takeover is dropped.
          if (takeoverDelegate.TakeoverLoadCompleted(parameters)) 
            this.DisplayW3i();
          else
            takeoverDelegate = null;
        }
        
      }
    }

  }
}
