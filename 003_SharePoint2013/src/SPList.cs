/*
 * Wraps a client List behind ISPList. Reading methods either return properties already on the
 * wrapped object, or load a query and call ExecuteQuery at once. GetListItems fills an
 * SPListItemList and GetFields fills an SPFieldList. SetTitle and AddField only change the object
 * or queue work on the context. The methods that check _list return null, or do nothing, when the
 * parameterless constructor was used.
 */
using Microsoft.SharePoint.Client;
using SharePointCOM;
using System;
using System.Collections.Generic;

namespace SharePoint2013
{
    public class SPList : ISPList
    {
        List _list;

        public SPList()
        { }

        public SPList(List list)
        {
            _list = list;
        }

        public Guid GetID()
        {
            return _list.Id;
        }

        public bool IsHidden()
        {
            return _list.Hidden;
        }

        public string GetTitle()
        {
            return _list.Title;
        }

        /// <summary>
        /// Only the client-side property changes; the server sees the new title once the list is
        /// updated and the context executes a query.
        /// </summary>
        public void SetTitle(string title)
        {
            _list.Title = title;
        }

        /// <summary>
        /// Get List's item counts
        /// </summary>
        public int GetItemCount()
        {
            return _list.ItemCount;
        }

        /// <summary>
        /// Get List's items as ISPItemList type
        /// </summary>
        public ISPListItemList GetListItems()
        {
            if (this._list != null)
            {
                // CreateAllItemsQuery asks for all items, including those inside folders, in a
                // single query.
                var query = CamlQuery.CreateAllItemsQuery();
                ListItemCollection listItems = this._list.GetItems(query);
                // The list and its items are loaded in the same batch, so one ExecuteQuery fetches
                // both.
                this._list.Context.Load(this._list);
                this._list.Context.Load(listItems);
                _list.Context.ExecuteQuery();
                if (listItems != null)
                {
                    SPListItemList spListItems = new SPListItemList();
                    foreach (ListItem listItem in listItems)
                    {
                        spListItems.AddList(listItem);
                    }
                    return spListItems;
                }
            }
            return null;
        }

        /// <summary>
        /// A mode of -1 returns every field of the list. Any other value returns the default view's
        /// fields in view order. Null is returned when no list is wrapped, when no view is the
        /// default, or when any server call throws, because the catch swallows the exception.
        /// </summary>
        public ISPFieldList GetFields(int mode)
        {
            if (this._list != null)
            {
                try
                {
                    var listFields = this._list.Fields;
                    this._list.Context.Load(listFields);
                    _list.Context.ExecuteQuery();
                    if (listFields != null)
                    {
                        SPFieldList spFields = new SPFieldList();
                        // mode -1 is all fields
                        if (mode == -1)
                        {
							
                            foreach (var f in listFields)
                            {
                                spFields.AddField(f);
                            }
                            return spFields;
                        }
                        // get SPDefaulView 
                        var Views = _list.Views;
                        this._list.Context.Load(Views);
                        _list.Context.ExecuteQuery();
                        if (Views != null)
                        {
                            foreach (var view in Views)
                            {
                                if (view.DefaultView)
                                {
                                    var viewFields = view.ViewFields;
                                    this._list.Context.Load(viewFields);
                                    _list.Context.ExecuteQuery();

                                    // ViewFields yields field names as strings. For each name, the
                                    // first list field whose Title or InternalName equals it is
                                    // added and the inner search stops, and names with no match
                                    // are skipped. For example, view names [Modified, Title] add
                                    // those two fields in that order.
                                    foreach (var title in viewFields)
                                    {
                                        foreach (var f in listFields)
                                        {
                                            if (f.Title == title || f.InternalName == title) 
                                            {
                                                spFields.AddField(f);
                                                break;
                                            }
                                        }
                                    }
                                    return spFields;
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                { }
            }
            return null;
        }

        public void AddField(string type, string displayName, string name)
        {
            if (this._list != null)
            {
                FieldCollection fields = this._list.Fields;
                // The display name and name are escaped for XML, while the type is inserted as
                // given. For example, the display name R&D becomes R&amp;D inside the attribute.
                string fieldXml = string.Format("<Field Type='{0}' DisplayName='{1}' Name='{2}' />", type, System.Security.SecurityElement.Escape(displayName), System.Security.SecurityElement.Escape(name));
                // Passing true adds the new field to the default view. The call is only queued, so
                // the field exists once the context executes a query.
                fields.AddFieldAsXml(fieldXml, true, AddFieldOptions.DefaultValue);
            }
        }

        /// <summary>
        /// Add listItem
        /// </summary>
        public void AddItem(string name, string value)
        {
            if (this._list != null)
            {
                // Builds a new item through SPListItem on this list, sets one field and calls the
                // wrapper's Update.
                SPListItem item = new SPListItem(this._list);
                item.SetFieldValue(name, value);
                item.Update();
            }
        }

        /// <summary>
        /// Returns a new SPListItem built on the list for the caller to fill, or null when no list
        /// is wrapped.
        /// </summary>
        public ISPListItem AddItem()
        {
            if (this._list != null)
            {
                return new SPListItem(this._list);
            }
            return null;
        }
    }
}
