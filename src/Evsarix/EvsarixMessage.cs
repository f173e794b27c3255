/*
 * Holds one inbox message: its id, numeric type, subject, body text, points, optional purchase id
 * and status, and a JSON payload. All fields are set only by the constructors, and the getters
 * only read them back. The shorter constructors leave message and purchaseId null and
 * purchaseStatus at its default enum value.
 */
using LitJson;
using System;

namespace Evsarix {
	public class EvsarixMessage : Message {
		private string subject;
		private string message;
		private string purchaseId;
		private string id;
		private PurchaseStatus purchaseStatus;
		private int messageType;
		private JsonData data;
		private int points;

		public EvsarixMessage(string id, int type, JsonData data, string subject, string message, int points, string purchaseId, PurchaseStatus purchaseStatus) {
			this.messageType = type;
			this.id = id;
			this.subject = subject;
			this.message = message;
			this.data = data;
			this.points = points;
			this.purchaseId = purchaseId;
			this.purchaseStatus = purchaseStatus;
		}

		public EvsarixMessage(string id, int type, JsonData data, string subject, string message, int points) {
			this.messageType = type;
			this.id = id;
			this.subject = subject;
			this.message = message;
			this.data = data;
			this.points = points;
		}

		/// <summary>
		/// Here message stays null, so GetMessage returns null for messages built this way.
		/// </summary>
		public EvsarixMessage(string id, int type, JsonData data, string subject, int points) {
			this.messageType = type;
			this.id = id;
			this.subject = subject;
			this.data = data;
			this.points = points;
		}

		/// <summary>
		/// Points are set to 0 here. Body text, purchase id and purchase status keep their
		/// defaults.
		/// </summary>
		public EvsarixMessage(string id, int type, JsonData data, string subject) {
			this.messageType = type;
			this.id = id;
			this.subject = subject;
			this.data = data;
			this.points = 0;
		}

		public PurchaseStatus GetPurchaseStatus() {
			return purchaseStatus;
		}

		public String GetPurchaseID() {
			return purchaseId;
		}

		public Int32 GetPoints() {
			return points;
		}

		public string GetID() {
			return id;
		}

		public string GetSubject() {
			return subject;
		}
		public string GetMessage() {
			return message;
		}


		/// <summary>
		/// Indexes the JSON payload by key. A key the payload does not hold is handled by LitJson's
		/// indexer, not by this class.
		/// </summary>
		public object GetValue(string name) {
			return data[name];
		}

		/// <summary>
		/// On an EvsarixMessage-typed reference this hides object.GetType and returns the numeric
		/// message type, such as MessageTypes.EVSARIX_MESSAGE_PURCHASE.
		/// </summary>
		public Int32 GetType() { 
			return messageType;
		}

	}
}
