/*
 * Device description fields: screen size, OS name and version, manufacturer and model.
 */
namespace Evsarix
{
    public class JSONDeviceData
    {
        public string screenSize;
        public string osVer;
        public string manuf;
        public string osName;
        public string model;
    }
}
