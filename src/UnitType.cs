/*
 * Six unit categories: melee, ranged, heavy, heal, hero and defense.
 */
using UnityEngine;

public enum UnitType {
    MELEE, RANGED, HEAVY, HEAL, HERO, DEFENSE
}
