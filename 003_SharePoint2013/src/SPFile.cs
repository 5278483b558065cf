/*
 * Wraps a single SharePoint client-object-model file so that callers of ISPFile get plain strings,
 * integer codes and wrapper objects instead of client types. Each method works on the file held in
 * _file. When a method needs server data or makes a change, it queues the request on that file's
 * client context and runs ExecuteQuery itself, so every such call is a separate round trip.
 * Methods that send requests catch failures and report them as null, or as a status code with the
 * message in error. Plain property readers do not catch.
 */
using System;
using SharePointCOM;
using File = Microsoft.SharePoint.Client.File;
using Microsoft.SharePoint.Client;

 
 namespace SharePoint2013
{
    public class SPFile : ISPFile
    {
        /// <summary>
        /// The wrapped client file, left null by the parameterless constructor; then GetName
        /// returns the text "_file = NULL", property readers throw, and the methods with try blocks
        /// report failure instead.
        /// </summary>
        private File _file;
        public SPFile()
        {
        }

        public SPFile(File file)
        {
            _file = file;
        }

        public string GetName()
        {
            return _file != null ? _file.Name : "_file = NULL" ;
        }

        public ISPUser GetAuthor()
        {
            try
            {
                // Loads the Author user object and runs the query in one round trip; if _file is
                // null or the request fails, the catch returns null rather than throwing.
                _file.Context.Load(_file.Author);
                _file.Context.ExecuteQuery();
                return new SPUser(_file.Author);
            }
            catch
            {
                return null;
            }
        }

        public ISPUser GetCheckedOutByUser()
        {
            try
            {
                // Reading CheckOutType needs that property already loaded on the client object,
                // otherwise the read throws; the method also ends with null when the file is not
                // checked out or the request fails.
                if (_file.CheckOutType != CheckOutType.None)
                {
                    _file.Context.Load(_file.CheckedOutByUser);
                    _file.Context.ExecuteQuery();
                    if (_file.CheckedOutByUser != null)
                    {
                        return new SPUser(_file.CheckedOutByUser);
                    }
                }
            }
            catch (Exception ex)
            {}

            return null;
        }

        public ISPUser GetLockedByUser()
        {
            try
            {
                _file.Context.Load(_file.LockedByUser);
                _file.Context.ExecuteQuery();
                // Null when no user holds the lock, as well as when loading fails.
                return _file.LockedByUser != null ? new SPUser(_file.LockedByUser) : null;
            }
            catch
            {
                return null  ;
            }
        }

        public ISPUser GetModifiedBy()
        {
            try
            {
                // Same pattern as GetAuthor: one round trip, null on any failure.
                _file.Context.Load(_file.ModifiedBy);
                _file.Context.ExecuteQuery();
                return new SPUser(_file.ModifiedBy);
            }
            catch
            {
                return null;
            }
        }

        public string CheckInComment()
        {
            return _file.CheckInComment;
        }

        public string GetURL()
        {
            return _file.ServerRelativeUrl;
        }

        public int GetCheckOutType()
        {
            // Maps the client enum to fixed codes for callers: None gives 0, Offline 1, Online 2,
            // and any other value -1.
            switch (_file.CheckOutType)
            {
                case CheckOutType.None:
                    return 0;
                case CheckOutType.Offline:
                    return 1;
                case CheckOutType.Online:
                    return 2;
                default:
                    return -1;
            }
        }

        public int GetLevel()
        {
            // Checkout gives 0, Draft 1, Published 2, and anything else -1; callers compare
            // against these codes, not the enum.
            switch (_file.Level)
            {
                case FileLevel.Draft:
                    return 1;
                case FileLevel.Published:
                    return 2;
                case FileLevel.Checkout:
                    return 0;
                default:
                    return -1;
            }
        }
        public long GetLength()
        {
            return _file.Length;
        }

        public int GetMajorVersion()
        {
            return _file.MajorVersion;
        }
        public int GetMinorVersion()
        {
            return _file.MinorVersion;
        }
        public string GetTitle()
        {
            return _file.Title;
        }
       public string GetTimeCreated()
        {
            // DateTime.ToString() with no format uses the current culture, so the text differs
            // between machines with different regional settings.
            return _file.TimeCreated.ToString();
        }

        public string GetTimeLastModified()
        {
            return _file.TimeLastModified.ToString();
        }

