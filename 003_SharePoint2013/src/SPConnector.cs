/*
 * Holds one SharePoint client context and exposes folders, files, lists, users and groups through
 * the SharePointCOM interfaces. Init or Init_2 must run first: they create _clientContext, which
 * every other method uses without a null check. They also clear the cached user and site values.
 * Each query method queues Load calls and then sends them with ExecuteQuery. Some methods turn
 * failures into null, false or an error string, while GetListCollection, GetUserCollection,
 * GetGroupCollection and Test let exceptions reach the caller. GetCurrentUser, GetCurrentUserLogin
 * and GetSiteURL cache their first result until the next Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using SharePointCOM;
using System.IO;
using System.Security;
using Microsoft.SharePoint.Client;

namespace SharePoint2013
{
    /// <summary>
    /// Selects how Init_2 sets credentials on the context.
    /// </summary>
    public enum EAuth
	{
        Default,
        SharePointOnline,
        Anonymous
	};

    public class SPConnector : ISPConnector
    {
        string _serverUrl;
        ClientContext _clientContext = null;
        /// <summary>
        /// Set by Init/Init_2 and read by GetConnectionName, which appends " OneDrive" to the name
        /// when it is set.
        /// </summary>
        bool _skyDrivePro;
        bool _office365;
        string _userLogin = null;
        string _userName = null;
        string _siteURL = null;

        public SPConnector()
        {

        }

        /// <summary>
        /// Needs a prior Init call. The e-mail is queried once and cached, and Init_2 may already
        /// preset it for on-premises OneDrive.
        /// </summary>
        public string GetCurrentUser()
        {
            if (_userName == null)
            {
                // get current user login
                Microsoft.SharePoint.Client.User user = _clientContext.Web.CurrentUser;
                _clientContext.Load(user);
                _clientContext.ExecuteQuery();
                _userName = user.Email;
                // replace all '@' and '.' by '_'
                _userName = _userName.Replace('@', '_');
                _userName = _userName.Replace('.', '_');
            }

            return _userName;
        }

        /// <summary>
        /// Caches LoginName apart from GetCurrentUser's e-mail based name.
        /// </summary>
        public string GetCurrentUserLogin()
        {
            if (_userLogin == null)
            {
                // get current user login
                Microsoft.SharePoint.Client.User user = _clientContext.Web.CurrentUser;
                _clientContext.Load(user);
                _clientContext.ExecuteQuery();
                _userLogin = user.LoginName;
            }

            return _userLogin;
        }

        public bool IsOffice365()
        {
            return _office365;
        }
        public string GetConnectionName()
        {
            if (_serverUrl != null)
            {
                int start = _serverUrl.IndexOf("//", StringComparison.Ordinal) + 2;
                int end = _serverUrl.IndexOfAny(new[] { '.', ':', '/' }, start);

                string siteName = _serverUrl.Substring(start, (end < 0 ? _serverUrl.Length : end) - start);
                if (_skyDrivePro) siteName += " OneDrive";
                return siteName;
            }

            return "";
        }

        /// <summary>
        /// Derives the scheme-and-host prefix of the site collection. The result is cached only
        /// when the query succeeds; a failure returns "" and the next call tries again.
        /// </summary>
        public string GetSiteURL()
        {
            if (_siteURL != null)
                return _siteURL;

            try
            {
                Microsoft.SharePoint.Client.Site cs = _clientContext.Site;
                _clientContext.Load(cs);
                _clientContext.ExecuteQuery();

                string cr = _clientContext.Site.Url;
                string orel =  _clientContext.Site.ServerRelativeUrl;
                if( cr.EndsWith(orel, true, System.Globalization.CultureInfo.InvariantCulture) )
                    _siteURL = cr.Substring(0, cr.Length - orel.Length);
                else
                    _siteURL = cr;

                return _siteURL;
            }
            catch (Exception)
            {
            }

            return "";
        }

        /// <summary>
        /// Connects without setting credentials. Clears _office365, _siteURL, _userLogin and _userName
        /// so values from an earlier connection are not reused.
        /// </summary>
        public bool Init(string strServerUrl, bool skyDrivePro)
        {
            _skyDrivePro = skyDrivePro;
            _office365 = false;
            _siteURL = null;
            _userLogin = null;
            _userName = null;
            _serverUrl = strServerUrl;
            try
            {
                _clientContext = new ClientContext(strServerUrl);
                // Nothing is loaded, so this round trip only checks that the server answers; any
                // failure gives false.
                _clientContext.ExecuteQuery();
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public bool Init_2(string strServerUrl, string strName, string strPass, bool skyDrivePro, out string error)
        {
            _skyDrivePro = skyDrivePro;
            _office365 = false;
            _siteURL = null;
            _userLogin = null;
            _userName = null;
            _serverUrl = strServerUrl;

            try
            {
                EAuth eAuth = EAuth.Default;
                // Without a backslash, userName is the whole name and domain is empty.
                string[] tokens = strName.Split('\\');
                int tokensLen = tokens.GetLength(0);
                // For example, "CORP\alice" gives domain "CORP" and userName "alice".
                string domain = tokensLen > 1 ? tokens[0] : "";
                string userName = tokensLen > 1 ? tokens[1] : tokens[0];
                if (strServerUrl.Contains("sharepoint.com"))
                {
                    _office365 = true;
                    eAuth = EAuth.SharePointOnline;
                    if (_skyDrivePro)
                    {
                        string personalName = strName;
                        // replace all '@' and '.' by '_'
                        personalName = personalName.Replace('@', '_');
                        personalName = personalName.Replace('.', '_');
                        int find = strServerUrl.IndexOf('.');
                        if (find >= 0)
                        {
                            strServerUrl = strServerUrl.Insert(find, "-my");
                        }
                        strServerUrl += "/personal/";
                        strServerUrl += personalName;
                    }
                }
                else
                {
                    if (_skyDrivePro)
                    {
                        string user = userName;
                        // On-premises personal sites use the bare user name without the domain.
                        strServerUrl += "/my/personal/";
                        strServerUrl += user;
                        // Presetting both caches means GetCurrentUser and GetCurrentUserLogin
                        // return this name without querying the server.
                        _userLogin = _userName = user;
                    }
                }

                try
                {
                    // Caught separately so that a ClientContext constructor failure, such as a
                    // malformed URL, returns at once with its message.
                    _clientContext = new ClientContext(strServerUrl);
                }
                catch (Exception e)
                {
                    error = e.Message;
                    return false;
                }

                switch (eAuth)
                {
                    case EAuth.Default:
                        _clientContext.AuthenticationMode = ClientAuthenticationMode.Default;
                        // With an empty strName, no credentials are set and the context keeps its
                        // default credentials.
                        if (!String.IsNullOrEmpty(strName))
                            _clientContext.Credentials = new NetworkCredential(userName, strPass, domain);
                        break;

                    case EAuth.SharePointOnline:
                        _clientContext.AuthenticationMode = ClientAuthenticationMode.Default;
                        var securePassword = new SecureString();
                        // SharePointOnlineCredentials takes the password only as a SecureString,
                        // so it is copied in one character at a time.
                        foreach (char c in strPass)
                        {
                            securePassword.AppendChar(c);
                        }
                        _clientContext.Credentials = new SharePointOnlineCredentials(strName, securePassword);
                        break;

                    case EAuth.Anonymous:
                        _clientContext.AuthenticationMode = ClientAuthenticationMode.Anonymous;
                        break;
                }

                // Loading Site forces a real authenticated request. Bad credentials or an
                // unreachable URL throw here and are turned into error by the outer catch.
                _clientContext.Load(_clientContext.Site);
                _clientContext.ExecuteQuery();

                error = "";
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Lists the subfolders under a server-relative URL, where "/" means the web's root
        /// folders. An empty URL, or a folder that cannot be loaded, returns null. The final
        /// ExecuteQuery is outside any try, so its exceptions reach the caller.
        /// </summary>
        public ISPFolderList GetFolderListByURL(string rootURL)
        {
            if (rootURL.Length > 0)
            {
                // This Load is queued and sent with whichever ExecuteQuery runs next.
                _clientContext.Load(_clientContext.Web);

                FolderCollection fc;
                if (rootURL.Equals("/"))
                {
                    fc = _clientContext.Web.Folders;
                }
                else
                {
                    try
                    {
                        // The folder is loaded on its own first, so a missing folder throws inside
                        // this try and not at the later query.
                        Microsoft.SharePoint.Client.Folder folder = _clientContext.Web.GetFolderByServerRelativeUrl(rootURL);
                        _clientContext.Load(folder);
                        _clientContext.ExecuteQuery();
                        fc = folder.Folders;
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }

                _clientContext.Load(fc);
                _clientContext.ExecuteQuery();

                SPFolderList spfolders = new SPFolderList();
                foreach (Microsoft.SharePoint.Client.Folder folder in fc)
                {
                    spfolders.AddFolder(folder);
                }

                return spfolders;
            }

            return null;
        }

        /// <summary>
        /// Returns null for an empty URL and for any failure, without passing on the reason.
        /// </summary>
        public ISPFolder GetFolderByURL(string url)
        {
            if (url.Length > 0)
            {
                try
                {
                    Microsoft.SharePoint.Client.Folder folder = _clientContext.Web.GetFolderByServerRelativeUrl(url);
                    _clientContext.Load(folder);
                    _clientContext.ExecuteQuery();
                    return new SPFolder(folder);
                }
                catch (Exception)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// On failure this returns null and puts the exception message in error. An empty URL
        /// returns null with error left as "".
        /// </summary>
        public ISPFile GetFileByURL(string url, out string error)
        {
            error = "";
            if (url.Length > 0)
            {
                try
                {
                    Microsoft.SharePoint.Client.File file = _clientContext.Web.GetFileByServerRelativeUrl(url);
                    _clientContext.Load(file);
                    _clientContext.ExecuteQuery();
                    return new SPFile(file);
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
            }

            return null;
        }

        /// <summary>
        /// Overwrites a server file with a local file's bytes. The file is checked out first if no
        /// one has it checked out, and then checked in as a major version with an empty comment. It
        /// returns false with the message in error on any failure; an empty URL returns false with
        /// error "".
        /// </summary>
        public bool ReplaceFile(string url, string localFilePath, out string error)
        {
            error = "";
            if (url.Length > 0)
            {
                FileSaveBinaryInformation fileInfo = new FileSaveBinaryInformation();
                Boolean isContentStreamAccessible = false;
                {
                    try
                    {
                        Microsoft.SharePoint.Client.File file = _clientContext.Web.GetFileByServerRelativeUrl(url);
                        _clientContext.Load(file);
                        _clientContext.ExecuteQuery();

                        // we need to check out a file
                        if (file.CheckOutType == Microsoft.SharePoint.Client.CheckOutType.None)
                        {
                            // The check-out is sent in its own round trip before the upload, so
                            // the save and check-in that follow apply to a checked-out file.
                            file.CheckOut();
                            file.Context.Load(file);
                            file.Context.ExecuteQuery();
                        }

                        fileInfo.ContentStream = System.IO.File.OpenRead(localFilePath);
                        // This flag records that the stream was opened, so finally closes it only
                        // then; if OpenRead threw, ContentStream was never assigned.
                        isContentStreamAccessible = true;

                        // SaveBinary and CheckIn are only queued; the ExecuteQuery below sends
                        // both in one request.
                        file.SaveBinary(fileInfo);

                        file.CheckIn("", Microsoft.SharePoint.Client.CheckinType.MajorCheckIn);
                        file.Context.Load(file);
                        file.Context.ExecuteQuery();
                        return true;
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                    }
                    finally
                    {
                        if (isContentStreamAccessible)
                            fileInfo.ContentStream.Close();
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Loads the current web, then its sub-webs visible to the current user, and wraps them in
        /// an SPChildWebList. Returns null if either round trip fails.
        /// </summary>
        public ISPFolderList GetWebChildList()
        {
            try
            {
                Microsoft.SharePoint.Client.Web webSite = _clientContext.Web;
                _clientContext.Load(webSite);
                _clientContext.ExecuteQuery();

                SPChildWebList spChildWebList = new SPChildWebList();
                // A null query asks for the sub-webs without extra filtering.
                WebCollection collWeb = webSite.GetSubwebsForCurrentUser(null);
                _clientContext.Load(collWeb);
                _clientContext.ExecuteQuery();

                foreach (Microsoft.SharePoint.Client.Web oSubWeb in collWeb)
                {
                    spChildWebList.AddFolder(oSubWeb);
                }

                return spChildWebList;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Loads the hidden list that holds site user information and wraps it. Returns null on any
        /// failure.
        /// </summary>
        public ISPList GetSiteUserInfoList()
        {
            try
            {
                _clientContext.Load(_clientContext.Web);
                Microsoft.SharePoint.Client.List list = _clientContext.Web.SiteUserInfoList;
                _clientContext.Load(list);
                _clientContext.ExecuteQuery();

                SPList spSiteUserInfoList = new SPList(list);
                return spSiteUserInfoList;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// No try block, so a failed query throws to the caller. The list collection is passed to
        /// the SPListList constructor, and each list is also added one by one.
        /// </summary>
        public ISPListList GetListCollection()
        {
            _clientContext.Load(_clientContext.Web);
            Microsoft.SharePoint.Client.ListCollection lists = _clientContext.Web.Lists;
            _clientContext.Load(lists);
            _clientContext.ExecuteQuery();

            SPListList spListList = new SPListList(lists);

            foreach (Microsoft.SharePoint.Client.List list in lists)
            {
                spListList.AddList(list);
            }

            return spListList;
        }

        /// <summary>
        /// Wraps every user of the site collection. Query failures throw to the caller.
        /// </summary>
        public ISPUserList GetUserCollection()
        {
            _clientContext.Load(_clientContext.Web);
            Microsoft.SharePoint.Client.UserCollection users = _clientContext.Web.SiteUsers;
            _clientContext.Load(users);
            _clientContext.ExecuteQuery();

            SPUserList spUserList = new SPUserList();

            foreach (Microsoft.SharePoint.Client.User user in users)
            {
                spUserList.AddUser(user);
            }

            return spUserList;
        }

        /// <summary>
        /// Wraps every group of the site collection. Query failures throw to the caller.
        /// </summary>
        public ISPGroupList GetGroupCollection()
        {
            _clientContext.Load(_clientContext.Web);
            Microsoft.SharePoint.Client.GroupCollection groups = _clientContext.Web.SiteGroups;
            _clientContext.Load(groups);
            _clientContext.ExecuteQuery();

            SPGroupList spGroupList = new SPGroupList();

            foreach (Microsoft.SharePoint.Client.Group group in groups)
            {
                spGroupList.AddGroup(group);
            }

            return spGroupList;
        }

        /// <summary>
        /// Runs one query for the root folders and returns true when it succeeds; a failure shows
        /// up as an exception, not as false.
        /// </summary>
        public bool Test()
        {
            _clientContext.Load(_clientContext.Web);

            FolderCollection fc = _clientContext.Web.Folders;
            _clientContext.Load(fc);
            _clientContext.ExecuteQuery();
            if( fc != null)
            {
                foreach (Microsoft.SharePoint.Client.Folder folder in fc)
                {
                    FileCollection filess = folder.Files;
                    FolderCollection folderss = folder.Folders;
                }
            }

            return true;
        }

        /// <summary>
        /// Streams the file at the wrapper's server-relative URL straight to disk and returns false
        /// with the message on failure.
        /// </summary>
        public bool DownloadFile(ISPFile file, string fullFilePathToSave, out string error)
        {
            error = "";
            try
            {
                string url = file.GetURL();
                FileInformation fi = Microsoft.SharePoint.Client.File.OpenBinaryDirect(_clientContext, url);

                using (fi.Stream)
                using (var fileStream = new FileStream(fullFilePathToSave, FileMode.Create))
                {
                    int bytesRead;
                    byte[] buffer = new byte[8192];
                    // The loop copies 8192-byte chunks until Read returns 0 at the end of the
                    // stream; bytesRead limits the last, shorter write.
                    while ((bytesRead = fi.Stream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        fileStream.Write(buffer, 0, bytesRead);

                    }
                }

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Same copy as DownloadFile, but from a server-relative URL given directly.
        /// </summary>
        public bool DownloadFileByURL(string url, string fullFilePathToSave, out string error)
        {
            error = "";
            try
            {
                FileInformation fi = Microsoft.SharePoint.Client.File.OpenBinaryDirect(_clientContext, url);


                using (fi.Stream)
                using (var fileStream = new FileStream(fullFilePathToSave, FileMode.Create))
                {
                    int bytesRead;
                    byte[] buffer = new byte[8192];
                    while ((bytesRead = fi.Stream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        fileStream.Write(buffer, 0, bytesRead);

                    }
                }

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Reuses DownloadFileByURL with the version's own URL, so versions download the same way
        /// as current files.
        /// </summary>
        public bool DownloadFileByVersion(ISPFileVersion version, string fullFilePathToSave, out string error)
        {
            string url = version.GetURL();
            return DownloadFileByURL( url, fullFilePathToSave, out error);
        }

        /// <summary>
        /// Sends whatever requests are queued on the context and reports success as a bool,
        /// discarding the exception.
        /// </summary>
        public bool Execute()
        {
            try
            {
                _clientContext.ExecuteQuery();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a file in the parent folder of serverUrlPath from a local file. Returns false
        /// with the message on failure and always closes the local stream when it was opened.
        /// </summary>
        public bool UploadFile(string localFilePath, string serverUrlPath, out string error)
        {
            Boolean isContentStreamAccessible = false;
            FileCreationInformation fileCreateInfo = new FileCreationInformation();
            try
            {
                fileCreateInfo.Url = serverUrlPath;
                fileCreateInfo.ContentStream = System.IO.File.OpenRead(localFilePath);
                isContentStreamAccessible = true;

                System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(serverUrlPath, "(.*/)[^/]+$"); // "/Teams/Site/Folder/file.pdf" -> "/Teams/Site/Folder/"
                // If serverUrlPath contains no '/', the match fails and serFolder is the empty
                // string.
                string serFolder = match.Groups[1].ToString();

                Microsoft.SharePoint.Client.Folder currentFolder = _clientContext.Web.GetFolderByServerRelativeUrl(serFolder);
                // The file's own URL in fileCreateInfo is the full path; the folder only says
                // where Add queues the creation, and the ExecuteQuery below sends it.
                Microsoft.SharePoint.Client.File uploadFile = currentFolder.Files.Add(fileCreateInfo);
                _clientContext.Load(uploadFile);
                _clientContext.ExecuteQuery();
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
            finally
            {
                if (isContentStreamAccessible)
                    fileCreateInfo.ContentStream.Close();
            }

            error = "";
            return true;
        }
    }
}
