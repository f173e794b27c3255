/*
 * Lists game states, from level start through game over and quitting, plus incoming-wave and
 * unlock notices; observers also receive these values as events.
 */
using UnityEngine;

public enum StarStrike_GameState
{
    LEVEL_START,
    IN_GAME,
    LEVEL_COMPLETE,
    GAME_OVER,
    GAME_OVER_ANIMATION,
    GAME_COMPLETED,
    WAITING,
    WAIT_LOAD_JERRY_LOSE,
    WAIT_AFTER_TOM_DESTROYED,
    QUIT,
    TOM_ARMY_WAVE_COMING,
    TOM_HEAVY_COMING,
    METEOR_STRIKE_UNLOCKED,
    JERRY_HEAVY_UNLOCKED,
    ROCKET_PUNCH_UNLOCKED,
    QUIT_CONFIRMED
}
