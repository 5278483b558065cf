/*
 * COM-visible contract for a connection to a SharePoint site. The Init methods take the server
 * URL, and the other members browse folders, lists, users and groups or copy files between local
 * paths and server URLs. Transfers that fail report their text through an out error string.
 */
namespace SharePointCOM
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The fixed Guid is the COM interface ID that clients bind to, so changing it breaks them.
    /// </summary>
    [ComVisible(true)]
    [Guid("BB1114F8-2E25-4AB7-AE29-A5C5163346F5")]
    public interface ISPConnector
    {
        bool Init(string strServerUrl, bool skyDrivePro);
        /// <summary>
        /// Like Init, but it takes explicit credentials and returns a failure message.
        /// </summary>
        bool Init_2(string strServerUrl, string strName, string strPass, bool skyDrivePro, out string error);

        ISPFolderList  GetFolderListByURL(string rootURL);
        ISPFolder GetFolderByURL(string url);
        ISPFolderList GetWebChildList();

        bool DownloadFile(ISPFile file, string fullFilePathToSave, out string error);
        bool DownloadFileByVersion(ISPFileVersion  version, string fullFilePathToSave, out string error);
        bool DownloadFileByURL(string url, string fullFilePathToSave, out string error);
        bool UploadFile(string localFilePath, string serverUrlPath, out string error);

        ISPListList GetListCollection();
        ISPUserList GetUserCollection();
        ISPGroupList GetGroupCollection();
        ISPList GetSiteUserInfoList();

        bool Execute();

        string GetCurrentUser();
        string GetCurrentUserLogin();
        bool IsOffice365();
        string GetConnectionName();
        string GetSiteURL();

        ISPFile GetFileByURL(string url, out string error);
        bool ReplaceFile(string url, string localFilePath, out string error);
    }
}
