// Stands in for the hidden-string accessor the rules call: each method returns the id's decimal text, no table, no decoding.
using System.Globalization;

namespace DradeRen
{
    public static class Module
    {
        public static T t<T>(int id)
        {
            return (T)(object)id.ToString(CultureInfo.InvariantCulture);
        }

        public static T u<T>(int id)
        {
            return (T)(object)id.ToString(CultureInfo.InvariantCulture);
        }

        public static T v<T>(int id)
        {
            return (T)(object)id.ToString(CultureInfo.InvariantCulture);
        }

        public static T w<T>(int id)
        {
            return (T)(object)id.ToString(CultureInfo.InvariantCulture);
        }

        public static T x<T>(int id)
        {
            return (T)(object)id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
