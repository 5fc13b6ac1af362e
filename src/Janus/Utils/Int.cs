/*
 * Parses a string as a long through Long.ParseOrNull, then returns it as an int, or null.
 */
namespace Janus.Utils
{
    class Int
    {
        public static int? ParseOrNull(string value)
        {
            long? value_long = Long.ParseOrNull(value);
            return value_long == null ? (int?)null : (int)value_long;
        }
    }
}
