/*
 * Purchase, session and synchronize plugin that keeps the configuration it receives but reports
 * purchasing as disabled. Reconfigure repeats Initialize.
 */
using UnityEngine;

using Evsarix;
using LitJson;

namespace EvsarixPlugin {
public class Itunesiap : Evsarix.Plugin, Evsarix.PurchasePlugin, Evsarix.SessionPlugin, Evsarix.SynchronizePlugin
{
  private static int PURCHASE_PENDING = 0;
  private static int PURCHASE_DONE = 1;
  private static int PURCHASE_ERROR = 2;
  private VariableProvider config;
  private PurchaseDelegate pendingPurchase = null;
  private PurchaseDelegate restoreDelegate = null;
  private string itemName;

  public void Initialize(VariableProvider data) {
    this.config = data;
  }
  
  public void Reconfigure(VariableProvider data) {
    this.Initialize(data);
  }
  
  public bool IsPurchasingEnabled() {
      return false;
  }
  
  /// <summary>
  /// Does nothing and never calls the callback.
  /// </summary>
  public void PurchaseItem(string itemName, PurchaseDelegate callback) {
  }
  
  /// <summary>
  /// Returns early if a restore delegate is stored; otherwise it also does nothing, and the
  /// delegate is neither stored nor called.
  /// </summary>
  public void RestorePurchases(PurchaseDelegate del) {
    if (this.restoreDelegate != null)
      return;
  }
  
  public void BeginSession() {
  }
  
  public void EndSession() {
  }
  
  public void Synchronize(float delta) {
  }
}
}
