/*
 * Takeover plugin that calls a Java interface through NativeInterface JNI helpers.
 */
using System.Collections.Generic;

using Evsarix;
using UnityEngine;
using LitJson;

namespace EvsarixPlugin {
public class Wasabi : Plugin, TakeoverPlugin
{
  static string ClassPath = "com/outblaze/evsarix/unity/WasabiInterface";
  
  public void Initialize(VariableProvider data) {
    NativeInterface.JNICallVoid(ClassPath, "initialize");
  }
  
  public void Reconfigure(VariableProvider config) {
    this.Initialize(config);
  }
  
  /// <summary>
  /// The whole takeover is handled in one call. If the native side is not ready, load fails; if the
  /// delegate accepts, the takeover is shown and TakeoverFinished follows immediately; if it
  /// declines, nothing is shown and no further callback comes.
  /// </summary>
  public void LoadTakeover(string zone, TakeoverDelegate callback) {
    Dictionary<string,object> parameters = new Dictionary<string, object>();
    parameters["plugin"] = this;
    bool ready = NativeInterface.JNICallBool(ClassPath, "isReady");
    
    if (!ready) {
      callback.TakeoverLoadFailed();
    } else if (callback.TakeoverLoadCompleted(parameters)) {
      NativeInterface.JNICallVoid(ClassPath, "show");
      callback.TakeoverFinished(parameters);
    }
  }

}
}
