/*
 * Walks through the main uses of the SharePointCOM connector, each test on a fresh copy of the
 * sample sites and a new ISPConnector from the SiteTest base. Most tests sign in through Connect,
 * then browse folders, move file versions, change lists or read users and groups. List, item and
 * recycle changes are followed by Execute, which returns whether they were applied. ComClient
 * repeats the sign-in from a separate AppDomain whose base folder holds a copy of SharePointCOM's
 * build output, to show which DLL a COM client loads.
 */
using System;
using System.IO;
using System.Linq;
using SharePointCOM;
using Xunit;

namespace SharePoint.Tests
{
    /// <summary>
    /// One test per use of the connector, as a COM client runs it through SPFactory's connector.
    /// </summary>
    public class ConnectorTests : SiteTest
    {
        /// <summary>
        /// A domain login gets an empty error on success; the connection name is the first label of
        /// the host, and an on-premises address is not Office 365.
        /// </summary>
        [Fact]
        public void SignsInWithNameAndPassword()
        {
            string error;
            Assert.True(Sp.Init_2(Intranet, @"CONTOSO\alice", "Alice-2013", false, out error));
            Assert.Equal("", error);
            Assert.Equal("intranet", Sp.GetConnectionName());
            Assert.Equal(Intranet, Sp.GetSiteURL());
            Assert.Equal(@"CONTOSO\alice", Sp.GetCurrentUserLogin());
            Assert.False(Sp.IsOffice365());
        }

