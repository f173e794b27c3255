using System.Collections.Generic;

using Evsarix;

namespace EvsarixPlugin {
/// <summary>
/// Opens the configured "more apps" page; with no url configured it is not enabled.
/// </summary>
public class Moreapps : Plugin, MoreAppsPlugin
{
  private string url;
  
  public void Initialize(VariableProvider data) {
    url = (data.Get("url") != null) ? data.Get("url").ToString() : null;
  }
  
  public void Reconfigure(VariableProvider config) {
    this.Initialize(config);
  }
  
  public bool IsEnabled() {
    return url != null;
  }
  
  public void ShowMoreApps(TakeoverDelegate del) {
    Dictionary<string,object> parameters = new Dictionary<string, object>();
    parameters["plugin"] = this;
    if (del.TakeoverLoadCompleted(parameters)) {
      NativeInterface.DisplayURL(url);
      del.TakeoverFinished(parameters);
    }
  }

}
}
