// The host's part for EvsarixBehaviour: the scene that Unity would load, played on the engine
// stand-in in stubs/UnityEngine against the Evsarix server stand-in that start.sh runs.
using System;
using UnityEngine;
using Evsarix;

public class EventPrinter : MonoBehaviour
{
    void onCreditsRecieved(int points)
    {
        Console.WriteLine("RECEIVER: onCreditsRecieved " + points);
    }

    void onPurchaseSucceeded(string itemName)
    {
        Console.WriteLine("RECEIVER: onPurchaseSucceeded " + itemName);
    }

    void onPurchaseFailed(string itemName)
    {
        Console.WriteLine("RECEIVER: onPurchaseFailed " + itemName);
    }

    void onTextMessageReceived(EvsarixBehaviour.MessageData data)
    {
        Console.WriteLine("RECEIVER: onTextMessageReceived " + data.subject + ": " + data.text);
    }

    void onMessageReceived(Message message)
    {
        Console.WriteLine("RECEIVER: onMessageReceived " + message.GetID());
    }
}

public static class Program
{
    public static void Main()
    {
        GameObject receiver = new GameObject("EventReceiver");
        receiver.AddComponent<EventPrinter>();
        new GameObject("NativeAlertManager").AddComponent<NativeAlertManager>();

        EvsarixBehaviour sdk = new GameObject("Evsarix").AddComponent<EvsarixBehaviour>();
        sdk.appVersion = "1.0.0";
        sdk.androidSettings.bundleId = "com.tordavex.starstrike";
        sdk.androidSettings.appKey = "starstrike-key";
        sdk.eventReceiver = receiver;

        // Over one ShowAds cycle (205 s) and one message poll (300 s), with a pause on the way.
        FrameLoop.fixedDeltaTime = 0.1f;
        FrameLoop.Run(150, 1);
        FrameLoop.ApplicationPause(true);
        FrameLoop.ApplicationPause(false);
        FrameLoop.Run(160, 1);
    }
}
