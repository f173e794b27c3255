/*
 * Holds start-up settings for the SDK and routes each incoming message to subscriber events.
 * submitMessage reads the message's type bits, raises at most one typed event (credit, purchase or
 * text), and then always raises the general message event with the whole message. Each raise goes
 * through a private helper that skips the call when no handler is attached and catches any
 * exception a handler throws, logging it through Manager.LogError so one failing subscriber does
 * not stop the rest of the dispatch.
 */
using System;
using UnityEngine;

namespace Evsarix
{
    public class InitializeInfo
    {
        public bool adsEnabled = true;
        public String bundleId;
        public String appVersion;
        public String appKey;
        public float messagePollRate = 30;
        public bool debug;

        public event CreditMessageReceived onCreditReceived;
        public event PurchaseMessageReceived onPurchaseReceived;
        public event TextMessageReceived onTextMessageReceived;
        public event MessageReceived onMessageReceived;

        void invokeCreditsReceived(int points)
        {
            Debug.Log("Invoke Credits Recieved:" + points);

            try
            {
                if (onCreditReceived != null)
                {
                    onCreditReceived(points);
                }
            }
            catch (Exception e)
            {
                Manager.LogError(e.ToString());
            }
        }

        void invokeTextMessageReceived(string subject, string text)
        {
            try
            {
                if (onTextMessageReceived != null)
                {
                    onTextMessageReceived(subject, text);
                }
            }
            catch (Exception e)
            {
                Manager.LogError(e.ToString());
            }
        }

        void invokePurchaseReceived(String purchaseId, PurchaseStatus status)
        {
            try
            {
                if (onPurchaseReceived != null)
                {
                    onPurchaseReceived(purchaseId, status);
                }
            }
            catch (Exception e)
            {
                Manager.LogError(e.ToString());
            }
        }

        void invokeMessageReceived(Message message)
        {
            try
            {
                if (onMessageReceived != null)
                {
                    onMessageReceived(message);
                }
            }
            catch (Exception e)
            {
                Manager.LogError(e.ToString());
            }
        }

        /// <summary>
        /// The checks run in the order credit, purchase, text, so only the first matching bit
        /// raises a typed event: a type of 5 (credit 1 plus purchase 4) raises only the credit
        /// event, and EVSARIX_MESSAGE_ALL (-1) also lands on credit. A type with none of these bits
        /// raises no typed event.
        /// </summary>
        public void submitMessage(Message msg)
        {
            Debug.Log("GOT A MESSAGE: " + msg.GetID() + ", " + msg.GetType());

            if ((msg.GetType() & MessageTypes.EVSARIX_MESSAGE_CREDIT) != 0)
            {
                Debug.Log("GOT A MESSAGE (POINTS): " + msg.GetPoints());
                invokeCreditsReceived(msg.GetPoints());
            }
            else if ((msg.GetType() & MessageTypes.EVSARIX_MESSAGE_PURCHASE) != 0)
            {
                invokePurchaseReceived(msg.GetPurchaseID(), msg.GetPurchaseStatus());
            }
            else if ((msg.GetType() & MessageTypes.EVSARIX_MESSAGE_TEXT) != 0)
            {
                invokeTextMessageReceived(msg.GetSubject(), msg.GetMessage());
            }

            // Runs for every message, after any typed event.
            invokeMessageReceived(msg);
        }
    }
}
