/*
 * Relays analytics and session calls to the device-side Flurry interface over JNI, with one native
 * call for each method. Initialize passes the apiKey setting, and Reconfigure passes it again from
 * the new settings.
 */
using System.Collections.Generic;

using Evsarix;
using LitJson;

namespace EvsarixPlugin {
/// <summary>
/// Flurry analytics on the device; event parameters are sent as JSON text.
/// </summary>
public class Flurry : Plugin, AnalyticsPlugin, SessionPlugin
{
  static string ClassPath = "com/tordavex/evsarix/unity/FlurryInterface";
  
  public void Initialize(VariableProvider data) {
    // If Get gives null for apiKey, ToString throws a NullReferenceException and no initialize
    // call is made.
    NativeInterface.JNICallVoid(ClassPath, "initialize", data.Get("apiKey").ToString());
  }
  
  public void Reconfigure(VariableProvider config) {
    this.Initialize(config);
  }
  
  public void LogEvent(string name, Dictionary<string, object> parameters) {
    NativeInterface.JNICallVoid(ClassPath, "logEvent", name, JsonMapper.ToJson(parameters));
  }
  
  public void LogStartEvent(string name, Dictionary<string, object> parameters) {
    NativeInterface.JNICallVoid(ClassPath, "logStartEvent", name, JsonMapper.ToJson(parameters));
  }
  
  public void LogEndEvent(string name, Dictionary<string, object> parameters) {
    NativeInterface.JNICallVoid(ClassPath, "logEndEvent", name, JsonMapper.ToJson(parameters));
  }
  
  public void BeginSession() {
    NativeInterface.JNICallVoid(ClassPath, "beginSession");
  }
  
  public void EndSession() {
    NativeInterface.JNICallVoid(ClassPath, "endSession");
  }

}
}
