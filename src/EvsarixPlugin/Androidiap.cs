/*
 * In-app purchase plugin for an Android billing helper. Initialize passes the configured public
 * key to the native side, and PurchaseItem maps the item name to a SKU through the "items" config
 * and starts the purchase. Synchronize polls the native status until it reports done or error,
 * then calls the stored delegate once and clears it. Only one purchase may be pending.
 */
using UnityEngine;
using Evsarix;
using LitJson;

namespace EvsarixPlugin
{
	public class Androidiap : Plugin, SynchronizePlugin, PurchasePlugin
	{
		
		/// <summary>
		/// Left at its default of 0; done and error are 1 and 2, and any other status keeps
		/// waiting.
		/// </summary>
		private static int PURCHASE_PENDING;
		private static int PURCHASE_DONE = 1;
		private static int PURCHASE_ERROR = 2;
		
		private static string ClassPath = "com/tordavex/evsarix/unity/AndroidInAppBillingInterface";
		
		private VariableProvider config = null;
		private PurchaseDelegate pendingPurchase = null;
		private string itemName;

        #region Plugin Implementation

        public void Initialize(VariableProvider data)
        {
            config = data;
			
			if (Application.platform == RuntimePlatform.Android)
			{
                NativeInterface.JNICallVoid(ClassPath, "initialize", config.Get("publicKey").ToString());
			}
        }

        public void Reconfigure(VariableProvider data)
        {
            Initialize(data);
        }
		#endregion

		#region PurchasePlugin
		public void RestorePurchases(PurchaseDelegate del)
		{
		}
		#endregion
		#region PurchasePlugin
		
		public bool IsPurchasingEnabled()
		{
			return true;
		}

		/// <summary>
		/// Fails at once if a purchase is pending. Names missing from "items" are used unchanged as
		/// the SKU. Off Android nothing is stored, so no callback follows.
		/// </summary>
		public void PurchaseItem(string itemName, PurchaseDelegate callback)
		{
			if (pendingPurchase != null)
			{
				callback.PurchaseFailed(itemName);
				return;
			}

			string realItemName = itemName;
			JsonData realItems = (JsonData)config.Get("items");
    		if (realItems != null && realItems.HasKey(itemName))
    		{
    			realItemName = realItems[itemName].ToString();
    		}
				
			if (Application.platform == RuntimePlatform.Android)
			{
                NativeInterface.JNICallBool(ClassPath, "purchaseItem", realItemName);
				pendingPurchase = callback;
				this.itemName = itemName;
			}
		}
		#endregion
		
		#region Synchronize Plugin
		/// <summary>
		/// Asks the native side for status only while a purchase is pending; the delegate is
		/// cleared after it is told, which allows the next purchase.
		/// </summary>
		public void Synchronize(float delta)
		{
			if (pendingPurchase != null)
			{
				int status = NativeInterface.JNICallInt(ClassPath, "getStatus");
                if (status == PURCHASE_ERROR)
                {
                    pendingPurchase.PurchaseFailed(itemName);
                    pendingPurchase = null;
                } else if (status == PURCHASE_DONE)
                {
                    pendingPurchase.PurchaseSucceeded(itemName);
                    pendingPurchase = null;
                }
			}
		}
		#endregion
	}
}
