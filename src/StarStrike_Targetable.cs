/*
 * Something that can take damage, report whether it is alive, and return its GameObject.
 */
using UnityEngine;

interface StarStrike_Targetable
{
    GameObject GetGameObject ();
    void ReceiveDamage (int damage);
    bool IsAlive ();
}
