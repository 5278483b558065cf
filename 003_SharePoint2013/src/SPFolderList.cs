/*
 * SPFolderList and SPChildWebList both implement ISPFolderList in the same way. SPFolderList holds
 * Folder objects and wraps each as SPFolder, while SPChildWebList holds Web objects and wraps each
 * as SPChildWeb. This lets child sites be walked through the folder interface, and both classes
 * build a new wrapper on each GetByIndex call.
 */
using Microsoft.SharePoint.Client;
using SharePointCOM;
using System.Collections.Generic;

namespace SharePoint2013
{
    public class SPFolderList : ISPFolderList
    {
        List<Folder> _list;

        public SPFolderList()
        {
            this._list = new List<Folder>();
        }

        public void AddFolder(Folder f)
        {
            this._list.Add(f);
        }

        public ISPFolder GetByIndex(int zeroBasedIndex)
        {
            return new SPFolder(_list[zeroBasedIndex]);
        }

        public int GetCount()
        {
            return _list.Count;
        }
    }

    public class SPChildWebList : ISPFolderList
    {
        List<Web> _list;

        public SPChildWebList()
        {
            this._list = new List<Web>();
        }

        public void AddFolder(Web f)
        {
            this._list.Add(f);
        }

        public ISPFolder GetByIndex(int zeroBasedIndex)
        {
            return new SPChildWeb(_list[zeroBasedIndex]);
        }

        public int GetCount()
        {
            return _list.Count;
        }
    }
}
