namespace Utils
{
    /// <summary>
    /// Output forms of Date.ToString(DateFormatOutput).
    /// </summary>
    public enum DateFormatOutput
    {
        /// <summary>yyyyMMdd</summary>
        ISODate,
        /// <summary>yyyyMMddHHmm</summary>
        ISODateTime
    }
}
