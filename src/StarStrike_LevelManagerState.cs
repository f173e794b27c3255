/*
 * Level manager state that a caller updates, polls through IsDone, and notifies of push, pop,
 * cover and reveal events.
 */
using UnityEngine;

interface StarStrike_LevelManagerState {
    void Update();
    bool IsDone();
    void ProcessEvent(StarStrike_LevelManagerStateEvent stateEvent);
}
