/*
 * COM node of a site's folder tree: its name, URL, child folders and files, and a child-web flag.
 */
namespace SharePointCOM
{
    using System.Runtime.InteropServices;
    using System;

    [ComVisible(true)]
    [Guid("6CE83509-FAA0-491C-892B-2DC6065E604E")]
    public interface ISPFolder
    {
        string GetName();
        string GetURL();
        ISPFolderList GetChildFolders();
        ISPFileList GetFiles();
        bool IsChildWeb();
    }
}
