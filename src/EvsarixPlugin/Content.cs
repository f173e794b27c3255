/*
 * Fetches a content document by id from the server and hands it to a ContentDelegate.
 * RetrieveContent sends getContent with the id. The nested callback keeps that id so that success
 * or failure is reported against it, and it skips either report when no delegate was given.
 */
using System.Collections.Generic;
using Evsarix;
using UnityEngine;
using LitJson;

namespace EvsarixPlugin
{
  /// <summary>
  /// Downloads content by id from the Evsarix server.
  /// </summary>
  public class Content : Evsarix.Plugin, Evsarix.ContentPlugin
  {
    public void Initialize(VariableProvider data) {
    }
    
    public void Reconfigure(VariableProvider config) {
      Initialize(config);
    }
    
    public void RetrieveContent(string contentID, ContentDelegate del) {
      Dictionary<string, object> parameters = new Dictionary<string, object>();
      parameters["id"] = contentID;
      Manager.Request("getContent", parameters, new ContentRequestCallback(contentID, del));
    }
    
    class ContentRequestCallback : RequestCallback {
      string contentID;
      ContentDelegate cb;
      
      public ContentRequestCallback(string contentID, ContentDelegate del) {
        this.contentID = contentID;
        this.cb = del;
      }
      
      public void RequestComplete(WWW req, JsonData data, JsonData header) {
        if (cb != null) {
          // data is not checked, so a reply without params reaches the delegate as null content.
          cb.ContentReceived(contentID, data);
        }
      }
      
      public void RequestError(WWW req) {
        Manager.LogError("Unable to download content: " + contentID);
        if (cb != null) {
          cb.ContentFailed(contentID);
        }
      }
    }
  }
}
