/*
 * Defines the capability interfaces that a plugin can offer. A plugin class implements Plugin plus
 * one or more of them, as Flurry takes AnalyticsPlugin and SessionPlugin together. Reconfigure
 * receives a new VariableProvider, and every shown plugin simply runs Initialize again with it.
 * SynchronizePlugin and SessionPlugin do not extend Plugin, so a class that wants sync ticks or
 * session events declares them beside it, as Mopub and Analytics do.
 */
using System.Collections.Generic;

namespace Evsarix
{
    /// <summary>
    /// Every plugin is set up from its own config, and set up again when the envars change.
    /// </summary>
    public interface Plugin
    {
        void Initialize(VariableProvider data);
        void Reconfigure(VariableProvider data);
    }

    public interface MessagePlugin : Plugin
    {
        /// <summary>
        /// An implementation that answers later must call Pending on the request first and
        /// Completed when done, even after an error, as Inbox does.
        /// </summary>
        void RequestMessages(MessageRequest request);
    }

    public interface TakeoverPlugin : Plugin
    {
        void LoadTakeover(string zone, TakeoverDelegate callback);
    }

    public interface BannerAdsPlugin : Plugin
    {
        void LoadAds(BannerAdOptions options, BannerAdsDelegate del);
        void CloseAds();
    }

    public interface PurchasePlugin : Plugin
    {
        bool IsPurchasingEnabled();
        void PurchaseItem(string itemName, PurchaseDelegate callback);
        void RestorePurchases(PurchaseDelegate del);
    }

    public interface VersionPlugin : Plugin
    {
        void CheckVersion(VersionDelegate callback);
    }

    public interface AnalyticsPlugin : Plugin
    {
        void LogEvent(string name, Dictionary<string, object> parameters);
        void LogStartEvent(string name, Dictionary<string, object> parameters);
        void LogEndEvent(string name, Dictionary<string, object> parameters);
    }

    public interface EnvarsPlugin : Plugin
    {
        void GetEnvars();
    }

    public interface OfferWallPlugin : Plugin
    {
        void ShowOfferWall(TakeoverDelegate del);
        int GetOfferCount();
    }

    public interface MoreAppsPlugin : Plugin
    {
        /// <summary>
        /// Moreapps answers true only when its url setting was present.
        /// </summary>
        bool IsEnabled();
        void ShowMoreApps(TakeoverDelegate del);
    }

    public interface ContentPlugin : Plugin
    {
        void RetrieveContent(string contentID, ContentDelegate del);
    }

    /// <summary>
    /// Called from Manager.Synchronize with the seconds since the last sync pass.
    /// </summary>
    public interface SynchronizePlugin
    {
        void Synchronize(float delta);
    }

    public interface SessionPlugin
    {
        void BeginSession();
        void EndSession();
    }
}
