/*
 * Events a level manager state receives when it is pushed, popped, covered or revealed.
 */
using UnityEngine;

public enum StarStrike_LevelManagerStateEvent
{
    ON_POP, ON_PUSH, ON_REVEAL, ON_COVER
}
