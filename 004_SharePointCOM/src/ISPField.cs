/*
 * COM view of one list field: its display title, internal name, type name and hidden flag.
 */
using System.Runtime.InteropServices;
using System;

namespace SharePointCOM
{
    [ComVisible(true)]
    [Guid("606BCAED-1161-4B8C-99C8-229DDA678B60")]
    public interface ISPField
    {
        string GetTitle();
        string GetInternalName();
        string GetTypeAsString();
        bool IsHidden();
    }
}
