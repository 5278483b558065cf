/*
 * COM view of a server file: its metadata, related users, versions and check-out state, plus
 * check-in, check-out, undo, recycle, and restore or delete by version label. These actions return
 * an int or nothing and pass any failure text through an out error string. Timestamps come back as
 * strings.
 */
using System;
using System.Runtime.InteropServices;

namespace SharePointCOM
{
    [ComVisible(true)]
    [Guid("4EFFE759-5052-45B0-86CD-08ED4442BCE1")]
    public interface ISPFile
    {
        ISPUser GetAuthor();
        ISPUser GetCheckedOutByUser();
        ISPUser GetLockedByUser();
        ISPUser GetModifiedBy();
        string GetName();
        string GetURL();
        string GetTitle();
        string CheckInComment();
        int GetCheckOutType();
        int GetLevel();
        int GetMajorVersion();
        int GetMinorVersion();
        string GetTimeCreated();
        string GetTimeLastModified();
        int CheckIn(string comment, int chInType, string localFilePath, out string error);
        int CheckOut(out string error);
        int UndoCheckOut( out string error);
        int Recycle( out string error);
        ISPFileVersionList GetFileVersionCollection( out string error);
        void RestoreByLabel( string fileLabel, out string error);
        void DeleteByLabel(string fileLabel, out string error);
        
        long GetLength();
    }
}
