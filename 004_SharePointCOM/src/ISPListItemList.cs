/*
 * COM collection of list items, read by zero-based index below GetCount.
 */
namespace SharePointCOM
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("2D1D0D75-9570-4544-9A6B-1947B200C215")]
    public interface ISPListItemList
    {
        ISPListItem GetByIndex(int zeroBasedIndex);
        int GetCount();
    }
}