        /// <summary>
        /// Uploads the local file's bytes over the server copy, then checks it in; chInType is cast
        /// straight to CheckinType, so it must hold one of that enum's numeric values. Returns 0 on
        /// success, or 1 with the exception message in error.
        /// </summary>
        public int CheckIn(string comment, int chInType, string localFilePath, out string error)
        {
            error = "";
            var binInfo = new FileSaveBinaryInformation();
            try
            {

                // If opening the local file throws, ContentStream stays null and the finally block
                // has nothing to close.
                binInfo.ContentStream = System.IO.File.OpenRead(localFilePath);

                // SaveBinary is only queued; the following ExecuteQuery sends it, so the new
                // content is on the server before the check-in request is made.
                _file.SaveBinary(binInfo);
                _file.Context.Load(_file);
                _file.Context.ExecuteQuery();
                
                // CheckIn is queued and sent on its own, then the file is reloaded so later
                // property reads on _file see the checked-in state.
                _file.CheckIn(comment, (CheckinType)chInType); 
                _file.Context.ExecuteQuery();
                _file.Context.Load(_file);
                _file.Context.ExecuteQuery();

                return 0;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return 1;
            }
            finally
            {
                // Release the stream;
                if (binInfo.ContentStream != null)
                {
                    // The stream must stay open until ExecuteQuery has sent its content, so it is
                    // closed here on both success and failure.
                    binInfo.ContentStream.Close();
                }
            }
        }

        /// <summary>
        /// Returns 0 when this call checks the file out, 1 when CheckOutType shows it is already
        /// checked out and nothing is sent, and 2 with the message in error when anything throws.
        /// </summary>
        public int CheckOut(out string error)
        {
            try
            {
                error = "";
                if (_file.CheckOutType == CheckOutType.None)
                {
                    _file.CheckOut();
                    _file.Context.Load(_file);
                    _file.Context.ExecuteQuery();
                    
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return 2;
        }

        public int UndoCheckOut(out string error)
        {
            try
            {
                error = "";
                // Queued and sent together with a reload of the file; 0 on success, 1 with the
                // message in error on failure.
                _file.UndoCheckOut();
                _file.Context.Load(_file);
                _file.Context.ExecuteQuery();
                
                return 0;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return 1;
            }
        }

        /// <summary>
        /// Moves the file to the recycle bin at once; returns 0 on success, 1 with the message in
        /// error on failure.
        /// </summary>
        public int Recycle( out string error )
        {
            try
            {
                error = "";
                _file.Recycle();
                // Recycle is only queued on the context until this call sends it.
                _file.Context.ExecuteQuery();
                return 0;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return 1;
            }
        }

        public ISPFileVersionList GetFileVersionCollection(out string error)
        {
            try
            {
                error = "";
                // The version collection is loaded in one round trip, and each loaded FileVersion
                // is then added to the wrapper built from that collection; on failure null is
                // returned and error holds the message.
                var fileVersionCollection = _file.Versions;
                _file.Context.Load(fileVersionCollection);
                _file.Context.ExecuteQuery();

                var spFileVersionList = new SPFileVersionList(fileVersionCollection);

                foreach (FileVersion fileVersion in fileVersionCollection)
                {
                    spFileVersionList.AddFileVersion(fileVersion);
                }
                return spFileVersionList;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Restores the version with the given label; error stays empty on success and holds the
        /// exception message on failure, which is the only way a caller can tell the two apart.
        /// </summary>
        public void RestoreByLabel(String fileLabel, out string error)
        {
            try
            {
                error = "";
                var fileVersionCollection = _file.Versions;
                _file.Context.Load(fileVersionCollection);
                _file.Context.ExecuteQuery();

                fileVersionCollection.RestoreByLabel(fileLabel);


                // This second ExecuteQuery is what sends the queued RestoreByLabel and refreshes
                // the collection; without it the restore would never reach the server.
                _file.Context.Load(fileVersionCollection);
                _file.Context.ExecuteQuery();
                

            }
            catch (Exception ex)
            {
                error = ex.Message;
          
            }
        }

        /// <summary>
        /// Same steps as RestoreByLabel, with the second query sending the queued deletion of the
        /// labelled version; failure is reported only through error.
        /// </summary>
        public void DeleteByLabel(String fileLabel, out string error)
        {
            try
            {
                error = "";
                var fileVersionCollection = _file.Versions;
                _file.Context.Load(fileVersionCollection);
                _file.Context.ExecuteQuery();

                fileVersionCollection.DeleteByLabel(fileLabel);

                _file.Context.Load(fileVersionCollection);
                _file.Context.ExecuteQuery();

               
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
        }
 
    }
}
