/*
 * Receives a batch of messages and raises the static onMessageReceived event once for each
 * message. When no handler is subscribed, the messages are only logged as a batch and dropped.
 */
using LitJson;

namespace Evsarix {
	public class MessageImpl : MessageDelegate {

		public delegate void MessagesBridgeToJs(Message message);

		public static event MessagesBridgeToJs onMessageReceived;

		// empty constructor
		public MessageImpl() {
		}

		public void ReceivedMessages(Message[] messages) {
			Manager.Log("Got messages...");
			foreach (var message in messages) {

				// send to message received delegate here...
				if(MessageImpl.onMessageReceived != null){
					MessageImpl.onMessageReceived(message);
				}
			}

		}


	}
}
