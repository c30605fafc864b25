/*
 * A list of table key items that compares to another such list by the first item in each list that
 * is flagged IsKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public class ParameterTableKeyItemList : List<IParameterTableKeyItem>, IComparable
    {
        /// <summary>
        /// Throws ArgumentException when obj is null or is not a ParameterTableKeyItemList. Two
        /// lists without a key item compare equal, and a list without one sorts before a list that
        /// has one. Otherwise the two key items' own CompareTo decides. Only the first IsKey item
        /// in each list counts, so any later key item is ignored.
        /// </summary>
        public int CompareTo(object obj)
        {
            ParameterTableKeyItemList compareList = obj as ParameterTableKeyItemList;
            if (compareList == null)
                throw new System.ArgumentException("Not Type ParameterTableKeyItemList");
            IParameterTableKeyItem key = this.FirstOrDefault(p => p.IsKey );
            IParameterTableKeyItem compKey = compareList.FirstOrDefault(p => p.IsKey);
            if (key == null && compKey == null)
                return 0;
            if (key == null)
                return -1;
            if (compKey == null)
                return 1;
            return key.CompareTo(compKey);

        }
    }
}
