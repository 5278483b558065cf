/*
 * Collects client File objects in insertion order and serves them through ISPFileList. A new
 * SPFile wrapper is built on each GetByIndex call, and an index out of range throws from List<T>.
 */
using Microsoft.SharePoint.Client;
using SharePointCOM;
using System.Collections.Generic;

namespace SharePoint2013
{
    public class SPFileList : ISPFileList
    {
        List<File> _list;

        public SPFileList()
        {
            this._list = new List<File>();
        }

        public void AddFile(File f)
        {
            this._list.Add(f);
        }

        public ISPFile GetByIndex(int zeroBasedIndex)
        {
            return new SPFile(_list[zeroBasedIndex]);
        }

        public int GetCount()
        {
            return _list.Count;
        }
    }
}
