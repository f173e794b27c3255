/*
 * Wraps a caller's takeover delegate so that a failed load is retried through Manager mediation,
 * excluding each plugin that failed. After three retries the failure is passed on. Success and
 * finish callbacks are forwarded straight to the caller's delegate, with its exceptions logged
 * instead of thrown. Manager reuses this object as the delegate for each attempt, and NextAttempt
 * records which plugin is serving it.
 */
using System.Collections.Generic;

namespace Evsarix
{
	public class PendingTakeoverRequest : TakeoverDelegate
	{
		private List<string> exclusions;
		private TakeoverDelegate userDelegate;
		private TakeoverPlugin currentPlugin;
		private string zone;
		/// <summary>
		/// Starting at 3, the caller sees TakeoverLoadFailed only after the first attempt and three
		/// retries fail, unless a retry throws first.
		/// </summary>
		private int retries = 3;
		
		public PendingTakeoverRequest(TakeoverPlugin plugin, TakeoverDelegate del, string zone, List<string> exclusions)
		{
			this.exclusions = exclusions != null ? exclusions : new List<string>();
			this.currentPlugin = plugin;
			this.userDelegate = del;
			this.zone = zone;
		}
		
		/// <summary>
		/// Returns true when there is no user delegate. If the user delegate throws, the exception
		/// is logged and false is returned.
		/// </summary>
		public bool TakeoverLoadCompleted(Dictionary<string, object> info)
		{
			if (userDelegate != null)
			{
				try
				{
					return userDelegate.TakeoverLoadCompleted(info);
				} catch (System.Exception e)
				{
					Manager.LogError(e.ToString());
				}
				
				return false;
			}
			return true;
		}
		
		public void TakeoverFinished(Dictionary<string, object> info)
		{
			if (userDelegate != null)
			{
				try
				{
					userDelegate.TakeoverFinished(info);
				} catch (System.Exception e)
				{
					Manager.LogError(e.ToString());
				}
			}
		}
		
		public void NextAttempt(TakeoverPlugin plugin)
		{
			this.currentPlugin = plugin;
		}
		
		public void TakeoverLoadFailed()
		{
			if (retries > 0)
			{
				Manager.LogError("Loading of Takeover from plugin "+currentPlugin.GetType().Name+" failed. Retrying mediation...");
				--retries;
				// Excluding by lower-case type name keeps mediation from picking the same plugin
				// again; this list is the one given to the constructor when one was given.
				exclusions.Add(currentPlugin.GetType().Name.ToLower());
				try
				{
					// If starting the retry throws, the caller is told of failure at once instead
					// of waiting for more attempts.
					Manager.LoadTakeover(zone, this, exclusions);
				} catch (System.Exception e)
				{
					Manager.LogError(e.ToString());
					try
					{
						if (userDelegate != null)
						{
							userDelegate.TakeoverLoadFailed();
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
						userDelegate.TakeoverLoadFailed();
					}
				} catch (System.Exception e)
				{
					Manager.LogError(e.ToString());
				}
			}
		}
	}
}
