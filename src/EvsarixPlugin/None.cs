/*
 * Stands in as a banner and takeover plugin that does nothing: setup and closing are empty, banner
 * loads report success at once, and takeovers complete with an empty provider map.
 */
using System.Collections.Generic;
using Evsarix;

namespace EvsarixPlugin
{
	public class None : BannerAdsPlugin, TakeoverPlugin
	{
		
		public void Initialize( VariableProvider data )
		{
		}
		
		public void Reconfigure( VariableProvider data )
		{
		}
		
		public void LoadTakeover( string zone, TakeoverDelegate callback )
		{
			Dictionary<string, object> providers = new Dictionary<string, object>();
			// Finishes the takeover immediately only if the callback accepts the completed load.
			if( callback.TakeoverLoadCompleted( providers ) )
			{
				callback.TakeoverFinished( providers );
			}
		}
		
		public void LoadAds( BannerAdOptions options, BannerAdsDelegate del)
		{
			del.ReceivedAds();
		}
		
		public void CloseAds()
		{
		}
	}
}
