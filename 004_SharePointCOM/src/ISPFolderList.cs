/*
 * COM collection of folders, read by zero-based index below GetCount.
 */
namespace SharePointCOM
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("12B8E196-DAED-490C-8F81-178F524E154C")]
    public interface ISPFolderList
    {
        ISPFolder GetByIndex(int zeroBasedIndex);
        int GetCount();
    }
}
