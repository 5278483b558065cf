/*
 * Indexed COM collection of fields that can also look up a field's internal name from its display
 * name.
 */
namespace SharePointCOM
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("CFAA5270-2D06-4308-B7F8-D60ED29543B2")]
    public interface ISPFieldList
    {
        ISPField GetByIndex(int zeroBasedIndex);
        int GetCount();
        string GetFieldInternalName(string displayName);
    }
}
