/*
 * In-app purchase plugin for an Amazon billing helper on Android, driven through NativeInterface's
 * JNI calls. The configuration's "items" map ties the game's item names to store SKUs. Initialize
 * sends all SKUs to the native side, PurchaseItem turns a name into its SKU, and restore turns
 * SKUs back into names. Purchases and restores start natively and are polled in Synchronize, which
 * reports once and clears the stored delegate. One purchase may be in flight at a time.
 */
using UnityEngine;
using System.Collections;
using Evsarix;
using System.Text;
using LitJson;
using System;


namespace EvsarixPlugin
{
	public class Amazoniap : Plugin, SynchronizePlugin, PurchasePlugin
	{
		/// <summary>
		/// Status codes from the native getStatus and getRestoreStatus; other values mean still
		/// working.
		/// </summary>
		private static int PURCHASE_PENDING = 1;
		private static int PURCHASE_DONE = 2;
		private static int PURCHASE_ERROR = 3;
		
		private static string ClassPath = "com/tordavex/evsarix/unity/AmazonInAppBillingInterface";
		
		private VariableProvider config = null;
		private PurchaseDelegate pendingPurchase = null;
		private PurchaseDelegate restoreDelegate = null;
		private string itemName;
		
        public bool IsPurchasingEnabled()
        {
            return true;
        }

        #region Plugin Implementation
        public void Initialize(VariableProvider data)
        {
            config = data;
			
			// SKUs are joined with ';', e.g. {"gems": "sku.gems", "vip": "sku.vip"} gives
			// "sku.gems;sku.vip"; the keys are not sent.
			StringBuilder items = new StringBuilder();
            bool first = true;

			JsonData amazonItems = (JsonData)config.Get("items");
			foreach (DictionaryEntry item in (IDictionary)amazonItems)
			{
				if (!first)
				{
					items.Append(";");
				}

				items.Append(item.Value.ToString());
				first = false;
			}

			if (Application.platform == RuntimePlatform.Android)
			{
                NativeInterface.JNICallVoid(ClassPath, "initialize", items.ToString());
			}

        }

        public void Reconfigure(VariableProvider data)
        {
            Initialize(data);
        }
        #endregion
		
		#region PurchasePlugin
		
		/// <summary>
		/// A second purchase while one is pending fails at once. Names not found in "items" are
		/// sent unchanged as the SKU.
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
				// The delegate and name are stored only on Android, so elsewhere no callback
				// follows.
				pendingPurchase = callback;
				// The game's item name, not the SKU, is kept so the callback reports what the
				// caller asked for.
				this.itemName = itemName;
			}
		}
		
		public void RestorePurchases(PurchaseDelegate del)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				NativeInterface.JNICallVoid(ClassPath, "requestEntitlements");	
			}	
			// Stored on every platform; Synchronize polls getRestoreStatus while it is set.
			restoreDelegate = del;
		}
		
		/// <summary>
		/// Reads ';'-separated SKUs and maps each back to its item name by scanning "items" for a
		/// matching value. For example, "sku.vip" yields "vip" and calls PurchaseSucceeded("vip").
		/// Unknown SKUs are logged and skipped.
		/// </summary>
		private void RestoreEntitlements()
		{
			string entitlements = NativeInterface.JNICallString(ClassPath, "getEntitlements");
			if (entitlements == string.Empty)
			{
				return;	//Nothing to restore
			}
			
			JsonData realItems = (JsonData)config.Get("items");
			string[] items = entitlements.Split(new char[]{';'});
			foreach (string item in items)
			{
				Manager.Log("Got entitlement: "+item);
				string restoreItem = null;
				foreach (DictionaryEntry itemPair in (IDictionary)realItems)
				{
					if (itemPair.Value.ToString() == item)
					{
						restoreItem = itemPair.Key.ToString();
						break;	
					}
				}
				
				if (restoreItem == null)
				{
					Manager.LogError("Got entitlement for invalid SKU: "+item);
				} else
				{
					restoreDelegate.PurchaseSucceeded(restoreItem);
				}
			}
		}
		#endregion

		#region Synchronize Plugin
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
			
			if (restoreDelegate != null)
			{
				int status = NativeInterface.JNICallInt(ClassPath, "getRestoreStatus");
                if (status == PURCHASE_ERROR)
                {
                    // A failed restore clears the delegate without calling it.
                    restoreDelegate = null;
                } else if (status == PURCHASE_DONE)
                {
					// Runs before restoreDelegate is cleared because RestoreEntitlements reports
					// through it.
					RestoreEntitlements();
					
                    restoreDelegate = null;
                }
			}
		}
		#endregion
	}
}
