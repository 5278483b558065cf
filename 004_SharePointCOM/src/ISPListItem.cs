/*
 * COM view of one list item. Field values are read through GetField, whose bool result comes with
 * the out value, and written through the two setters and Update.
 */
using System.Runtime.InteropServices;

namespace SharePointCOM
{
    [ComVisible(true)]
    [Guid("A7A5E94E-9044-4D6A-B2BA-76E4E1A433F4")]
    public interface ISPListItem
    {
        string GetDisplayName();
        int GetItemCount();
        bool GetField(string fieldName, out string fieldValue);
        void ParseAndSetFieldValue( string fieldName, string value);
        void SetFieldValue(string fieldName, string value);
        void Update();
        string ContentType();
    }
}
