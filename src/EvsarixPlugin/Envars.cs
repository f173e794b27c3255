using Evsarix;
using UnityEngine;
using LitJson;

namespace EvsarixPlugin
{
  /// <summary>
  /// Fetches the envars document from the Evsarix server; a changed document is saved and the
  /// plugins are configured again from it.
  /// </summary>
  public class Envars : Evsarix.Plugin, Evsarix.EnvarsPlugin
  {
    private VariableProvider envars;
    
    public void Initialize(VariableProvider data) {
      envars = data;
    }
    
    public void Reconfigure(VariableProvider config) {
      Initialize(config);
    }
    
    public void GetEnvars() {
      Manager.Request("getEnvars", new EnvarsRequestCallback(this));
    }
    
    class EnvarsRequestCallback : RequestCallback {
      Envars owner;
      
      public EnvarsRequestCallback(Envars owner) {
        this.owner = owner;
      }
      
      public void RequestComplete(WWW req, JsonData data, JsonData header) {
        if (data != null && owner.envars.Update(data)) {
          Manager.ReconfigurePlugins();
        }
      }
      
      public void RequestError(WWW req) {
        Manager.LogError("Unable to get envars");
      }
    }
  }
}
