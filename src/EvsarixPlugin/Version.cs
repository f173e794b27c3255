/*
 * Runs an app-version check through the Evsarix Manager and, when the server reports a version,
 * shows a native alert offering an update. Initialize reads the autoCheck and url settings, and
 * BeginSession starts a check when autoCheck is on. CheckVersion sends a "checkAppVersion" request
 * whose VersionRequestCallback reads the reply, notifies an optional VersionDelegate and displays
 * the alert. The alert's UpdateAlertDelegate opens the configured url or, on iOS, the store page.
 */
using System;
using Evsarix;
using UnityEngine;
using LitJson;

namespace EvsarixPlugin
{
  public class Version : Evsarix.Plugin, Evsarix.VersionPlugin, Evsarix.SessionPlugin
  {
    private VariableProvider envars;  
    private string url;
    private bool autoCheck;

    public Version() {
    }
    
    public void Initialize(VariableProvider data) {
      envars = data;
      
      // autoCheck defaults to true when the setting is absent; url stays null, which makes the
      // alert fall back to the store link.
      autoCheck = (data.Get ("autoCheck") != null) ? ((JsonData)data.Get ("autoCheck")).ToBoolean() : true;
      url = (data.Get ("url") != null) ? data.Get ("url").ToString() : null;
    }
    
    public void BeginSession() {
      if (autoCheck) 
        CheckVersion(null);
    }
    
    public void EndSession() {
    }
    
    public void Reconfigure(VariableProvider config) {
      Initialize(config);
    }
    
    public void CheckVersion(VersionDelegate callback) {
      // Each call creates a new callback, so every check starts with its own retry count.
      Manager.Request ("checkAppVersion", new VersionRequestCallback(callback, this, url));
    }
    class UpdateAlertDelegate : AlertDelegate {
      private JsonData header;
      private string url;
      public UpdateAlertDelegate(JsonData header, string url) {
        this.header = header;
        this.url = url;
      }
      
      /// <summary>
      /// Only the "Update Now" button acts. A configured url wins; without one, only an iPhone
      /// player opens a store link built from header app.appleId, and other platforms do nothing.
      /// </summary>
      public void AlertClosed (string result) {
        if(result == "Update Now") {
          if (url != null) {
            NativeInterface.DisplayURL(url);
              return;
            }
          if (Application.platform == RuntimePlatform.IPhonePlayer) {
            JsonData app = header["app"];
            string appleId = app["appleId"].ToString();
            NativeInterface.DisplayURL("itms-apps://ax.itunes.apple.com/WebObjects/MZStore.woa/wa/viewSoftware?id=" + appleId);
          }
        }
      }
    }
    
    class VersionRequestCallback : RequestCallback {
      Version owner = null;
      VersionDelegate cb = null;
      string url;
      /// <summary>
      /// Decremented after each retry and tested with &gt;= 0, so a failing check is sent again six
      /// times (at 5, 4, 3, 2, 1 and 0) before it stops.
      /// </summary>
      int retries = 5;
      
      public VersionRequestCallback(VersionDelegate del, Version owner, string url) {
        this.owner = owner;
        this.url = url;
        this.cb = del;
      }
      
      public void RequestComplete(WWW req, JsonData data, JsonData header) {
        Manager.Log ("Version check successful.");
        
        // Null data or a reply without a "ver" key means no update.
        string version = (data != null && data.HasKey("ver")) ? (string)data["ver"] : null;
        
        if (version == null) {
          Manager.Log("No update available.");
          if (this.cb != null) {
            cb.NoUpdateAvailable();
          }
          return;
        }
        Manager.Log("Update available, version: " + version);
        
        string message = null;
        string title = null;
        bool critical = false;
        VariableProvider envars = owner.envars;

        // The presence of the "critical" key alone, whatever its value, selects the critical
        // texts. The chosen title and message settings are read with ToString, so they must be
        // present in the plugin configuration.
        critical = data.HasKey("critical");
        if (critical) {
          message = envars.Get("criticalMessage").ToString();
          title   = envars.Get("criticalTitle").ToString();
        }
        else {
          message = envars.Get("message").ToString();
          title   = envars.Get("title").ToString();
        }
        
        // In both cases the delegate hears CriticalUpdateAvailable, and the alert is shown whether
        // or not a delegate was given.
        if (this.cb != null) {
          cb.CriticalUpdateAvailable(title, message);
        }
        
        Debug.Log("Showing critical alert");
        NativeInterface.DisplayAlert(title, message, new string[] {"Update Now"}, new UpdateAlertDelegate(header, this.url));
      }
      
      public void RequestError(WWW req)
      {
        if (retries >= 0)
        {
          Manager.Log("Retrying version check...");
          // The same callback object is resent, so the retry count carries across attempts.
          Manager.Request ("checkAppVersion", this);
          retries--;
        }
        // Logged on every failure, including the ones that are retried.
        Manager.LogError("Unable to check application version");
      }
    }
  }
}
