// Example: a COM client's part through SPFactory, on the SharePoint stand-in's sample sites. The
// sample is first copied to a work folder (the first argument, or one in the temp folder) that
// SP_STANDIN_ROOT then names, so the shipped sample stays as it is.
using System;
using System.IO;
using SharePointCOM;

namespace SharePointExample
{
    /// <summary>
    /// Runs the example's sections in a fixed order against one connector, printing what each call
    /// returns. The sections share the connection that Connect leaves open and the work folder held
    /// in _work.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Default site address. Connect ends by connecting to it again, so the later sections work
        /// on this site.
        /// </summary>
        const string Intranet = "http://intranet.contoso.local";
        /// <summary>
        /// Work folder chosen by Main. Files writes its local copies here, beside the copied sites.
        /// </summary>
        static string _work;

        static void Main(string[] args)
        {
            // Without an argument the work folder is a fixed folder under the temp path, so
            // consecutive runs reuse the same place.
            _work = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "SharePointExample");
            string sites = Path.Combine(_work, "sites");
            // Removing the previous copy undoes the changes the last run made, such as the
            // uploaded notes, the added field and items, so every run starts from the shipped
            // sample.
            if (Directory.Exists(sites))
                Directory.Delete(sites, true);
            Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SharePointSample"), sites);
            // Set before the connector is created below. The call changes only this process's
            // environment, so other processes are unaffected.
            Environment.SetEnvironmentVariable("SP_STANDIN_ROOT", sites);
            Console.WriteLine("Sites in " + sites);

