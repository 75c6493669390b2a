/*
 * Gives derived argument classes one helper: a string that parses as an int comes back boxed as
 * that int, otherwise unchanged.
 */
using System;

namespace Converter.ExcelConvert
{
    public abstract class BaseArgument : Shared.Base.BasePropertyChanged
    {
        #region Methods
        protected object getConvertedValue(string s)
        {
            if (s == null)
                return s;

            int val = 0;
            if (int.TryParse(s, out val))
                return val;
            return s;
        }

        #endregion

    }
}
