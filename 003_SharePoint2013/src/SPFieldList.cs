/*
 * Holds client Field objects in insertion order for ISPFieldList and wraps one in a new SPField on
 * each GetByIndex call.
 */
using Microsoft.SharePoint.Client;
using SharePointCOM;
using System.Collections.Generic;

namespace SharePoint2013
{
    public class SPFieldList : ISPFieldList
    {
        List<Field> _list;

        public SPFieldList()
        {
            this._list = new List<Field>();
        }

        public ISPField GetByIndex(int zeroBasedIndex)
        {
            return new SPField(_list[zeroBasedIndex]);
        }

        public int GetCount()
        {
            return _list.Count;
        }

        public void AddField(Field f)
        {
            this._list.Add(f);
        }

        /// <summary>
        /// Returns a field's InternalName only when its Title equals displayName exactly and the
        /// name contains a space. Otherwise, or when no field matches, the display name comes back
        /// unchanged. For example, "Due Date" gives the matching field's internal name, but
        /// "Status" is returned as is.
        /// </summary>
        public string GetFieldInternalName(string displayName)
        {

            foreach (var field in this._list)
            {
                if (field.Title == displayName)
                {
                    // by Title
                    if (displayName.Contains(" "))
                        return field.InternalName;
                }
            }

            return displayName;
        }
    }
}
