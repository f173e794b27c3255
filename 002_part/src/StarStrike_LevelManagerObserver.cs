using UnityEngine;

/// <summary>
/// Receives LevelManagerEvent notifications; implementers must handle every event value they
/// subscribe to.
/// </summary>
interface StarStrike_LevelManagerObserver {
    void ProcessEvent(LevelManagerEvent levelManagerEvent);
}
