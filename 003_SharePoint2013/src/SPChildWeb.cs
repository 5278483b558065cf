/*
 * Wraps a client-object-model Web so that a sub-site can be handled through the same folder
 * interface as ordinary folders. IsChildWeb reports true to tell it apart from those folders. Name
 * and URL are read from properties the caller's query already loaded. GetChildFolders fetches the
 * web's root folders in its own round trip on the web's context.
 */
using System;
using SharePointCOM;
using Microsoft.SharePoint.Client;

namespace SharePoint2013
{
    public class SPChildWeb : SharePointCOM.ISPFolder
    {
        Microsoft.SharePoint.Client.Web _web;

        public SPChildWeb()
        {
        }

        public SPChildWeb(Microsoft.SharePoint.Client.Web web)
        {
            _web = web;
        }

        public bool IsChildWeb()
        {
            return true;
        }

        public string GetName()
        {
            if( _web != null)
                return _web.Title;
            // The parameterless constructor leaves _web null, so these methods return placeholder
            // text instead of throwing.
            return "_web = NULL";
        }

        public string GetURL()
        {
            if (_web != null)
                return _web.ServerRelativeUrl;
            return "_folder = NULL";
        }

        /// <summary>
        /// Null when no web was set or the folders could not be loaded.
        /// </summary>
        public ISPFolderList GetChildFolders()
        {
            if (_web != null)
            {
                SPFolderList spFolderList = new SPFolderList();
                try
                {
                    // Load only queues the request; ExecuteQuery sends it, so fc can be enumerated
                    // only after that call.
                    FolderCollection fc = _web.Folders;
                    _web.Context.Load(fc);
                    _web.Context.ExecuteQuery();

                    foreach (Microsoft.SharePoint.Client.Folder folder in fc)
                    {
                        spFolderList.AddFolder(folder);
                    }
                }
                catch (Exception)
                {
                    return null;
                }

                return spFolderList;
            }

            return null;
        }

        public ISPFileList GetFiles()
        {
            // A web exposes no files at this level; callers reach files through the folders from
            // GetChildFolders.
            return null;
        }
    }
}
