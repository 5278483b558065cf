/*
 * Collects client-object-model groups in order and hands them out by index as SPGroup wrappers,
 * for the group enumeration in SPConnector.GetGroupCollection.
 */
using System.Collections.Generic;
using SharePointCOM;
using Microsoft.SharePoint.Client;

namespace SharePoint2013
{
    public class SPGroupList : ISPGroupList
    {
        List<Microsoft.SharePoint.Client.Group> _list;

        public SPGroupList()
        {
            _list = new List<Microsoft.SharePoint.Client.Group>();
        }

        public void AddGroup(Microsoft.SharePoint.Client.Group group)
        {
            _list.Add(group);
        }

        public ISPGroup GetByIndex(int zeroBasedIndex)
        {
            // A new wrapper is made on each call, and an index outside 0..Count-1 throws from the
            // List indexer.
            return new SPGroup(_list[zeroBasedIndex]);
        }

        public int GetCount()
        {
            return _list.Count;
        }
    }
}
