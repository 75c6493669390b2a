/*
 * Equality comparer for Email: equality defers to Email.Equals, and the hash is the DJB hash of
 * Key over its full length.
 */
using System;
using System.Collections.Generic;
using Shared.Utils;

namespace Converter.Data
{
    public class EmailComparer: IEqualityComparer<Email>
    {
        public bool Equals(Email x, Email y)
        {
            return x.Equals(y);
        }
        public int GetHashCode(Email obj)
        {
            return (int)HashMethods.DJBHash(obj.Key, (uint)obj.Key.Length);
        }
    }
}
