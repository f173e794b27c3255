/*
 * An app record carrying a version, with Android and iPhone subclasses adding a package name or a
 * bundle ID.
 */
namespace Evsarix
{
    public class JSONAppData
    {
        public string ver;
        public JSONAppData()
        {
        }
    }

    public class AndroidAppData : JSONAppData
    {
        public string packageName;
    }

    public class IPhoneAppData : JSONAppData
    {
        public string bundleId;
    }
}
