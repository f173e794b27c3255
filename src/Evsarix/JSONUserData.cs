/*
 * User identity fields: device ID, install ID and MAC address.
 */
namespace Evsarix
{
    public class JSONUserData
    {
        public string deviceId;
        public string installId;
        public string mac;
    }
}