        // A COM client that registers SharePointCOM.dll from its build output (here a copy of that
        // folder, with the client beside it) gets the connector laid out there.
        [Fact]
        public void ConnectThroughSharePointCOMOutput()
        {
            // Trimming the trailing separator lets GetFileName and GetDirectoryName yield the last
            // two folder names of the test output, which are reused under SharePointCOM's own bin
            // folder.
            string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string client = Path.Combine(Work, "client");
            Copy(Path.Combine(bin, "..", "..", "..", "..", "..", "004_SharePointCOM", "src", "bin", Path.GetFileName(Path.GetDirectoryName(bin)), Path.GetFileName(bin)), client);
            // The test assembly is copied in so the new domain can load ComClient from its own
            // base folder.
            File.Copy(typeof(ComClient).Assembly.Location, Path.Combine(client, "SharePoint.Tests.dll"));
            // ApplicationBase makes the new domain resolve SharePointCOM.dll from the client
            // folder, not from the test output.
            AppDomain domain = AppDomain.CreateDomain("COM client", null, new AppDomainSetup { ApplicationBase = client });
            try
            {
                ComClient com = (ComClient)domain.CreateInstanceAndUnwrap(typeof(ComClient).Assembly.FullName, typeof(ComClient).FullName);
                // The answer names the DLL the factory came from, proving the copy beside the
                // client was used, and the connection name, proving the sign-in worked.
                Assert.Equal(Path.Combine(client, "SharePointCOM.dll") + ": intranet", com.Connect(Intranet));
            }
            finally
            {
                // Unloading in finally releases the domain even when the assert fails.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Folder URLs are site-relative; child webs come from GetWebChildList and report
        /// IsChildWeb.
        /// </summary>
        [Fact]
        public void Browse()
        {
            Connect();
            Assert.Equal(new[] { "Shared Documents" }, Names(Sp.GetFolderListByURL("/")));
            Assert.Equal(new[] { "Reports" }, Names(Sp.GetFolderListByURL("/Shared Documents")));
            ISPFolder reports = Sp.GetFolderByURL("/Shared Documents/Reports");
            Assert.Equal("/Shared Documents/Reports", reports.GetURL());
            Assert.Equal("Q1.txt", reports.GetFiles().GetByIndex(0).GetName());
            ISPFolder web = Sp.GetWebChildList().GetByIndex(0);
            Assert.True(web.IsChildWeb());
            Assert.Equal("Projects", web.GetName());
            Assert.Equal(new[] { "Documents" }, Names(web.GetChildFolders()));
        }

        [Fact]
        public void Files()
        {
            string error;
            string url = "/Shared Documents/Notes.txt";
            string copy = Path.Combine(Work, "copy.txt");
            Connect();
            // Uploading to a new URL creates the file, whose author is the signed-in user's
            // display name.
            Assert.True(Sp.UploadFile(Local("notes.txt", "first"), url, out error), error);
            ISPFile file = Sp.GetFileByURL(url, out error);
            Assert.Equal("Alice Smith", file.GetAuthor().GetTitle());
            Assert.True(Sp.DownloadFile(file, copy, out error));
            Assert.Equal("first", File.ReadAllText(copy));

            // Check-out and check-in return 0 on success, and checking in new content raises the
            // major version to 2.
            Assert.Equal(0, file.CheckOut(out error));
            Assert.Equal(0, file.CheckIn("second", 1, Local("notes.txt", "second"), out error));
            Assert.Equal(2, file.GetMajorVersion());
            Assert.Equal(0, file.CheckOut(out error));
            Assert.Equal(0, file.UndoCheckOut(out error));
            // ReplaceFile adds a third major version, so the history lists 1.0, 2.0 and 3.0 in
            // that order.
            Assert.True(Sp.ReplaceFile(url, Local("notes.txt", "third"), out error), error);

            ISPFileVersionList versions = file.GetFileVersionCollection(out error);
            Assert.Equal(new[] { "1.0", "2.0", "3.0" }, Enumerable.Range(0, versions.GetCount()).Select(i => versions.GetByIndex(i).GetVersionLabel()));
            // Index 1 is version 2.0, whose content was second.
            Assert.True(Sp.DownloadFileByVersion(versions.GetByIndex(1), copy, out error), error);
            Assert.Equal("second", File.ReadAllText(copy));

            // Restoring 1.0 brings its content back as current, and the delete of 2.0 reports no
            // error.
            file.RestoreByLabel("1.0", out error);
            file.DeleteByLabel("2.0", out error);
            Assert.Equal("", error);
            Assert.True(Sp.DownloadFileByURL(url, copy, out error));
            Assert.Equal("first", File.ReadAllText(copy));
            Assert.Equal(3, file.GetFileVersionCollection(out error).GetCount());

            // Recycle returns 0; once Execute has run, GetFileByURL returns null.
            Assert.Equal(0, file.Recycle(out error));
            Assert.True(Sp.Execute());
            Assert.Null(Sp.GetFileByURL(url, out error));
        }

        [Fact]
        public void Lists()
        {
            string value;
            Connect();
            ISPListList lists = Sp.GetListCollection();
            // CreateList and DeleteList take effect at Execute, and a fresh GetListCollection call
            // then sees the change.
            lists.CreateList("Expenses");
            Assert.True(Sp.Execute());
            Assert.True(Sp.GetListCollection().IsExist("Expenses"));
            lists.DeleteList("Expenses");
            Assert.True(Sp.Execute());
            Assert.False(Sp.GetListCollection().IsExist("Expenses"));

            ISPList tasks = lists.GetByIndex(0);
            // GetFields(-1) gives five fields of the first list and GetFields(0) three; the added
            // field appears at index 3 of the latter.
            Assert.Equal(5, tasks.GetFields(-1).GetCount());
            Assert.Equal(3, tasks.GetFields(0).GetCount());
            tasks.AddField("Text", "Owner", "Owner");
            Assert.True(Sp.Execute());
            Assert.Equal("Owner", tasks.GetFields(0).GetByIndex(3).GetTitle());

            ISPListItem item = tasks.AddItem();
            item.SetFieldValue("Title", "Paint");
            item.SetFieldValue("Owner", "Bob");
            // ParseAndSetFieldValue turns text into the field's value, which comes back formatted
            // for the current culture, hence 2.5.ToString().
            item.ParseAndSetFieldValue("Hours", "2.5");
            item.Update();
            Assert.True(Sp.Execute());
            Assert.Equal("Task", item.ContentType());
            // The list held two items before, so the new one sits at index 2.
            ISPListItem stored = tasks.GetListItems().GetByIndex(2);
            Assert.Equal("Paint", stored.GetDisplayName());
            Assert.True(stored.GetField("Owner", out value));
            Assert.Equal("Bob", value);
            Assert.True(stored.GetField("Hours", out value));
            Assert.Equal(2.5.ToString(), value);

            ISPList users = Sp.GetSiteUserInfoList();
            Assert.True(users.IsHidden());
            Assert.Equal(3, users.GetListItems().GetCount());
        }

        /// <summary>
        /// The first user belongs to two groups, and the second site group holds three members.
        /// </summary>
        [Fact]
        public void UsersAndGroups()
        {
            Connect();
            ISPUserList users = Sp.GetUserCollection();
            Assert.Equal(3, users.GetCount());
            ISPGroupList groups = users.GetByIndex(0).GetChilds();
            Assert.Equal(new[] { "Intranet Owners", "Intranet Members" }, Enumerable.Range(0, groups.GetCount()).Select(i => groups.GetByIndex(i).GetTitle()));
            ISPGroup members = Sp.GetGroupCollection().GetByIndex(1);
            Assert.Equal("Intranet Members", members.GetTitle());
            Assert.Equal(3, members.GetChilds().GetCount());
        }
    }

    // The COM client, in a domain of its own.
    public class ComClient : MarshalByRefObject
    {
        /// <summary>
        /// Runs in the other domain through a MarshalByRefObject proxy, so only the string crosses
        /// back: the path of the loaded SharePointCOM assembly, then the connection name or the
        /// sign-in error.
        /// </summary>
        public string Connect(string url)
        {
            string error;
            ISPConnector sp = new SPFactory().GetISPConnector();
            return typeof(SPFactory).Assembly.Location + ": " + (sp.Init_2(url, @"CONTOSO\alice", "Alice-2013", false, out error) ? sp.GetConnectionName() : error);
        }
    }
}
