using UnityEngine;
using System;

using Evsarix;

public sealed class NativeAlertManager : MonoBehaviour {
    public static event Action<bool> OnClick;

    private void Awake () {
      // Renames the object to its class name so that messages sent by object name reach DidClick.
      gameObject.name = GetType().ToString();
      // The object GameObject should survive between scenes for the GameManager logic to work properly.
      DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// result must be "true" or "false" in any letter case. Any other value makes bool.Parse throw.
    /// </summary>
    public void DidClick(string result) {
      Debug.Log("!!!!~~~~~~~~~~~ DidClick");
      if(NativeAlertManager.OnClick != null)
        NativeAlertManager.OnClick( bool.Parse( result ) );
    }
}
