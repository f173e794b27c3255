/*
 * Agent identity record: platform, name and version, with a nested system name and version.
 */
namespace Evsarix
{
    public class JSONAgentData
    {
        public string platform;
        public string name;
        public string ver;
        public JSONSystemData system;
    }

    public class JSONSystemData
    {
        public string name;
        public string ver;
    }
}
