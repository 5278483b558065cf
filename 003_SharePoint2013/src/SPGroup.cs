/*
 * Wraps a client Group behind ISPGroup. The simple getters read the group's loaded properties, and
 * GetChilds fetches the group's members.
 */
using SharePointCOM;
using Microsoft.SharePoint.Client;

namespace SharePoint2013
{
    public class SPGroup : ISPGroup
    {
        Group _group;
        SPUserList _childs;

        public SPGroup()
        { }

        public SPGroup(Group group)
        {
            _group = group;
        }

        public int GetID()
        {
            return _group.Id;
        }

        public string GetLoginName()
        {
            return _group.LoginName;
        }

        public string GetTitle()
        {
            return _group.Title;
        }

        public string GetDescription()
        {
            return _group.Description;
        }

        /// <summary>
        /// Each call replaces _childs with a new SPUserList and runs a synchronous ExecuteQuery to
        /// load Users, so every call costs one server round trip and exceptions propagate.
        /// </summary>
        public ISPUserList GetChilds()
        {
            this._childs = new SPUserList();
            var users = this._group.Users;
            this._group.Context.Load(users);
            this._group.Context.ExecuteQuery();

            foreach (var f in users)
                this._childs.AddUser(f);

            return this._childs;
        }
    }
}
