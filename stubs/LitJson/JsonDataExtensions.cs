// Stand-in: the four JsonData members that the scripts call and the served LitJson 0.19.0 lacks,
// written here as extension methods. Not part of LitJson itself.
using System.Collections.Generic;

namespace LitJson
{
    public static class JsonDataExtensions
    {
        /// <summary>
        /// False on anything that is not an object, so an empty JsonData is left untouched.
        /// </summary>
        public static bool HasKey(this JsonData data, string key)
        {
            return data.IsObject && data.ContainsKey(key);
        }

        public static float ToFloat(this JsonData data)
        {
            if (data.IsInt)
                return (int)data;
            if (data.IsLong)
                return (long)data;
            return (float)(double)data;
        }

        public static bool ToBoolean(this JsonData data)
        {
            return (bool)data;
        }

        /// <summary>
        /// An object's keys, in order.
        /// </summary>
        public static IList<string> GetKeys(this JsonData data)
        {
            return new List<string>(data.Keys);
        }
    }
}
