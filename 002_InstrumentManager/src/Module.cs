// Stand-in for the hidden-string accessor: each call returns the id's decimal text, with no table and
// no decoding, so a folder, file, table or message named by a hidden string is named by that text.
using System.Globalization;

namespace InstrumentManager
{
    public static class Module
    {
        private static T Text<T>(int id) => (T)(object)id.ToString(CultureInfo.InvariantCulture);

        public static T rb<T>(int id) => Text<T>(id);
        public static T rc<T>(int id) => Text<T>(id);
        public static T rf<T>(int id) => Text<T>(id);
        public static T rfi<T>(int id) => Text<T>(id);
        public static T rg<T>(int id) => Text<T>(id);
        public static T rh<T>(int id) => Text<T>(id);
        public static T ri<T>(int id) => Text<T>(id);
        public static T rj<T>(int id) => Text<T>(id);
        public static T rk<T>(int id) => Text<T>(id);
        public static T rl<T>(int id) => Text<T>(id);
        public static T rm<T>(int id) => Text<T>(id);
        public static T rn<T>(int id) => Text<T>(id);
        public static T rp<T>(int id) => Text<T>(id);
        public static T rr<T>(int id) => Text<T>(id);
        public static T rs<T>(int id) => Text<T>(id);
        public static T rt<T>(int id) => Text<T>(id);
        public static T ps<T>(int id) => Text<T>(id);
    }
}
