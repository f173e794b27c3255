using LitJson;

namespace Evsarix
{
    /// <summary>
    /// GetType hides object.GetType and gives the MessageTypes flags of the message.
    /// </summary>
    public interface Message
    {
        string GetID();
        int GetType();
        int GetPoints();
        string GetPurchaseID();
        PurchaseStatus GetPurchaseStatus();
        string GetSubject();
        string GetMessage();
    }

    /// <summary>
    /// Collects the messages of one request; a plugin that answers later marks itself pending and
    /// completes when it is done.
    /// </summary>
    public interface MessageRequest
    {
        void Append(Message message);
        void Pending(MessagePlugin plugin);
        void Completed(MessagePlugin plugin);
        GetMessageOptions GetOptions();
    }

    /// <summary>
    /// Update replaces the whole document and answers whether it changed.
    /// </summary>
    public interface VariableProvider
    {
        object Get(string name);
        bool Update(JsonData data);
    }
}
