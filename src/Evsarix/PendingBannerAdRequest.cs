/*
 * Wraps a caller's banner-ad delegate so that a failed load is retried through Manager mediation
 * with the failing plugin excluded. After three retries the caller is told of failure. Manager
 * passes this object as the delegate for each attempt, and NextAttempt records which plugin is
 * serving it so a failure can exclude that plugin.
 */
using System.Collections.Generic;

namespace Evsarix
{
	public class PendingBannerAdRequest : BannerAdsDelegate
	{
		private List<string> exclusions;
		private BannerAdsDelegate userDelegate;
		private BannerAdsPlugin currentPlugin;
		private BannerAdOptions options;
		private string zone;
		/// <summary>
		/// Counts down on each failure. Starting at 3, the caller sees FailedAds only after the
		/// first attempt and three retries all fail, unless a retry throws first.
		/// </summary>
		private int retries = 3;
		
		public PendingBannerAdRequest(BannerAdsPlugin plugin, BannerAdOptions options, BannerAdsDelegate del, string zone, List<string> exclusions)
		{
			this.exclusions = exclusions != null ? exclusions : new List<string>();
			this.options = options;
			this.currentPlugin = plugin;
			this.userDelegate = del;
			this.zone = zone;
		}
		
		public void NextAttempt(BannerAdsPlugin plugin)
		{
			this.currentPlugin = plugin;
		}
		
		public void ReceivedAds()
		{
			try
			{
				if (userDelegate != null)
				{
					userDelegate.ReceivedAds();
				}
			} catch (System.Exception e)
			{
				Manager.LogError(e.ToString());
			}
		}
		
		public void FailedAds()
		{
			if (retries > 0)
			{
				Manager.LogError("Loading of Banner Ads from plugin "+currentPlugin.GetType().Name+" failed. Retrying mediation...");
				--retries;
				// The plugin's lower-case type name is added to the list given to the constructor
				// when one was given, so that caller's list grows too.
				exclusions.Add(currentPlugin.GetType().Name.ToLower());
				try
				{
					// This request is passed as the delegate again so the next plugin's result
					// comes back here; if the call throws, the caller is told of failure at once.
					Manager.LoadBannerAds(zone, options, this, exclusions);
				} catch (System.Exception e)
				{
					Manager.LogError(e.ToString());
					try
					{
						if (userDelegate != null)
						{
							userDelegate.FailedAds();
						}
					} catch (System.Exception ie)
					{
						Manager.LogError(ie.ToString());
					}
				}
			} else
			{
				try
				{
					if (userDelegate != null)
					{
						userDelegate.FailedAds();
					}
				} catch (System.Exception e)
				{
					Manager.LogError(e.ToString());
				}
			}
		}
	}
}
