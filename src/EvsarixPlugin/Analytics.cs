/*
 * Forwards analytics events and session boundaries to the server through Manager.Request and keeps
 * no state of its own. Each event becomes one request: the log kind is the method name, and the
 * params hold the event name and its parameter dictionary.
 */
using System.Collections.Generic;
using Evsarix;

namespace EvsarixPlugin
{
  /// <summary>
  /// Sends events, timed events and session starts and ends to the Evsarix server.
  /// </summary>
  public class Analytics : Evsarix.Plugin, Evsarix.AnalyticsPlugin, Evsarix.SessionPlugin
  {
    /// <summary>
    /// Empty because no settings are read, so Reconfigure does nothing either.
    /// </summary>
    public void Initialize(VariableProvider data) {
    }
    
    public void Reconfigure(VariableProvider config) {
      Initialize(config);
    }
    
    public void LogEvent(string name, Dictionary<string, object> parameters) {
      SendEvent("logEvent", name, parameters);
    }
    
    public void LogStartEvent(string name, Dictionary<string, object> parameters) {
      SendEvent("logStartEvent", name, parameters);
    }
    
    public void LogEndEvent(string name, Dictionary<string, object> parameters) {
      SendEvent("logEndEvent", name, parameters);
    }
    
    public void BeginSession() {
      Manager.Request("beginSession", null);
    }
    
    public void EndSession() {
      Manager.Request("endSession", null);
    }
    
    private void SendEvent(string method, string name, Dictionary<string, object> parameters) {
      Dictionary<string, object> request = new Dictionary<string, object>();
      request["name"] = name;
      request["params"] = parameters;
      Manager.Request(method, request, null);
    }
  }
}
