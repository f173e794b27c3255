/*
 * Locale fields for the device's language and country.
 */
namespace Evsarix
{
    public class JSONLocaleData
    {
        public string lang;
        public string country;
    }
}
