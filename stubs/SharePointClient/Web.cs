// Stand-in for the SharePoint client library's site, web, user and group objects and their
// collections, with only the members SharePoint2013's connector calls (data: see Server.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    public class Site : ClientObject
    {
        internal Site(ClientContext context) : base(context)
        {
        }

        public string Url { get; private set; }
        public string ServerRelativeUrl { get; private set; }

        internal override void Fill()
        {
            ServerRelativeUrl = Context.SiteUrl;
            Url = (Context.Authority + Context.SiteUrl).TrimEnd('/');
        }
    }

    public class Web : ClientObject
    {
        readonly string _url;
        User _currentUser;
        FolderCollection _folders;
        ListCollection _lists;
        UserCollection _siteUsers;
        GroupCollection _siteGroups;
        List _siteUserInfoList;

        internal Web(ClientContext context, string url) : base(context)
        {
            _url = url;
        }

        public string Title { get; private set; }
        public string ServerRelativeUrl { get; private set; }

        public User CurrentUser
        {
            get { return _currentUser ?? (_currentUser = new User(Context, () => Context.Login)); }
        }

        public FolderCollection Folders
        {
            get { return _folders ?? (_folders = new FolderCollection(Context, () => Context.Folders(_url))); }
        }

        public ListCollection Lists
        {
            get { return _lists ?? (_lists = new ListCollection(Context, _url)); }
        }

        public UserCollection SiteUsers
        {
            get { return _siteUsers ?? (_siteUsers = new UserCollection(Context, () => Context.SiteXml().Root.Elements("user").Select(u => new User(Context, u)))); }
        }

        public GroupCollection SiteGroups
        {
            get { return _siteGroups ?? (_siteGroups = new GroupCollection(Context, () => Context.SiteXml().Root.Elements("group").Select(g => new Group(Context, g)))); }
        }

        public List SiteUserInfoList
        {
            get { return _siteUserInfoList ?? (_siteUserInfoList = new List(Context, null, "User Information List")); }
        }

        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl)
        {
            return new Folder(Context, ClientContext.Absolute(_url, serverRelativeUrl));
        }

        public File GetFileByServerRelativeUrl(string serverRelativeUrl)
        {
            return new File(Context, ClientContext.Absolute(_url, serverRelativeUrl));
        }

        /// <summary>
        /// Every site user may reach every child web here, so the query adds nothing.
        /// </summary>
        public WebCollection GetSubwebsForCurrentUser(object query)
        {
            // The SharePoint client library's method returns only the child webs the current user
            // can reach, filtered by the SubwebQuery's ConfigurationFilter and WebTemplateFilter.
            // This stub ignores the query and lists every child web under this URL.
            return new WebCollection(Context, () => Context.Webs(_url));
        }

        internal override void Fill()
        {
            Title = (string)Context.WebXml(_url).Root.Attribute("title");
            ServerRelativeUrl = _url;
        }
    }

    public class WebCollection : ClientObjectCollection<Web>
    {
        internal WebCollection(ClientContext context, Func<IEnumerable<Web>> read) : base(context, read)
        {
        }
    }

    public class User : ClientObject
    {
        readonly Func<string> _login;
        GroupCollection _groups;

        /// <summary>
        /// login tells, when the user is loaded, which user this is (such as a file's author).
        /// </summary>
        internal User(ClientContext context, Func<string> login) : base(context)
        {
            _login = login;
        }

        internal User(ClientContext context, XElement user) : this(context, () => (string)user.Attribute("login"))
        {
            Set(user);
        }

        public int Id { get; private set; }
        public string Title { get; private set; }
        public string Email { get; private set; }
        public string LoginName { get; private set; }

        public GroupCollection Groups
        {
            get
            {
                return _groups ?? (_groups = new GroupCollection(Context, () =>
                {
                    string id = (string)Context.FindUser(_login()).Attribute("id");
                    return Context.SiteXml().Root.Elements("group").Where(g => ClientContext.Members(g).Contains(id)).Select(g => new Group(Context, g));
                }));
            }
        }

        internal override void Fill()
        {
            Set(Context.FindUser(_login()));
        }

        void Set(XElement user)
        {
            Id = (int)user.Attribute("id");
            Title = (string)user.Attribute("title");
            Email = (string)user.Attribute("email") ?? "";
            LoginName = (string)user.Attribute("login");
        }
    }

    public class UserCollection : ClientObjectCollection<User>
    {
        internal UserCollection(ClientContext context, Func<IEnumerable<User>> read) : base(context, read)
        {
        }
    }

    /// <summary>
    /// A site group; its login name is its title.
    /// </summary>
    public class Group : ClientObject
    {
        UserCollection _users;

        internal Group(ClientContext context, XElement group) : base(context)
        {
            Id = (int)group.Attribute("id");
            Title = (string)group.Attribute("title");
            LoginName = Title;
            Description = (string)group.Attribute("description") ?? "";
        }

        public int Id { get; private set; }
        public string LoginName { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }

        public UserCollection Users
        {
            get
            {
                return _users ?? (_users = new UserCollection(Context, () =>
                {
                    XElement site = Context.SiteXml().Root;
                    string[] members = ClientContext.Members(site.Elements("group").First(g => (int)g.Attribute("id") == Id));
                    return site.Elements("user").Where(u => members.Contains((string)u.Attribute("id"))).Select(u => new User(Context, u));
                }));
            }
        }
    }

    public class GroupCollection : ClientObjectCollection<Group>
    {
        internal GroupCollection(ClientContext context, Func<IEnumerable<Group>> read) : base(context, read)
        {
        }
    }
}
