/*
 * Pairs a ListCollection with a local cache of List objects that the caller fills through AddList.
 * Index lookups, counts and IsExist read only the cache. CreateList and DeleteList queue work on
 * the collection's context. CreateList also adds the new list to the cache, so IsExist sees it
 * before any query runs.
 */
using Microsoft.SharePoint.Client;
using SharePointCOM;
using System.Collections.Generic;
using System.Linq;

namespace SharePoint2013
{
    public class SPListList : ISPListList
    {
        List<List> _list;

        public SPListList(ListCollection listColl)
        {
            this.ListCollection = listColl;
            this._list = new List<List>();
        }

        public ISPList GetByIndex(int zeroBasedIndex)
        {
            return new SPList(_list[zeroBasedIndex]);
        }

        public int GetCount()
        {
            return _list.Count;
        }

        public void AddList(List f)
        {
            this._list.Add(f);
        }

        public ListCollection ListCollection;

        /// <summary>
        /// The new generic list is queued on the collection and cached here. It reaches the server,
        /// and is loaded, only when the context next executes a query.
        /// </summary>
        public ISPList CreateList(string name)
        {
            ListCreationInformation creationInfo = new ListCreationInformation();
            creationInfo.Title = name;
            creationInfo.TemplateType = (int)ListTemplateType.GenericList;
            List createdList = this.ListCollection.Add(creationInfo);
            this.ListCollection.Context.Load(createdList);
            _list.Add(createdList);

            return new SPList(createdList);
        }

        /// <summary>
        /// The Title comparison is exact and case-sensitive. A list deleted through DeleteList
        /// stays in the cache and still counts.
        /// </summary>
        public bool IsExist(string name)
        {
            return _list.Any(list => list.Title.Equals(name));
        }
        /// <summary>
        /// Deletion is only queued through DeleteObject, so the list leaves the server when the
        /// context next executes a query.
        /// </summary>
        public void DeleteList(string name)
        {
            List list = this.ListCollection.GetByTitle(name);
            if (list != null)
                list.DeleteObject();
        }
    }
}
