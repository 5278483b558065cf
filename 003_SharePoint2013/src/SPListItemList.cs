/*
 * Holds the ListItem objects collected by SPList.GetListItems and hands them out as new SPListItem
 * wrappers.
 */
using Microsoft.SharePoint.Client;
using SharePointCOM;
using System.Collections.Generic;

namespace SharePoint2013
{
    public class SPListItemList : ISPListItemList
    {
        List<ListItem> _list;

        public SPListItemList()
        {
            this._list = new List<ListItem>();
        }

        public ISPListItem GetByIndex(int zeroBasedIndex)
        {
            // An out-of-range index gives null here instead of an exception. With 3 items, indices
            // 0 to 2 are wrapped, and -1 or 3 return null.
            if (_list.Count > zeroBasedIndex && zeroBasedIndex >= 0)
                return new SPListItem(_list[zeroBasedIndex]);
            else
                return null;
        }

        public int GetCount()
        {
            return _list.Count;
        }

        public void AddList(ListItem f)
        {
            this._list.Add(f);
        }
    }
}
