/*
 * Wraps a client User behind ISPUser. The getters read its loaded properties, and GetChilds lists
 * the groups the user belongs to.
 */
using Microsoft.SharePoint.Client;
using SharePointCOM;

namespace SharePoint2013
{
    public class SPUser : ISPUser
    {
        User _user;
        SPGroupList _childs;

        public SPUser()
        { }

        public SPUser(User user)
        {
            _user = user;
        }

        public int GetID()
        {
            return _user.Id;
        }

        public string GetEMail()
        {
            return _user.Email;
        }

        public string GetLoginName()
        {
            return _user.LoginName;
        }

        public string GetTitle()
        {
            return _user.Title;
        }

        /// <summary>
        /// Each call builds a new SPGroupList in _childs and makes one ExecuteQuery round trip to
        /// load Groups. Server exceptions are not caught here.
        /// </summary>
        public ISPGroupList GetChilds()
        {
            this._childs = new SPGroupList();
            var spGroups = this._user.Groups;
            this._user.Context.Load(spGroups);
            this._user.Context.ExecuteQuery();

            foreach (var s in spGroups)
                this._childs.AddGroup(s);

            return this._childs;
        }
    }
}
