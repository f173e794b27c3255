//
//  NativeAlertBinding.cs
//
using UnityEngine;

using Evsarix;

public sealed class NativeAlertBinding
{
    /// <summary>
    /// Builds the Java alert helper with the title, message and two button labels, calls its show
    /// method, then disposes the Java reference.
    /// </summary>
    public static void ShowAlert(string title, string message, string negativeText, string positiveText)
    {
      AndroidJavaObject alertObj = new AndroidJavaObject("com.outblaze.util.UnityNativeAlert", title, message, negativeText, positiveText);
      alertObj.Call("show");
      alertObj.Dispose();
    }
    
}
