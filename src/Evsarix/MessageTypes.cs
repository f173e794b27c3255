/*
 * Message type bit flags, plus options for choosing which message types to fetch.
 */
namespace Evsarix
{
    public static class MessageTypes
    {
        /// <summary>
        /// Values are distinct bits, so types combine with bitwise OR; ALL is -1, with every bit
        /// set, so it matches any flag.
        /// </summary>
        public static int EVSARIX_MESSAGE_CREDIT = 1;
        public static int EVSARIX_MESSAGE_TEXT = 2;
        public static int EVSARIX_MESSAGE_PURCHASE = 4;
        public static int EVSARIX_MESSAGE_ALL = -1;
    }

    public class GetMessageOptions
    {
        //  default get all messages...
        public int types = MessageTypes.EVSARIX_MESSAGE_ALL;
        public int maxCount = -1;

        /// <summary>
        /// types is a bit mask built from the MessageTypes values.
        /// </summary>
        public GetMessageOptions(int types)
        {
            this.types = types;
        }

        public GetMessageOptions()
        {
        }
    }
}
