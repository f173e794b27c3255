/*
 * Contract for HUD pieces, with separate Update and OnGUI hooks for a caller to drive.
 */
using UnityEngine;

interface StarStrike_HudElement {
    void Update();
    void OnGUI();
}
