using UnityEngine;

/// <summary>
/// Receives StarStrike_GameState notifications; implementers must handle every event value they
/// subscribe to.
/// </summary>
interface StarStrike_LevelManagerObserver {
    void ProcessEvent(StarStrike_GameState levelManagerEvent);
}
