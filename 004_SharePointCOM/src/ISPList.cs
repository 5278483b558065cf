/*
 * COM view of a SharePoint list: its ID, title, visibility and item count, access to its items and
 * fields, and methods that add fields or items.
 */
namespace SharePointCOM
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("F9AA128B-7405-4BF8-A23B-61D01C2DCAFF")]
    public interface ISPList
    {
        Guid GetID();
        bool IsHidden();
        string GetTitle();
        void SetTitle(string title);
        int GetItemCount();
        ISPListItemList GetListItems();
        ISPFieldList GetFields(int mode);
        void AddField(string type, string displayName, string name);
        ISPListItem AddItem();
    }
}
