/*
 * Fills a MessageRequest from the server's getMessages reply. RequestMessages sends the request's
 * type mask and maximum count. The nested callback then appends one EvsarixMessage for each
 * returned entry and completes the request.
 */
using System.Collections.Generic;
using Evsarix;
using UnityEngine;
using LitJson;

namespace EvsarixPlugin
{
  /// <summary>
  /// Collects the messages waiting on the Evsarix server. The request stays pending until the
  /// server answers; a failed request completes it empty.
  /// </summary>
  public class Inbox : Evsarix.Plugin, Evsarix.MessagePlugin
  {
    public void Initialize(VariableProvider data) {
    }
    
    public void Reconfigure(VariableProvider config) {
      Initialize(config);
    }
    
    public void RequestMessages(MessageRequest request) {
      // Marked pending before the request is sent, so Completed from the callback follows Pending
      // whenever the reply arrives.
      request.Pending(this);
      GetMessageOptions options = request.GetOptions();
      Dictionary<string, object> parameters = new Dictionary<string, object>();
      parameters["types"] = options.types;
      parameters["maxCount"] = options.maxCount;
      Manager.Request("getMessages", parameters, new MessagesRequestCallback(this, request));
    }
    
    class MessagesRequestCallback : RequestCallback {
      Inbox owner;
      MessageRequest request;
      
      public MessagesRequestCallback(Inbox owner, MessageRequest request) {
        this.owner = owner;
        this.request = request;
      }
      
      public void RequestComplete(WWW req, JsonData data, JsonData header) {
        if (data != null && data.HasKey("messages")) {
          JsonData messages = data["messages"];
          for (int i = 0; i < messages.Count; i++) {
            JsonData m = messages[i];
            // Each entry needs id, type, data, subject, message and points; type and points are
            // cast to int.
            request.Append(new EvsarixMessage(m["id"].ToString(), (int)m["type"], m["data"], m["subject"].ToString(), m["message"].ToString(), (int)m["points"]));
          }
        }
        // Reached whether or not messages came back, so an empty reply or one without params
        // completes the request empty.
        request.Completed(owner);
      }
      
      public void RequestError(WWW req) {
        Manager.LogError("Unable to get messages");
        request.Completed(owner);
      }
    }
  }
}
