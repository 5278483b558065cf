/*
 * Exposes a client FileVersion through ISPFileVersion. Most getters read the wrapped object's
 * properties directly, while GetCreatedBy loads the CreatedBy user with its own server round trip.
 */
using Microsoft.SharePoint.Client;
using SharePointCOM;

namespace SharePoint2013
{
    public class SPFileVersion : ISPFileVersion
    {

        FileVersion _fileVersion;

        public SPFileVersion()
        { }

        public SPFileVersion(FileVersion FileVersion)
        {
            _fileVersion = FileVersion;
        }

        public string GetCheckInComment()
        {
            return _fileVersion.CheckInComment;
        }

        public string GetCreated()
        {
            // Created is formatted with DateTime.ToString, so the text follows the current
            // culture.
            return _fileVersion.Created.ToString();
        }

        /// <summary>
        /// Any failure while loading or executing the query is swallowed and turned into a null
        /// return, so callers must check for null.
        /// </summary>
        public ISPUser GetCreatedBy()
        {
            try
            {
                _fileVersion.Context.Load(_fileVersion.CreatedBy);
                _fileVersion.Context.ExecuteQuery();
                return new SPUser(_fileVersion.CreatedBy);
            }
            catch
            { }
            return null;
        }

        public int GetID()
        {
            return _fileVersion.ID;
        }

        public bool IsCurrentVersion()
        {
            return _fileVersion.IsCurrentVersion;
        }

        public string GetURL()
        {
            return _fileVersion.Url;
        }

        public string GetVersionLabel()
        {
            return _fileVersion.VersionLabel;
        }

        public int GetSize()
        {
            return _fileVersion.Size;
        }
    }
}
