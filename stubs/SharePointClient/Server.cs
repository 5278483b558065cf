// Stand-in for the SharePoint server behind the client library. Each site is a local folder under
// the root that the environment variable SP_STANDIN_ROOT names, picked by the URL's host and path
// (http://host/sites/a is <root>/host/sites/a). Folders and files are real folders and files; names
// starting with '_' belong to the stand-in and are never listed. _site.xml (users with passwords,
// groups) marks the top folder of a site, _web.xml (title, file versions and check-outs, lists)
// the folder of each web; old versions' bytes are kept in <web>/_vti_history/<file path>/<id>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    public partial class ClientContext
    {
        internal const string RootVariable = "SP_STANDIN_ROOT";

        readonly Uri _uri;
        readonly string _webUrl;
        string _hostDir;

        /// <summary>
        /// The signed-in user's login, or null for an anonymous visitor.
        /// </summary>
        internal string Login { get; private set; }

        internal string SiteUrl { get; private set; }

        internal string Authority
        {
            get { return _uri.GetLeftPart(UriPartial.Authority); }
        }

        /// <summary>
        /// The signed-in user's login for a change: anonymous visitors may only read.
        /// </summary>
        internal string Writer()
        {
            return Login ?? throw new UnauthorizedAccessException("Access denied.");
        }

        /// <summary>
        /// Finds the web and its site and checks the credentials against the site's users. Without
        /// credentials the request is anonymous, which the site allows only with anonymous="true".
        /// </summary>
        internal void SignIn()
        {
            string root = Environment.GetEnvironmentVariable(RootVariable);
            if (string.IsNullOrEmpty(root))
                throw new InvalidOperationException(RootVariable + " is not set: it names the folder that holds the stand-in's sites.");
            _hostDir = Path.Combine(root, _uri.Host);
            if (!IsWeb(_webUrl))
                throw new WebException("The remote server returned an error: (404) Not Found.");
            SiteUrl = _webUrl;
            while (!System.IO.File.Exists(Path.Combine(LocalPath(SiteUrl), "_site.xml")))
            {
                if (SiteUrl == "/")
                    throw new WebException("The remote server returned an error: (404) Not Found.");
                SiteUrl = Parent(SiteUrl);
            }

            XElement site = SiteXml().Root;
            NetworkCredential credential = Credentials == null ? null : Credentials.GetCredential(_uri, "Basic");
            Login = null;
            if (credential == null && (bool?)site.Attribute("anonymous") == true)
                return;
            if (credential != null)
            {
                string name = string.IsNullOrEmpty(credential.Domain) ? credential.UserName : credential.Domain + "\\" + credential.UserName;
                Login = (string)site.Elements("user").Where(u => (Same((string)u.Attribute("login"), name) || Same((string)u.Attribute("email"), name))
                    && (string)u.Attribute("password") == credential.Password).Select(u => u.Attribute("login")).FirstOrDefault();
            }
            if (Login == null)
                throw new WebException("The remote server returned an error: (401) Unauthorized.");
        }

        internal static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        internal static string Trim(string url)
        {
            url = url.TrimEnd('/');
            return url.StartsWith("/") ? url : "/" + url;
        }

        internal static string Join(string url, string name)
        {
            return url.TrimEnd('/') + "/" + name;
        }

        internal static string Parent(string url)
        {
            int slash = url.LastIndexOf('/');
            return slash <= 0 ? "/" : url.Substring(0, slash);
        }

        internal static string NameOf(string url)
        {
            return url.Substring(url.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// A server-relative URL as it is, any other relative to the web.
        /// </summary>
        internal static string Absolute(string web, string url)
        {
            return Trim(url.StartsWith("/") ? url : Join(web, url));
        }

        internal string LocalPath(string url)
        {
            return Path.Combine(new[] { _hostDir }.Concat(url.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)).ToArray());
        }

        internal bool IsWeb(string url)
        {
            return System.IO.File.Exists(Path.Combine(LocalPath(url), "_web.xml"));
        }

        internal string FolderPath(string url)
        {
            string path = LocalPath(url);
            if (!Directory.Exists(path))
                throw new InvalidOperationException("File Not Found: " + url);
            return path;
        }

        internal string FilePath(string url)
        {
            string path = LocalPath(url);
            if (!System.IO.File.Exists(path))
                throw new InvalidOperationException("File Not Found: " + url);
            return path;
        }

        /// <summary>
        /// The URL under the web's folder of stand-in data (such as _vti_history) for a file.
        /// </summary>
        internal string SystemUrl(string url, string folder)
        {
            string web = WebOf(url);
            return Join(web, folder + "/" + InWeb(web, url));
        }

        /// <summary>
        /// The web that holds a file.
        /// </summary>
        string WebOf(string url)
        {
            string web = Parent(url);
            while (!IsWeb(web) && web != "/")
                web = Parent(web);
            return web;
        }

        static string InWeb(string web, string url)
        {
            return url.Substring(web.TrimEnd('/').Length + 1);
        }

        IEnumerable<string> Children(string url)
        {
            return Directory.GetFileSystemEntries(FolderPath(url)).Select(Path.GetFileName)
                .Where(name => !name.StartsWith("_")).OrderBy(name => name, StringComparer.Ordinal).Select(name => Join(url, name));
        }

        internal IEnumerable<Folder> Folders(string url)
        {
            return Children(url).Where(u => Directory.Exists(LocalPath(u)) && !IsWeb(u)).Select(u => Filled(new Folder(this, u)));
        }

        internal IEnumerable<File> Files(string url)
        {
            return Children(url).Where(u => System.IO.File.Exists(LocalPath(u))).Select(u => Filled(new File(this, u)));
        }

        internal IEnumerable<Web> Webs(string url)
        {
            return Children(url).Where(IsWeb).Select(u => Filled(new Web(this, u)));
        }

        static T Filled<T>(T clientObject) where T : ClientObject
        {
            clientObject.Fill();
            return clientObject;
        }

        internal XDocument WebXml(string web)
        {
            return Load(Path.Combine(LocalPath(web), "_web.xml"));
        }

        internal XDocument SiteXml()
        {
            return Load(Path.Combine(LocalPath(SiteUrl), "_site.xml"));
        }

        static XDocument Load(string path)
        {
            XDocument doc = XDocument.Load(path);
            doc.AddAnnotation(path);
            return doc;
        }

        internal static void Save(XDocument doc)
        {
            doc.Save(doc.Annotation<string>());
        }

        /// <summary>
        /// The file's entry in its web's _web.xml, added (unsaved) as version 1.0 when missing.
        /// </summary>
        internal XElement FileEntry(string url, out XDocument doc)
        {
            string web = WebOf(url);
            doc = WebXml(web);
            string path = InWeb(web, url);
            XElement entry = doc.Root.Elements("file").FirstOrDefault(f => (string)f.Attribute("path") == path);
            if (entry == null)
            {
                DateTime time = System.IO.File.GetLastWriteTime(FilePath(url));
                entry = new XElement("file", new XAttribute("path", path), new XAttribute("label", "1.0"), new XAttribute("created", time), new XAttribute("modified", time));
                doc.Root.Add(entry);
            }
            return entry;
        }

        internal XElement FindUser(string login)
        {
            XElement user = SiteXml().Root.Elements("user").FirstOrDefault(u => Same((string)u.Attribute("login"), login));
            if (user == null)
                throw new InvalidOperationException("User cannot be found.");
            return user;
        }

        internal static string[] Members(XElement group)
        {
            return ((string)group.Attribute("members") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static XElement FieldXml(string name, string title, string type)
        {
            return new XElement("field", new XAttribute("name", name), new XAttribute("title", title), new XAttribute("type", type));
        }

        /// <summary>
        /// The site's user information list, made from its users; it is read-only here.
        /// </summary>
        internal XElement UserInfoList()
        {
            XElement site = SiteXml().Root;
            return new XElement("list", new XAttribute("id", (string)site.Attribute("userListId") ?? Guid.Empty.ToString()),
                new XAttribute("title", "User Information List"), new XAttribute("hidden", true),
                new XAttribute("contentType", "Person"), new XAttribute("view", "Title,Name,EMail"),
                FieldXml("ID", "ID", "Counter"), FieldXml("Title", "Title", "Text"), FieldXml("Name", "Name", "Text"), FieldXml("EMail", "EMail", "Text"),
                site.Elements("user").Select(u => new XElement("item", u.Attribute("id"),
                    new XElement("v", new XAttribute("n", "Title"), (string)u.Attribute("title")),
                    new XElement("v", new XAttribute("n", "Name"), (string)u.Attribute("login")),
                    new XElement("v", new XAttribute("n", "EMail"), (string)u.Attribute("email")))));
        }

        /// <summary>
        /// A field value from its text, by the field's type.
        /// </summary>
        internal static object Typed(string type, string text)
        {
            switch (type)
            {
                case "Counter":
                case "Integer":
                    return int.Parse(text, CultureInfo.InvariantCulture);
                case "Number":
                    return double.Parse(text, CultureInfo.InvariantCulture);
                case "Boolean":
                    return text == "1" || (text != "0" && bool.Parse(text));
                case "DateTime":
                    return DateTime.Parse(text, CultureInfo.InvariantCulture);
                default:
                    return text;
            }
        }
    }
}
