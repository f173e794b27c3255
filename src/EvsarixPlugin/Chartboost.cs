using System.Collections.Generic;

using Evsarix;

namespace EvsarixPlugin {
public class Chartboost : Plugin, TakeoverPlugin
{
  static string ClassPath = "com/tordavex/evsarix/unity/ChartboostInterface";
  
  public void Initialize(VariableProvider data) {
    NativeInterface.JNICallVoid(ClassPath, "initialize", data.Get("appId").ToString(), data.Get("appSignature").ToString());
  }
  
  public void Reconfigure(VariableProvider config) {
    this.Initialize(config);
  }
  
  /// <summary>
  /// Fails at once when no takeover is ready; shows it when the delegate accepts and reports it
  /// finished.
  /// </summary>
  public void LoadTakeover(string zone, TakeoverDelegate callback) {
    Dictionary<string,object> parameters = new Dictionary<string, object>();
    parameters["plugin"] = this;
    
    if (!NativeInterface.JNICallBool(ClassPath, "isReady", zone)) {
      callback.TakeoverLoadFailed();
    } else if (callback.TakeoverLoadCompleted(parameters)) {
      NativeInterface.JNICallVoid(ClassPath, "show", zone);
      callback.TakeoverFinished(parameters);
    }
  }

}
}
