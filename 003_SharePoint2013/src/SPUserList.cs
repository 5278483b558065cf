/*
 * Holds User objects, such as the members loaded by SPGroup.GetChilds, and returns each as a new
 * SPUser. GetByIndex throws for an index outside 0 to count minus one.
 */
using Microsoft.SharePoint.Client;
using SharePointCOM;
using System.Collections.Generic;

namespace SharePoint2013
{
    public class SPUserList : ISPUserList
    {
        List<User> _list;

        public SPUserList()
        {
            this._list = new List<User>();
        }

        public void AddUser(User user)
        {
            this._list.Add(user);
        }

        public ISPUser GetByIndex(int zeroBasedIndex)
        {
            return new SPUser(_list[zeroBasedIndex]);
        }

        public int GetCount()
        {
            return _list.Count;
        }
    }
}
