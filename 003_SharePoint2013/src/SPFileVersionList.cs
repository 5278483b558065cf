/*
 * Keeps FileVersion objects added by the caller for indexed reading. It also keeps the
 * FileVersionCollection given to the constructor, on which restore and delete by label are
 * requested.
 */
using Microsoft.SharePoint.Client;
using SharePointCOM;
using System.Collections.Generic;

namespace SharePoint2013
{
    public class SPFileVersionList : ISPFileVersionList
    {
        List<FileVersion> _list;
        FileVersionCollection _fvColl;

        public SPFileVersionList(FileVersionCollection fvColl)
        {
            this._fvColl = fvColl;
            this._list = new List<FileVersion>();
        }

        public void AddFileVersion(FileVersion fv)
        {
            this._list.Add(fv);
        }

        public ISPFileVersion GetByIndex(int zeroBasedIndex)
        {
            return new SPFileVersion(_list[zeroBasedIndex]);
        }

        public int GetCount()
        {
            return _list.Count;
        }

        /// <summary>
        /// The restore is requested on the collection's client context, and any exception raised by
        /// the call is swallowed.
        /// </summary>
        public void RestoreByLabel(string label)
        {
            try
            {
                this._fvColl.RestoreByLabel(label);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Works like RestoreByLabel with errors ignored, and the cached _list is left unchanged.
        /// </summary>
        public void DeleteByLabel(string label)
        {
            try
            {
                this._fvColl.DeleteByLabel(label);
            }
            catch
            {

            }
        }
    }
}
