/*
 * Logs takeover outcomes for the host and raises the static onFeaturedAppClosed event. A finished
 * takeover and a failed load both raise that same event, so subscribers cannot tell them apart.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Evsarix {
	public class TakeoverImpl : TakeoverDelegate {

		public delegate void TakeoverFinishedBridgeToJs();
		public static event TakeoverFinishedBridgeToJs onFeaturedAppClosed;


		// empty constructor
		public TakeoverImpl() {

		}

		/// <summary>
		/// Always returns true to its caller, and only logs.
		/// </summary>
		public bool TakeoverLoadCompleted(Dictionary<string, object> info) {
			Manager.Log ("TakeoverImpl: TAKE OVER LOAD COMPLETED");
			return true;
		}

		public void TakeoverFinished (Dictionary<string,object> info) {
			Manager.Log ("TakeoverImpl: TAKE OVER FINISHED");
			featuredAppClosed ();
		}

		public void TakeoverLoadFailed () {
			Manager.Log ("TakeoverImpl: TAKE OVER LOAD FAILED");
			featuredAppClosed ();
		}


		public void featuredAppClosed(){
			// With no subscribers the close is silently dropped.
			if(TakeoverImpl.onFeaturedAppClosed != null){
				TakeoverImpl.onFeaturedAppClosed();
			} 
		}
	}
}
