using UnityEngine;

public static class UnityAndroidHelper
{
    /// <summary>
    /// The activity that Unity's player class holds as the current one.
    /// </summary>
    public static AndroidJavaObject GetActivity()
    {
      using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
      {
        return player.GetStatic<AndroidJavaObject>("currentActivity");
      }
    }
}
