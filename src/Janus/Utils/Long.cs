namespace Janus.Utils
{
    /// <summary>
    /// Null input, or text that is not a whole number, gives null.
    /// </summary>
    class Long
    {
        public static long? ParseOrNull(string value)
        {
            long result;
            return long.TryParse(value, out result) ? result : (long?)null;
        }
    }
}
