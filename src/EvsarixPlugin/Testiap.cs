/*
 * Simulates in-app purchases from config: PurchaseItem checks the name against the "items" table
 * and stores one pending callback, and the next Synchronize call resolves it as failed or
 * succeeded according to the "fail" flag. RestorePurchases reports every name in "restoreItems" as
 * succeeded.
 */
using LitJson;
using Evsarix;

namespace EvsarixPlugin
{
	public class Testiap : Plugin, SynchronizePlugin, PurchasePlugin
	{
		private VariableProvider config;
		
		private PurchaseDelegate pendingPurchase;
		private string itemName;
		
		private bool alwaysFail;
		
		public void Initialize( VariableProvider data )
		{
			// When "fail" is absent the previous alwaysFail value is kept, so reconfiguring
			// without the key does not reset it.
			if( data.Get("fail") != null )
			{
				alwaysFail = ( (JsonData)data.Get("fail") ).ToBoolean();
			}
			this.config = data;
		}
		
		public void Reconfigure( VariableProvider data )
		{
			this.Initialize( data);
		}
		
		public bool IsPurchasingEnabled()
		{
			return true;
		}
		
		public void PurchaseItem( string itemName, PurchaseDelegate callback)
		{
			// Only one purchase may be pending; a second request fails at once and leaves the
			// pending one untouched.
			if( this.pendingPurchase != null )
			{
				Manager.LogError("Failing purchase for item "+ itemName + " because another purchase is pending.");
				callback.PurchaseFailed( itemName );
				return;
			}
			Manager.Log("Purchasing item "+ itemName );
			JsonData items = (JsonData)config.Get("items");
			if( items == null )
			{
				Manager.LogError("Item table not defined in config");
				callback.PurchaseFailed( itemName );
				return;
			}
			if( !items.HasKey( itemName ) )
			{
				Manager.LogError("Item does not exist in envars: "+ itemName );
				callback.PurchaseFailed( itemName );
				return;
			}
			
			this.pendingPurchase = callback;
			this.itemName = itemName;
		}
		
		public void RestorePurchases( PurchaseDelegate del )
		{
			JsonData items = (JsonData)config.Get("restoreItems");
			if( items == null )
			{
				Manager.LogError("restoreItem list not defined in config");
				del.PurchaseFailed( itemName );
				return;
			}
			
			// Each restoreItems entry is reported as a success in list order; an empty list
			// reports nothing.
			for( int i = 0; i < items.Count; ++i )
			{
				del.PurchaseSucceeded( items[i].ToString() );
			}
		}
		
		public void Synchronize( float delta )
		{
			if( this.pendingPurchase != null )
			{
				if( alwaysFail )
				{
					Manager.Log("Purchasing for item "+ itemName + " failed.");
					this.pendingPurchase.PurchaseFailed( itemName );
				}
				else
				{
					Manager.Log("Purchasing for item "+ itemName + " completed.");
					this.pendingPurchase.PurchaseSucceeded( itemName );
				}
				// Clearing the pending callback ensures each purchase gets exactly one result and
				// lets the next PurchaseItem proceed.
				this.pendingPurchase = null;
				this.itemName = null;
			}
		}
	}
}
