/*
 * Compares OrgMember trees deeply through EqualsEx and hashes their normalised Key with DJBHash,
 * so records that compare equal hash alike.
 */
using System;
using System.Collections.Generic;

namespace Converter.Data
{
    public class OrgMemberComparer : IEqualityComparer<OrgMember>
    {
        public bool Equals(OrgMember x, OrgMember y)
        {
            return x.EqualsEx(y);
        }

        public int GetHashCode(OrgMember obj)
        {
            return (int)Shared.Utils.HashMethods.DJBHash(obj.Key,(uint) obj.Key.Length);
        }
    }
}
