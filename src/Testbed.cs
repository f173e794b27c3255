/*
 * Routes test messages to Unity's Debug.Log under one static name.
 */
using UnityEngine;

public static class Testbed
{
    public static void log(string message)
    {
      Debug.Log(message);
    }
}
