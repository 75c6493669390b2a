namespace Utils
{
    public static class StringUtilsExtensions
    {
        /// <summary>
        /// True for the ten digits '0' to '9' only.
        /// </summary>
        public static bool IsDigitChar(char c)
        {
            return c >= '0' && c <= '9';
        }
    }
}
