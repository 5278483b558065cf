/*
 * Wraps a client folder so that callers get its name, server-relative URL, subfolders and files
 * through ISPFolder. Children are fetched on demand: each listing call loads one collection with
 * its own ExecuteQuery and copies the loaded items into a new wrapper list. Nothing here catches
 * exceptions, so failed requests propagate to the caller.
 */
using SharePointCOM;
using Folder = Microsoft.SharePoint.Client.Folder;



namespace SharePoint2013
{
    public class SPFolder : ISPFolder
    {

        private Folder _folder;
        public SPFolder()
        {
        }

        public SPFolder(Microsoft.SharePoint.Client.Folder folder)
        {
            _folder = folder;
        }

        public bool IsChildWeb()
        {
            // Always false, because this type wraps a folder, not a web.
            return false;
        }

        /// <summary>
        /// With no folder wrapped, the text "_folder = NULL" is returned in place of a name, and
        /// GetURL does the same.
        /// </summary>
        public string GetName()
        {

            return _folder != null ? _folder.Name : "_folder = NULL";
        }

        public string GetURL()
        {
            return _folder != null ? _folder.ServerRelativeUrl : "_folder = NULL";
        }

        public ISPFolderList GetChildFolders()
        {
            // Returns null when no folder is wrapped; otherwise one round trip loads the
            // subfolders before they are copied into the list.
            if (_folder != null)
            {
                var folderCollection = _folder.Folders;
                _folder.Context.Load(folderCollection);
                _folder.Context.ExecuteQuery();

                var spFolderList = new SPFolderList();
                foreach (var subfolder in _folder.Folders)
                {
                    spFolderList.AddFolder(subfolder);
                }
                return spFolderList;
            }
            return null;
        }

        public ISPFileList GetFiles()
        {
            if (_folder != null)
            {
                // Same pattern as GetChildFolders, applied to the folder's files, with null when
                // no folder is wrapped.
                var fileCollection = _folder.Files;
                _folder.Context.Load(fileCollection);
                _folder.Context.ExecuteQuery();

                var spFileList = new SPFileList();
                foreach (var file in _folder.Files)
                {
                    spFileList.AddFile(file);
                }
                return spFileList;
            }
            return null;
        }
    }
}
