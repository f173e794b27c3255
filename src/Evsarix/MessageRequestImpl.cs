/*
 * Collects messages for one GetMessages call while message plugins run. Plugins register with
 * Pending, add results with Append and report with Completed. When the last registered plugin
 * completes, the manager is told and every collected message goes to InitializeInfo.submitMessage.
 */
using LitJson;
using System;
using System.Collections.Generic;

namespace Evsarix {
	public class MessageRequestImpl : MessageRequest {
		private InitializeInfo initInfo;
		private GetMessageOptions options;
		private List<Message> inbox = new List<Message>();
		private List<MessagePlugin> pendingPlugins = new List<MessagePlugin>();

		public MessageRequestImpl(GetMessageOptions options, InitializeInfo initInfo) {
			this.options = options;
			this.initInfo = initInfo;
		}

		public void Append(Message message) {
			inbox.Add(message);
		}

		public void Pending(MessagePlugin plugin) {
			// A plugin is registered once, so calling Pending twice still needs only one
			// Completed.
			if (pendingPlugins.IndexOf (plugin) < 0) {
				pendingPlugins.Add (plugin);
			}
		}

		public void Completed(MessagePlugin plugin) {
			// Nothing happens when the plugin was never registered or has already completed,
			// because Remove then returns false. Delivery fires only on the removal that empties
			// the list.
			if (pendingPlugins.Remove (plugin) && pendingPlugins.Count == 0) {
				Manager.Log ("Message request has completed.");
				Manager.MessageRequestCompleted(this);
				CallDelegate();
			}
		}

		public bool IsCompleted() {
			return pendingPlugins.Count == 0;
		}

		public void CallDelegate() {
			foreach (var message in inbox) {
				initInfo.submitMessage(message);
			}
		}

		public GetMessageOptions GetOptions() {
			return options;
		}
	}
}
