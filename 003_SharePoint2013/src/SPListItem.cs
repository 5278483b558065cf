/*
 * Wraps a list item, either a new one added to a list or an existing one, and exposes reading and
 * writing of its field values as strings through ISPListItem. Field writes and Update only queue
 * changes on the item's client context. This class runs ExecuteQuery only in ContentType, so
 * saving a new or edited item depends on the caller's context sending the batch. Several members
 * swallow exceptions and return empty or false results.
 */
using System;
using Microsoft.SharePoint.Client;

using SharePointCOM;

namespace SharePoint2013
{
    public class SPListItem : ISPListItem
    {

        #region

        private Microsoft.SharePoint.Client.ListItem _listItem;
        /// <summary>
        /// Created for every instance but used only by the list constructor, where AddItem gets
        /// default creation values.
        /// </summary>
        private readonly ListItemCreationInformation _itemCreateInfo = new ListItemCreationInformation(); 

        public SPListItem(List list)
        {
            _listItem = list.AddItem(_itemCreateInfo);
        }
        public SPListItem(ListItem listItem) 
        {
            _listItem = listItem;
        }
        #endregion Constructor

        public int GetItemCount()
        {
            // Counts the item's field values, not list items, and gives 0 when FieldValues is
            // null.
            return _listItem.FieldValues == null ? 0 : _listItem.FieldValues.Count;
         }

        public string GetDisplayName()
        {
            return _listItem.DisplayName;
        }

        /// <summary>
        /// Returns true with the value's string form only when the field exists and is non-null;
        /// for example, a field holding 5 gives "5" and true. A missing field, a null value or an
        /// exception all give false with an empty string.
        /// </summary>
        public bool GetField(string fieldName, out string fieldValue)
        {
            try
            {
                object obj;
                if ((_listItem.FieldValues != null) && _listItem.FieldValues.TryGetValue(fieldName, out obj))
                {
                    if (obj == null)
                    {
                        fieldValue = "";
                        return false;
                    }
                    fieldValue = obj.ToString();
                    return true;
                }
            }
            catch (Exception exception)
            {}
            fieldValue = "";
            return false;
        }

        public void ParseAndSetFieldValue( string fieldName, string value)
        {
            // Unlike SetFieldValue, exceptions raised here are not caught.
            _listItem.ParseAndSetFieldValue(fieldName, value);
        }

        public void SetFieldValue(string name, string value)
        {
            try
            {
                // A null or empty name is ignored, and any exception from the assignment is
                // swallowed, so a failed write leaves no trace for the caller.
                if (!string.IsNullOrEmpty(name))
                {
                    _listItem[name] = value;
                }
            }
            catch (Exception ex)
            {}
        }

        public void Update()
        {
            try
            {
                // Only queues the update; it is saved when the context next runs ExecuteQuery.
                _listItem.Update();
            }
            catch (Exception ex)
            {}
        }

        public string ContentType()
        {
            try
            {
               // ExecuteQuery sends every request pending on the context, so any queued field
               // changes and Update go to the server with this load; on failure the empty string
               // is returned.
               _listItem.Context.Load(_listItem.ContentType);
            _listItem.Context.ExecuteQuery();
            return _listItem.ContentType.Name; 
            }
            catch (Exception ex)
            {}
            return "";
        }
    }
}
