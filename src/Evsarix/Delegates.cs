/*
 * Declares the delegates and callback interfaces through which plugins report outcomes back to the
 * game. A plugin action takes one of these objects and calls it once the result is known. That can
 * happen at once, as when Chartboost finds no takeover ready, or on a later pass, as Mopub does
 * from Synchronize. Server calls made through Manager.Request answer through RequestCallback,
 * which Content, Envars and Inbox implement.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Evsarix
{
    public delegate void CreditMessageReceived(int points);
    public delegate void PurchaseMessageReceived(string itemName, PurchaseStatus status);
    public delegate void TextMessageReceived(string subject, string text);
    public delegate void MessageReceived(Message message);

    public interface MessageDelegate
    {
        void ReceivedMessages(Message[] messages);
    }

    /// <summary>
    /// TakeoverLoadCompleted answers whether the takeover may be shown.
    /// </summary>
    public interface TakeoverDelegate
    {
        bool TakeoverLoadCompleted(Dictionary<string, object> info);
        void TakeoverFinished(Dictionary<string, object> info);
        void TakeoverLoadFailed();
    }

    public interface BannerAdsDelegate
    {
        void ReceivedAds();
        void FailedAds();
    }

    public interface PurchaseDelegate
    {
        void PurchaseSucceeded(string itemName);
        void PurchaseFailed(string itemName);
    }

    public interface VersionDelegate
    {
        void NoUpdateAvailable();
        void CriticalUpdateAvailable(string title, string message);
    }

    public interface ContentDelegate
    {
        /// <summary>
        /// Content passes the reply's data through unchanged, so content is null when the reply had
        /// no params.
        /// </summary>
        void ContentReceived(string contentID, JsonData content);
        void ContentFailed(string contentID);
    }

    /// <summary>
    /// data is the reply's params, or null when it has none.
    /// </summary>
    public interface RequestCallback
    {
        void RequestComplete(WWW req, JsonData data, JsonData header);
        void RequestError(WWW req);
    }

    public interface AlertDelegate
    {
        void AlertClosed(string result);
    }
}
