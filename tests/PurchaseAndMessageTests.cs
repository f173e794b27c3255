/*
 * Checks how messages and purchases reach the game. Server messages and device point balances are
 * gathered into one request and broadcast as events. A message request waits on every plugin still
 * pending. Purchases and restores go through the configured store plugin and report back through
 * Events. Replies are primed through Data, Plugins and Answer before Start, then RunUntil or
 * Frames runs the frame loop until the expected events appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evsarix;
using LitJson;
using Xunit;

public class PurchaseAndMessageTests : Harness
{
    const string Play = NI + "AndroidInAppBillingInterface.", Amazon = NI + "AmazonInAppBillingInterface.";
    const string W3i = "com/outblaze/evsarix/unity/W3iInterface.";

    [Fact] // Job 5
    public void GetMessagesGathersServerAndDevicePointsAndBroadcastsThem()
    {
        Data["messages"] = J("[{'id':'W','type':1,'subject':'Hi','message':'coins','points':100,'data':{}},"
            + "{'id':'N','type':2,'subject':'News','message':'level','points':0,'data':{}}]");
        Plugins["adcolony"] = J("{'appId':'ac','zones':{}}");
        Plugins["w3i"] = J("{'advertiserId':'adv','appId':'w'}");
        Plugins["tapjoy"] = J("{'appId':'tj','appSecret':'s'}");
        // Adcolony's balance comes from getPoints; w3i and tapjoy each get a status reply of 2
        // alongside their queryPoints value.
        Answer(NI + "AdcolonyInterface.getPoints", 5);
        Answer(W3i + "getPointStatus", 2);
        Answer(W3i + "queryPoints", 3);
        Answer(NI + "TapjoyInterface.getPointsStatus", 2);
        Answer(NI + "TapjoyInterface.queryPoints", 7);
        Start();
        Manager.GetMessages();
        // Start has already asked for messages, so this second request is only logged as ignored.
        Assert.True(Has("Request for messages will be ignored"));
        // Two server messages plus one credit per plugin balance (5, 3, 7) make five.
        RunUntil(() => Events.Messages.Count == 5);
        // The ordinal sort makes the check independent of the order in which plugins finish; the
        // generic message: events are filtered out.
        Assert.Equal(new[] { "credit:100", "credit:3", "credit:5", "credit:7", "text:News|level" },
            Events.Got.Where(g => !g.StartsWith("message:")).OrderBy(g => g, StringComparer.Ordinal));
        // The adcolony balance is reset on the device exactly once.
        Assert.Single(Calls(NI + "AdcolonyInterface.resetPoints"));
    }

    [Fact]
    public void MessageRaisesOnlyItsFirstTypedEventThenTheGenericOne()
    {
        Data["messages"] = J("[{'id':'A','type':5,'subject':'s','message':'m','points':10,'data':{}},"
            + "{'id':'B','type':6,'subject':'s','message':'m','points':0,'data':{}},"
            + "{'id':'C','type':2,'subject':'Hi','message':'there','points':0,'data':{}},"
            + "{'id':'D','type':8,'subject':'s','message':'m','points':0,'data':{}}]");
        Start();
        RunUntil(() => Events.Got.Contains("message:D"));
        // Traced: A (type 5, 10 points) gives credit:10 only, B (type 6) gives bought with an
        // empty item, C (type 2) gives text, and D (type 8) gives no typed event; each is then
        // followed by its generic message event, in server order.
        Assert.Equal(new[] { "credit:10", "message:A", "bought:", "message:B", "text:Hi|there", "message:C", "message:D" }, Events.Got);
    }

    [Fact]
    public void MessageRequestCompletesOnceWhenItsLastPendingPluginCompletes()
    {
        var info = new InitializeInfo();
        var got = new List<string>();
        info.onMessageReceived += m => got.Add(m.GetID());
        // Built directly without Start, so only Pending, Append and Completed drive it.
        var request = new MessageRequestImpl(new GetMessageOptions(), info);
        var a = new EvsarixPlugin.Inbox();
        var b = new EvsarixPlugin.W3i();
        request.Pending(a);
        // a is marked pending twice and later completed twice; either way the request must still
        // wait for b.
        request.Pending(a);
        request.Pending(b);
        request.Append(new EvsarixMessage("X", 2, new JsonData(), "s"));
        request.Completed(a);
        request.Completed(a);
        Assert.Empty(got);
        // When the last pending plugin completes, the appended message is delivered once; the
        // repeated Completed(b) does not deliver it again.
        request.Completed(b);
        request.Completed(b);
        Assert.Equal(new[] { "X" }, got);
    }

    [Fact] // Job 19
    public void MessageBridgeRaisesOnMessageReceivedOnceAMessage()
    {
        var got = new List<string>();
        // onMessageReceived is static, so the handler is attached to the type rather than to the
        // instance created below.
        MessageImpl.onMessageReceived += m => got.Add(m.GetID());
        // ReceivedMessages raises the event once per message, in array order.
        new MessageImpl().ReceivedMessages(new Message[] { new EvsarixMessage("a", 1, new JsonData(), "s"), new EvsarixMessage("b", 2, new JsonData(), "s") });
        Assert.Equal(new[] { "a", "b" }, got);
    }

    [Fact] // Job 6
    public void PurchaseItemBuysTheMappedSkuAndBroadcastsTheSuccess()
    {
        Plugins["androidiap"] = J("{'publicKey':'pk','items':{'coins':'sku.coins'}}");
        Start();
        // Start initializes the store with the configured publicKey.
        Assert.Equal(new object[] { "pk" }, Calls(Play + "initialize").Single().Args);
        Assert.True(Manager.IsPurchasingEnabled());
        Manager.PurchaseItem("coins");
        // The item name coins is translated to its sku through the items map.
        Assert.Equal(new object[] { "sku.coins" }, Calls(Play + "purchaseItem").Single().Args);
        Frames(30);
        Assert.Empty(Events.Got); // the store answers unpaid until told otherwise
        // Status 1 marks the purchase as paid, which yields bought:coins.
        Answer(Play + "getStatus", 1);
        RunUntil(() => Events.Got.Contains("bought:coins"));
    }

    [Fact] // Mend: "Purchase Failed"
    public void FailedPurchaseMessageHasSubjectPurchaseFailed()
    {
        Plugins["androidiap"] = J("{'publicKey':'pk','items':{}}");
        Start();
        Manager.PurchaseItem("coins");
        // Status 2 marks the purchase as failed.
        Answer(Play + "getStatus", 2);
        RunUntil(() => Events.Got.Contains("failed:coins"));
        // The failure also produces a message with the ID PURCHASE:<item>.
        Assert.Equal("Purchase Failed", Events.Messages.Single(m => m.GetID() == "PURCHASE:coins").GetSubject());
    }

    [Fact]
    public void PurchaseWithNoPurchasePluginFailsAtOnce()
    {
        Start();
        // With no store plugin configured, purchasing is disabled and PurchaseItem fails
        // synchronously: no frames run before the check.
        Assert.False(Manager.IsPurchasingEnabled());
        Manager.PurchaseItem("coins");
        Assert.Equal(new[] { "failed:coins", "message:PURCHASE:coins" }, Events.Got);
    }

    [Fact]
    public void RestorePurchasesReportsTheItemsOfKnownSkusOnly()
    {
        Plugins["amazoniap"] = J("{'items':{'gold':'sku.gold','gem':'sku.gem'}}");
        Start();
        // The store is initialized with every configured sku, joined by ';' in config order.
        Assert.Equal(new object[] { "sku.gold;sku.gem" }, Calls(Amazon + "initialize").Single().Args);
        Manager.RestorePurchases();
        Assert.Single(Calls(Amazon + "requestEntitlements"));
        Answer(Amazon + "getRestoreStatus", 2);
        // Entitlements arrive as a ';'-joined sku list; sku.bad matches no configured item.
        Answer(Amazon + "getEntitlements", "sku.gem;sku.bad");
        RunUntil(() => Events.Got.Contains("bought:gem"));
        // Thirty more frames confirm that gem is reported only once and that sku.bad produces no
        // event.
        Frames(30);
        Assert.Equal(new[] { "bought:gem", "message:PURCHASE:gem" }, Events.Got);
        Assert.True(Has("Got entitlement for invalid SKU: sku.bad"));
    }
}
