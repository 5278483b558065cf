/*
 * Pins the connector's rules one case at a time, on the SiteTest base that gives each test its own
 * copy of the sample sites. ConnectRuleTests covers what Init and Init_2 derive from an address
 * and user, and what error text they return; FileRuleTests covers check-out codes and failed file
 * calls; ListRuleTests covers field names and refused item values. Sign-in goes through Init_2
 * directly or through the base's Connect, while Init connects without credentials.
 */
using System;
using System.IO;
using SharePointCOM;
using Xunit;

namespace SharePoint.Tests
{
    /// <summary>
    /// Connecting: the connection name, the site URL, the online and personal addresses, the
    /// cached user and the reasons for a failure.
    /// </summary>
    public class ConnectRuleTests : SiteTest
    {
        /// <summary>
        /// The name is the first host label, with OneDrive added when personal is set; a personal
        /// Office 365 site is the tenant host with -my added, contoso becoming
        /// contoso-my.sharepoint.com, while an on-premises address stays as given. Office 365
        /// follows the address, not the form of the user name.
        /// </summary>
        [Theory]
        [InlineData(Intranet, @"CONTOSO\alice", false, "intranet", Intranet, false)]
        [InlineData("https://contoso.sharepoint.com", "alice@contoso.com", false, "contoso", "https://contoso.sharepoint.com", true)]
        [InlineData("https://contoso.sharepoint.com", "alice@contoso.com", true, "contoso OneDrive", "https://contoso-my.sharepoint.com", true)]
        [InlineData("http://my.contoso.local", @"CONTOSO\alice", true, "my OneDrive", "http://my.contoso.local", false)]
        [InlineData(Intranet, "alice@contoso.com", false, "intranet", Intranet, false)]
        public void Init_2ReachesTheSiteItNames(string url, string user, bool personal, string name, string site, bool office365)
        {
            string error;
            Assert.True(Sp.Init_2(url, user, "Alice-2013", personal, out error), error);
            Assert.Equal(name, Sp.GetConnectionName());
            Assert.Equal(site, Sp.GetSiteURL());
            Assert.Equal(office365, Sp.IsOffice365());
        }

        /// <summary>
        /// Each failure returns false and an error holding the fragment: 401 for a wrong password
        /// or a login without a domain, 404 for an unknown host, a URI message for text that is not
        /// an address, and a null-reference message for a null password.
        /// </summary>
        [Theory]
        [InlineData(Intranet, @"CONTOSO\alice", "wrong", "(401)")]
        [InlineData(Intranet, "alice", "Alice-2013", "(401)")]
        [InlineData("http://nowhere.contoso.local", @"CONTOSO\alice", "Alice-2013", "(404)")]
        [InlineData("no address", @"CONTOSO\alice", "Alice-2013", "URI")]
        [InlineData("https://contoso.sharepoint.com", "alice@contoso.com", null, "Object reference")]
        public void Init_2GivesTheReasonItFailed(string url, string user, string password, string reason)
        {
            string error;
            Assert.False(Sp.Init_2(url, user, password, false, out error));
            Assert.Contains(reason, error);
        }

        [Theory]
        [InlineData(Intranet, true)]
        [InlineData("http://nowhere.contoso.local", false)]
        public void InitSucceedsOnlyWhereAnonymousVisitorsMayRead(string url, bool connected)
        {
            Assert.Equal(connected, Sp.Init(url, false));
        }

        /// <summary>
        /// The personal on-premises connection reports the login without its domain; each later
        /// connection replaces the cached user, and an anonymous Init leaves none, so reading the
        /// login throws.
        /// </summary>
        [Fact]
        public void ConnectingAgainClearsTheCachedUser()
        {
            string error;
            Assert.True(Sp.Init_2("http://my.contoso.local", @"CONTOSO\alice", "Alice-2013", true, out error));
            Assert.Equal("alice", Sp.GetCurrentUserLogin());
            Connect(@"CONTOSO\bob", "Bob-2013");
            Assert.Equal("bob_contoso_com", Sp.GetCurrentUser());
            Assert.True(Sp.Init(Intranet, false));
            Assert.ThrowsAny<Exception>(() => Sp.GetCurrentUserLogin());
        }

        /// <summary>
        /// Each Connect starts from an empty cache, so either getter may be called first and both
        /// agree.
        /// </summary>
        [Fact]
        public void UserAndLoginComeBackInEitherOrder()
        {
            Connect();
            Assert.Equal("alice_contoso_com", Sp.GetCurrentUser());
            Assert.Equal(@"CONTOSO\alice", Sp.GetCurrentUserLogin());
            Connect();
            Assert.Equal(@"CONTOSO\alice", Sp.GetCurrentUserLogin());
            Assert.Equal("alice_contoso_com", Sp.GetCurrentUser());
        }

