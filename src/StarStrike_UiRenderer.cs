/*
 * Single-method contract for objects that draw their own user interface.
 */
using UnityEngine;

interface StarStrike_UiRenderer {
    void RenderUI();
}