            // Browse runs before Files, so its listing shows Shared Documents before Notes.txt is
            // uploaded. Files and Lists then change the copied sites.
            ISPConnector sp = new SPFactory().GetISPConnector();
            Connect(sp);
            Browse(sp);
            Files(sp);
            Lists(sp);
            UsersAndGroups(sp);
        }

        /// <summary>
        /// Tries several ways to connect and prints the result and the out error text of each:
        /// anonymous, a wrong password, an unknown site, two accounts, an online address with the
        /// fourth argument false and then true, and a personal site.
        /// </summary>
        static void Connect(ISPConnector sp)
        {
            // Each Init_2 overwrites this out value, and it is printed only right after the call
            // that set it.
            string error;
            Console.WriteLine("== Connect");
            // Operands of + are evaluated left to right, so GetConnectionName and GetSiteURL run
            // after Init and report the connection it just made. The same holds for every line
            // below.
            Console.WriteLine("Init, anonymous: " + sp.Init(Intranet, false) + "; name " + sp.GetConnectionName() + "; site " + sp.GetSiteURL());
            Console.WriteLine("Init_2, wrong password: " + sp.Init_2(Intranet, @"CONTOSO\alice", "wrong", false, out error) + "; " + error);
            Console.WriteLine("Init_2, unknown site: " + sp.Init_2("http://nowhere.contoso.local", @"CONTOSO\alice", "Alice-2013", false, out error) + "; " + error);
            Console.WriteLine("Init_2 as bob: " + sp.Init_2(Intranet, @"CONTOSO\bob", "Bob-2013", false, out error) + "; user " + sp.GetCurrentUser());
            Console.WriteLine("Init_2 as alice: " + sp.Init_2(Intranet, @"CONTOSO\alice", "Alice-2013", false, out error) + "; login " + sp.GetCurrentUserLogin()
                + "; Office 365 " + sp.IsOffice365());
            // The same account name and password against an online address. IsOffice365 is printed
            // again so it can be compared with the on-premises login above.
            Console.WriteLine("Init_2 online: " + sp.Init_2("https://contoso.sharepoint.com", "alice@contoso.com", "Alice-2013", false, out error)
                + "; Office 365 " + sp.IsOffice365() + "; name " + sp.GetConnectionName() + "; site " + sp.GetSiteURL() + "; user " + sp.GetCurrentUser());
            // The fourth argument of Init_2 is true here. The root folder list shows what that
            // connection sees.
            Console.WriteLine("Init_2 online, personal: " + sp.Init_2("https://contoso.sharepoint.com", "alice@contoso.com", "Alice-2013", true, out error)
                + "; name " + sp.GetConnectionName() + "; site " + sp.GetSiteURL() + "; folders " + Names(sp.GetFolderListByURL("/")));
            Console.WriteLine("Init_2 personal: " + sp.Init_2("http://my.contoso.local", @"CONTOSO\alice", "Alice-2013", true, out error)
                + "; user " + sp.GetCurrentUser() + "; folders " + Names(sp.GetFolderListByURL("/")));
            // Reconnects with the first account to the default site. Browse, Files, Lists and
            // UsersAndGroups use this connection; without it they would run on the personal site
            // connected just above.
            sp.Init_2(Intranet, @"CONTOSO\alice", "Alice-2013", false, out error);
        }

        /// <summary>
        /// Lists the root and Shared Documents folders by URL, then the folder object's child
        /// folders and files, then each child web with its own folders.
        /// </summary>
        static void Browse(ISPConnector sp)
        {
            Console.WriteLine("== Browse");
            // Names gives an empty string for a null list, so a URL with no folder list prints
            // nothing instead of throwing.
            Console.WriteLine("/: " + Names(sp.GetFolderListByURL("/")) + "; /Shared Documents: " + Names(sp.GetFolderListByURL("/Shared Documents")));
            ISPFolder docs = sp.GetFolderByURL("/Shared Documents");
            ISPFileList files = docs.GetFiles();
            Console.Write(docs.GetName() + " (" + docs.GetURL() + "): folders " + Names(docs.GetChildFolders()) + "; files");
            for (int i = 0; i < files.GetCount(); i++)
                Console.Write(" " + files.GetByIndex(i).GetName());
            // Child webs come back as an ISPFolderList, so each one is read through the same
            // folder calls plus IsChildWeb.
            ISPFolderList webs = sp.GetWebChildList();
            for (int i = 0; i < webs.GetCount(); i++)
                Console.Write("\nchild web " + webs.GetByIndex(i).GetName() + " (" + webs.GetByIndex(i).GetURL() + ", " + webs.GetByIndex(i).IsChildWeb()
                    + "): folders " + Names(webs.GetByIndex(i).GetChildFolders()));
            // Ends the line that Console.Write left open, also when there are no child webs.
            Console.WriteLine();
        }

        /// <summary>
        /// Takes one document through its life. It is uploaded twice, read, downloaded by object
        /// and by URL, checked out and in with new text, checked out and undone, replaced, and its
        /// versions are listed and downloaded. Then a version is restored and others deleted by
        /// label, and the document is recycled.
        /// </summary>
        static void Files(ISPConnector sp)
        {
            string error;
            string url = "/Shared Documents/Notes.txt";
            // local is rewritten before the upload, the check-in and the replace, so each of those
            // calls sends different text.
            string local = Path.Combine(_work, "Notes.txt");
            string copy = Path.Combine(_work, "copy.txt");
            Console.WriteLine("== Files");
            File.WriteAllText(local, "Notes, first text.\n");
            // Uploads the same file to the same URL twice to show what a repeated upload returns.
            // Both calls write error, and the right operand runs last, so only the second call's
            // error is printed.
            Console.WriteLine("UploadFile: " + sp.UploadFile(local, url, out error) + "; again: " + sp.UploadFile(local, url, out error) + "; " + error);
            // The rest of the method works through this one object, including the calls that
            // change the document.
            ISPFile file = sp.GetFileByURL(url, out error);
            // All these getters are read before any change, so this line shows the state right
            // after the uploads.
            Console.WriteLine(file.GetName() + " " + file.GetURL() + " v" + file.GetMajorVersion() + "." + file.GetMinorVersion() + ", " + file.GetLength()
                + " bytes, level " + file.GetLevel() + ", check-out " + file.GetCheckOutType() + ", created " + file.GetTimeCreated() + " by "
                + file.GetAuthor().GetTitle() + ", modified by " + file.GetModifiedBy().GetTitle() + ", locked by " + (file.GetLockedByUser() == null ? "nobody" : "someone"));
            // DownloadFile and DownloadFileByURL both write to copy, which is read back at once,
            // so each printed text belongs to the call just made.
            Console.WriteLine("DownloadFile: " + sp.DownloadFile(file, copy, out error) + "; " + File.ReadAllText(copy).Trim());
            Console.WriteLine("DownloadFileByURL: " + sp.DownloadFileByURL("/Shared Documents/Welcome.txt", copy, out error) + "; " + File.ReadAllText(copy).Trim());
            // The level is printed again after CheckOut so it can be compared with the one printed
            // above.
            Console.WriteLine("CheckOut: " + file.CheckOut(out error) + "; by " + file.GetCheckedOutByUser().GetTitle() + "; level " + file.GetLevel());
            File.WriteAllText(local, "Notes, second text.\n");
            // CheckIn receives the comment and the just-rewritten local file. The version numbers
            // and CheckInComment are read from the same object after it returns.
            Console.WriteLine("CheckIn: " + file.CheckIn("Second text", 1, local, out error) + error + "; v" + file.GetMajorVersion() + "." + file.GetMinorVersion()
                + " '" + file.CheckInComment() + "'");
            // A second check-out is undone at once. The check-out type printed last shows the
            // state after the undo.
            Console.WriteLine("CheckOut: " + file.CheckOut(out error) + "; UndoCheckOut: " + file.UndoCheckOut(out error) + error + "; check-out " + file.GetCheckOutType());
            File.WriteAllText(local, "Notes, third text.\n");
            // ReplaceFile works by URL with the third text, not through file.
            Console.WriteLine("ReplaceFile: " + sp.ReplaceFile(url, local, out error) + error);
            // PrintVersions returns the list it printed, so its first entry can be downloaded
            // without fetching the versions again.
            ISPFileVersionList versions = PrintVersions(file);
            Console.WriteLine("DownloadFileByVersion " + versions.GetByIndex(0).GetVersionLabel() + ": "
                + sp.DownloadFileByVersion(versions.GetByIndex(0), copy, out error) + "; " + File.ReadAllText(copy).Trim());
            // Only DeleteByLabel's error is printed, because it overwrites the one RestoreByLabel
            // set. The versions are printed again to show both changes.
            file.RestoreByLabel("1.0", out error);
            file.DeleteByLabel("2.0", out error);
            Console.WriteLine("RestoreByLabel 1.0, DeleteByLabel 2.0: " + error);
            PrintVersions(file);
            // A third label, 9.0, to print the error text it gives.
            file.DeleteByLabel("9.0", out error);
            Console.WriteLine("DeleteByLabel 9.0: " + error);
            // Recycle, Execute and a new GetFileByURL for the same URL run in that order. The null
            // test shows whether the document can still be found, and error then holds the text of
            // that lookup.
            Console.WriteLine("Recycle: " + file.Recycle(out error) + "; Execute: " + sp.Execute() + "; GetFileByURL: "
                + (sp.GetFileByURL(url, out error) == null ? "null" : "a file") + "; " + error);
        }

        /// <summary>
        /// Prints the list collection, creates and deletes a list, inspects the first list's items
        /// and fields, adds a field and two items, and finally prints the site user information
        /// list.
        /// </summary>
        static void Lists(ISPConnector sp)
        {
            string error, value;
            Console.WriteLine("== Lists");
            ISPListList lists = sp.GetListCollection();
            Console.Write("lists:");
            for (int i = 0; i < lists.GetCount(); i++)
                Console.Write(" " + lists.GetByIndex(i).GetTitle() + " (" + lists.GetByIndex(i).GetItemCount() + " items)");
            lists.CreateList("Expenses");
            // The creation is checked with IsExist on the same collection object that created it.
            Console.Write("\nCreateList Expenses, Execute: " + sp.Execute() + "; IsExist " + lists.IsExist("Expenses"));
            lists.DeleteList("Expenses");
            // The deletion is checked on a newly fetched collection rather than on lists.
            Console.WriteLine("; DeleteList, Execute: " + sp.Execute() + "; IsExist after reload " + sp.GetListCollection().IsExist("Expenses"));
            // Index 0 is used as tasks without checking its title. The names used below, such as
            // Due Date and Hours, are looked up in whichever list comes first.
            ISPList tasks = lists.GetByIndex(0);
            PrintItems(tasks);
            Console.WriteLine("fields -1: " + Names(tasks.GetFields(-1)) + "; default view: " + Names(tasks.GetFields(0))
                + "; internal name of 'Due Date': " + tasks.GetFields(-1).GetFieldInternalName("Due Date"));
            // AddField receives a type name and then Owner twice. The next line calls Execute
            // before reading the default view's fields again.
            tasks.AddField("Text", "Owner", "Owner");
            // The default view, argument 0, is printed again to show whether the new field joins
            // it.
            Console.WriteLine("AddField Owner, Execute: " + sp.Execute() + "; default view: " + Names(tasks.GetFields(0)));
            // Title and Owner are set directly, and Hours is set from text through
            // ParseAndSetFieldValue. Update comes after all values and before Execute.
            ISPListItem item = tasks.AddItem();
            item.SetFieldValue("Title", "Paint the office");
            item.SetFieldValue("Owner", "Bob");
            item.ParseAndSetFieldValue("Hours", "2.5");
            item.Update();
            // GetField returns a flag and gives the value through out value. The flag is printed
            // before the value.
            Console.WriteLine("AddItem, Update, Execute: " + sp.Execute() + "; GetField Title: " + item.GetField("Title", out value) + " " + value
                + "; ContentType " + item.ContentType());
            // A second item whose Hours text is not a number, to show what Execute returns for it.
            // Its Update is still called.
            ISPListItem bad = tasks.AddItem();
            bad.ParseAndSetFieldValue("Hours", "many");
            bad.Update();
            Console.WriteLine("AddItem with Hours 'many', Execute: " + sp.Execute());
            // The list is printed again to show which of the two new items were stored.
            PrintItems(tasks);
            // PrintItems tries the same four column names on every list, so this list shows only
            // those it has.
            PrintItems(sp.GetSiteUserInfoList());
        }

        /// <summary>
        /// Prints each user with the groups GetChilds gives for that user, then each group with the
        /// users GetChilds gives for it, so the membership can be compared from both sides.
        /// </summary>
        static void UsersAndGroups(ISPConnector sp)
        {
            Console.WriteLine("== Users and groups");
            ISPUserList users = sp.GetUserCollection();
            for (int i = 0; i < users.GetCount(); i++)
            {
                ISPUser user = users.GetByIndex(i);
                ISPGroupList groups = user.GetChilds();
                Console.Write(user.GetID() + " " + user.GetTitle() + " " + user.GetLoginName() + " " + user.GetEMail() + ", groups:");
                for (int j = 0; j < groups.GetCount(); j++)
                    Console.Write(" " + groups.GetByIndex(j).GetTitle());
                Console.WriteLine();
            }
            ISPGroupList all = sp.GetGroupCollection();
            for (int i = 0; i < all.GetCount(); i++)
            {
                ISPGroup group = all.GetByIndex(i);
                ISPUserList members = group.GetChilds();
                Console.Write(group.GetID() + " " + group.GetTitle() + " (" + group.GetDescription() + "), users:");
                for (int j = 0; j < members.GetCount(); j++)
                    Console.Write(" " + members.GetByIndex(j).GetTitle());
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Prints every version on one line, followed by the error from the lookup. The list is
        /// returned so Files can download its first entry.
        /// </summary>
        static ISPFileVersionList PrintVersions(ISPFile file)
        {
            string error;
            ISPFileVersionList versions = file.GetFileVersionCollection(out error);
            Console.Write("versions:");
            for (int i = 0; i < versions.GetCount(); i++)
            {
                ISPFileVersion v = versions.GetByIndex(i);
                Console.Write(" " + v.GetVersionLabel() + (v.IsCurrentVersion() ? " (current)" : "") + " '" + v.GetCheckInComment() + "' "
                    + v.GetSize() + " bytes by " + v.GetCreatedBy().GetTitle() + ";");
            }
            // Prints the lookup's error after the versions and ends the line; an empty or null
            // error just ends it.
            Console.WriteLine(error);
            return versions;
        }

        /// <summary>
        /// Prints one line per list: its title, a hidden mark and the item count, then for each
        /// item its display name, value count and whichever of four fixed columns GetField finds.
        /// </summary>
        static void PrintItems(ISPList list)
        {
            ISPListItemList items = list.GetListItems();
            Console.Write(list.GetTitle() + (list.IsHidden() ? " (hidden)" : "") + ", " + items.GetCount() + " items:");
            for (int i = 0; i < items.GetCount(); i++)
            {
                ISPListItem item = items.GetByIndex(i);
                Console.Write(" [" + item.GetDisplayName() + ", " + item.GetItemCount() + " values");
                foreach (string name in new[] { "Status", "Hours", "Owner", "Name" })
                {
                    string value;
                    // Columns are skipped when GetField returns false, so an item without them
                    // prints only its display name and count.
                    if (item.GetField(name, out value))
                        Console.Write(", " + name + " " + value);
                }
                Console.Write("]");
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Joins the folder names with commas. A null list gives an empty string because the null
        /// test is part of the loop condition.
        /// </summary>
        static string Names(ISPFolderList list)
        {
            string names = "";
            for (int i = 0; list != null && i < list.GetCount(); i++)
                names += (i > 0 ? ", " : "") + list.GetByIndex(i).GetName();
            return names;
        }

        /// <summary>
        /// The same join for fields, using each field's title instead of a name.
        /// </summary>
        static string Names(ISPFieldList list)
        {
            string names = "";
            for (int i = 0; list != null && i < list.GetCount(); i++)
                names += (i > 0 ? ", " : "") + list.GetByIndex(i).GetTitle();
            return names;
        }

        /// <summary>
        /// Copies a folder tree recursively, subfolders before files. File.Copy without the
        /// overwrite flag throws when a target file already exists, which is why Main deletes the
        /// old copy first.
        /// </summary>
        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        }
    }
}