        [Fact]
        public void AHostWithoutADotIsNamedInFull()
        {
            // The sample site folder is copied under the dotless host name so that host resolves;
            // with no dot, the whole host becomes the name.
            Copy(Path.Combine(Work, "sites", "intranet.contoso.local"), Path.Combine(Work, "sites", "intranet"));
            Assert.True(Sp.Init("http://intranet", false));
            Assert.Equal("intranet", Sp.GetConnectionName());
        }
    }

    /// <summary>
    /// Files: check-out state codes and failures reported through error.
    /// </summary>
    public class FileRuleTests : SiteTest
    {
        const string Welcome = "/Shared Documents/Welcome.txt";

        [Fact]
        public void CheckOutStateDecidesWhoMayChangeAFile()
        {
            string error;
            // Bob's first check-out returns 0, and a second one by him returns 1.
            Connect(@"CONTOSO\bob", "Bob-2013");
            ISPFile bobs = Sp.GetFileByURL(Welcome, out error);
            Assert.Equal(0, bobs.CheckOut(out error));
            Assert.Equal(1, bobs.CheckOut(out error));

            Connect();
            ISPFile file = Sp.GetFileByURL(Welcome, out error);
            // Seen by Alice, the file reports check-out type 2 with Bob as holder; her check-in
            // and undo return 1, and ReplaceFile returns false.
            Assert.Equal(2, file.GetCheckOutType());
            Assert.Equal("Bob Jones", file.GetCheckedOutByUser().GetTitle());
            Assert.Equal(1, file.CheckIn("", 1, Local("w.txt", "x"), out error));
            Assert.NotEmpty(error);
            Assert.False(Sp.ReplaceFile(Welcome, Local("w.txt", "x"), out error));
            Assert.Equal(1, file.UndoCheckOut(out error));
        }

        [Fact]
        public void FailuresComeBackInError()
        {
            string error;
            Connect();
            // Uploading over an existing file fails rather than replacing it, and a missing file
            // fails both download and lookup, each leaving a reason.
            Assert.False(Sp.UploadFile(Local("w.txt", "x"), Welcome, out error));
            Assert.NotEmpty(error);
            Assert.False(Sp.DownloadFileByURL("/Shared Documents/None.txt", Local("d.txt", ""), out error));
            Assert.NotEmpty(error);
            Assert.Null(Sp.GetFileByURL("/Shared Documents/None.txt", out error));
            Assert.NotEmpty(error);

            ISPFile file = Sp.GetFileByURL(Welcome, out error);
            // Restoring 2.0 and deleting the unknown 9.0 both report errors and leave the count at
            // two versions.
            file.RestoreByLabel("2.0", out error);
            Assert.NotEmpty(error);
            file.DeleteByLabel("9.0", out error);
            Assert.NotEmpty(error);
            Assert.Equal(2, file.GetFileVersionCollection(out error).GetCount());
        }

        [Fact]
        public void RecycleMovesTheFileAtOnce()
        {
            string error;
            Connect();
            // Unlike list changes, Recycle needs no Execute: the very next download already fails.
            Assert.Equal(0, Sp.GetFileByURL(Welcome, out error).Recycle(out error));
            Assert.False(Sp.DownloadFileByURL(Welcome, Local("d.txt", ""), out error));
        }
    }

    /// <summary>
    /// Lists: field names and values the server refuses.
    /// </summary>
    public class ListRuleTests : SiteTest
    {
        [Theory]
        [InlineData("Due Date", "DueDate")]
        [InlineData("Title", "Title")]
        [InlineData("No Such Field", "No Such Field")]
        public void GetFieldInternalNameMapsTitlesWithSpaces(string title, string name)
        {
            // Due Date maps to DueDate, and a title with no matching field comes back unchanged.
            Connect();
            Assert.Equal(name, Sp.GetListCollection().GetByIndex(0).GetFields(-1).GetFieldInternalName(title));
        }

        [Fact]
        public void AnItemWithABadValueIsNotAdded()
        {
            Connect();
            ISPList tasks = Sp.GetListCollection().GetByIndex(0);
            ISPListItem item = tasks.AddItem();
            // The value many cannot be parsed, and the failure shows only at Execute; the list
            // keeps its two items, and GetByIndex past the end gives null.
            item.ParseAndSetFieldValue("Hours", "many");
            item.Update();
            Assert.False(Sp.Execute());
            Assert.Equal(2, tasks.GetListItems().GetCount());
            Assert.Null(tasks.GetListItems().GetByIndex(2));
        }

        [Fact]
        public void AFieldTitleMayHoldAnApostrophe()
        {
            Connect();
            ISPList tasks = Sp.GetListCollection().GetByIndex(0);
            // The apostrophe must survive into the stored title, as the new field at index 3
            // shows.
            tasks.AddField("Text", "Owner's Name", "OwnerName");
            Assert.True(Sp.Execute());
            Assert.Equal("Owner's Name", tasks.GetFields(0).GetByIndex(3).GetTitle());
        }
    }
}
