using LitJson;
using Evsarix;

namespace EvsarixPlugin
{
	public class Samsungiap : Plugin, SynchronizePlugin, PurchasePlugin
	{
		private const string ClassPath = "com/tordavex/evsarix/unity/SamsungInAppBillingInterface";
		
		private static int PURCHASE_DONE = 1;
		private static int PURCHASE_ERROR = 2;
		private static int PURCHASE_PENDING = 0;
		
		private VariableProvider config;
		
		private PurchaseDelegate pendingPurchase;
		private string itemName;
		
		public bool IsPurchasingEnabled()
		{
			return true;
		}
		
		public void Initialize( VariableProvider data )
		{
			config = data;
			
			#if UNITY_ANDROID
			if( UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android )
			{
				bool test = config.Get("test") != null ?
					((JsonData)config.Get("test")).ToBoolean() : false;
				NativeInterface.JNICallVoid(
					Samsungiap.ClassPath,
					"initialize",
					new object[]{ config.Get("groupId").ToString(), test }
				);
			}
			#endif
		}
		
		public void Reconfigure( VariableProvider data )
		{
			this.Initialize( data );
		}
		
		public void PurchaseItem( string itemName, PurchaseDelegate callback)
		{
			if( this.pendingPurchase != null )
			{
				callback.PurchaseFailed( itemName );
				return;
			}
			
			string itemLookup = itemName;
			JsonData items = (JsonData)config.Get("items");
			if( items != null && items.HasKey(itemName))
			{
				itemLookup = items[itemName].ToString();
			}
			
			#if UNITY_ANDROID
			if( UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android )
			{
				NativeInterface.JNICallBool(
					Samsungiap.ClassPath,
					"purchaseItem",
					new object[]{ itemLookup }
				);
				
				pendingPurchase = callback;
				this.itemName = itemName;
			}
			#endif
		}
		
		public void RestorePurchases( PurchaseDelegate del )
		{
			//Not supported
		}
		
		public void Synchronize( float delta )
		{
			if( this.pendingPurchase != null )
			{
				int state = NativeInterface.JNICallInt(
					Samsungiap.ClassPath,
					"getStatus",
					new object[]{ }
				);
				
				if( state == PURCHASE_ERROR )
				{
					this.pendingPurchase.PurchaseFailed( itemName );
					this.pendingPurchase = null;
				}
				else if( state == PURCHASE_DONE )
				{
					this.pendingPurchase.PurchaseSucceeded( itemName );
					this.pendingPurchase = null;
				}
			}
		}
	}
}
