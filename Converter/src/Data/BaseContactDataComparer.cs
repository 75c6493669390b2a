/*
 * Lets hashed collections treat contact items with equal Value and DataType as duplicates; hashing
 * uses HashMethods.DJBHash over Key.
 */
using System.Collections.Generic;
using Shared.Utils;

namespace Converter.Data
{
    public class BaseContactDataComparer : IEqualityComparer<BaseContactData>
    {
        public bool Equals(BaseContactData x, BaseContactData y)
        {
            return x.Equals(y);
        }

        public int GetHashCode(BaseContactData obj)
        {
            return (int)HashMethods.DJBHash(obj.Key, (uint)obj.Key.Length);
        }
    }
}
