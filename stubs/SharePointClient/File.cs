// Stand-in for the SharePoint client library's folders, files, check-outs and versions, with only
// the members SharePoint2013's connector calls. A check-out keeps a copy of the current version;
// SaveBinary writes the checked-out file; CheckIn makes the next version and keeps the copy as the
// old one, UndoCheckOut puts the copy back (data: see Server.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    public enum CheckOutType
    {
        Online,
        Offline,
        None
    }

    public enum CheckinType
    {
        MinorCheckIn,
        MajorCheckIn,
        OverwriteCheckIn
    }

    /// <summary>
    /// These members count 0, 1 and 2 in order, unlike SharePoint's FileLevel, where Published is
    /// 1, Draft is 2 and Checkout is 255, so a level cast to or from int differs from the real one.
    /// </summary>
    public enum FileLevel
    {
        Published,
        Draft,
        Checkout
    }

    public class Folder : ClientObject
    {
        readonly string _url;
        FolderCollection _folders;
        FileCollection _files;

        internal Folder(ClientContext context, string url) : base(context)
        {
            _url = url;
        }

        public string Name { get; private set; }
        public string ServerRelativeUrl { get; private set; }

        public FolderCollection Folders
        {
            get { return _folders ?? (_folders = new FolderCollection(Context, () => Context.Folders(_url))); }
        }

        public FileCollection Files
        {
            get { return _files ?? (_files = new FileCollection(Context, _url)); }
        }

        internal override void Fill()
        {
            Context.FolderPath(_url);
            Name = ClientContext.NameOf(_url);
            ServerRelativeUrl = _url;
        }
    }

    public class FolderCollection : ClientObjectCollection<Folder>
    {
        internal FolderCollection(ClientContext context, Func<IEnumerable<Folder>> read) : base(context, read)
        {
        }
    }

    /// <summary>
    /// Has only Url and ContentStream, unlike SharePoint's FileCreationInformation, which also has
    /// Content and Overwrite, so a file here can be added only from a stream and never over an
    /// existing one.
    /// </summary>
    public class FileCreationInformation
    {
        public string Url { get; set; }
        public Stream ContentStream { get; set; }
    }

    public class FileSaveBinaryInformation
    {
        public Stream ContentStream { get; set; }
    }

    public class FileInformation
    {
        internal FileInformation(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }

    public class FileCollection : ClientObjectCollection<File>
    {
        readonly string _folder;

        internal FileCollection(ClientContext context, string folder) : base(context, () => context.Files(folder))
        {
            _folder = folder;
        }

        /// <summary>
        /// Url is the new file's name or a path ending in it; an existing file is not replaced.
        /// </summary>
        public File Add(FileCreationInformation parameters)
        {
            File file = new File(Context, ClientContext.Join(_folder, ClientContext.NameOf(parameters.Url)));
            Stream content = parameters.ContentStream;
            Context.Queue(() => file.Create(content));
            return file;
        }
    }

    public class File : ClientObject
    {
        readonly string _url;
        User _author;
        User _checkedOutByUser;
        User _lockedByUser;
        User _modifiedBy;
        FileVersionCollection _versions;

        internal File(ClientContext context, string url) : base(context)
        {
            _url = url;
        }

        public string Name { get; private set; }
        public string ServerRelativeUrl { get; private set; }
        public string Title { get; private set; }
        public string CheckInComment { get; private set; }
        public CheckOutType CheckOutType { get; private set; }
        public FileLevel Level { get; private set; }
        public long Length { get; private set; }
        public int MajorVersion { get; private set; }
        public int MinorVersion { get; private set; }
        public DateTime TimeCreated { get; private set; }
        public DateTime TimeLastModified { get; private set; }

        public User Author
        {
            get { return _author ?? (_author = new User(Context, () => Entry("author"))); }
        }

        public User ModifiedBy
        {
            get { return _modifiedBy ?? (_modifiedBy = new User(Context, () => Entry("editor"))); }
        }

        public User CheckedOutByUser
        {
            get { return _checkedOutByUser ?? (_checkedOutByUser = new User(Context, () => Entry("checkedOutBy"))); }
        }

        /// <summary>
        /// The stand-in keeps no locks, so loading this user fails as for a missing user.
        /// </summary>
        public User LockedByUser
        {
            get { return _lockedByUser ?? (_lockedByUser = new User(Context, () => null)); }
        }

        public FileVersionCollection Versions
        {
            get { return _versions ?? (_versions = new FileVersionCollection(this)); }
        }

        /// <summary>
        /// Reads the file's bytes at once, outside the queue.
        /// </summary>
        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl)
        {
            context.SignIn();
            return new FileInformation(new MemoryStream(System.IO.File.ReadAllBytes(context.FilePath(ClientContext.Absolute("/", serverRelativeUrl)))));
        }

        internal override void Fill()
        {
            string path = Context.FilePath(_url);
            XElement entry = Context.FileEntry(_url, out _);
            int id = VersionId(entry);
            bool checkedOut = entry.Attribute("checkedOutBy") != null;
            Name = ClientContext.NameOf(_url);
            ServerRelativeUrl = _url;
            Title = (string)entry.Attribute("title") ?? "";
            CheckInComment = (string)entry.Attribute("comment") ?? "";
            MajorVersion = id / 512;
            MinorVersion = id % 512;
            CheckOutType = checkedOut ? CheckOutType.Online : CheckOutType.None;
            Level = checkedOut ? FileLevel.Checkout : MinorVersion > 0 ? FileLevel.Draft : FileLevel.Published;
            Length = new FileInfo(path).Length;
            TimeCreated = (DateTime)entry.Attribute("created");
            TimeLastModified = (DateTime)entry.Attribute("modified");
        }

        public void CheckOut()
        {
            Change((entry, path) =>
            {
                if (entry.Attribute("checkedOutBy") != null)
                    throw new InvalidOperationException("The file " + _url + " is checked out by " + (string)entry.Attribute("checkedOutBy") + ".");
                KeepCopy(path, VersionId(entry));
                entry.SetAttributeValue("checkedOutBy", Context.Writer());
            });
        }

        public void SaveBinary(FileSaveBinaryInformation parameters)
        {
            Stream content = parameters.ContentStream;
            Change((entry, path) =>
            {
                CheckMine(entry);
                using (FileStream target = System.IO.File.Create(path))
                    content.CopyTo(target);
            });
        }

        public void CheckIn(string comment, CheckinType checkInType)
        {
            Change((entry, path) =>
            {
                CheckMine(entry);
                if (checkInType == CheckinType.OverwriteCheckIn)
                    System.IO.File.Delete(HistoryPath(VersionId(entry)));
                else
                    NextVersion(entry, checkInType == CheckinType.MajorCheckIn);
                Stamp(entry, comment);
            });
        }

        public void UndoCheckOut()
        {
            Change((entry, path) =>
            {
                CheckMine(entry);
                string copy = HistoryPath(VersionId(entry));
                System.IO.File.Copy(copy, path, true);
                System.IO.File.Delete(copy);
                entry.SetAttributeValue("checkedOutBy", null);
            });
        }

        /// <summary>
        /// Moves the file to the web's _recycle folder; its versions go.
        /// </summary>
        public void Recycle()
        {
            // Gives nothing back, whereas SharePoint's File.Recycle returns a ClientResult<Guid>
            // holding the recycle-bin item's id.
            Change((entry, path) =>
            {
                if (entry.Attribute("checkedOutBy") != null)
                    CheckMine(entry);
                string bin = Context.LocalPath(Context.SystemUrl(_url, "_recycle"));
                Directory.CreateDirectory(Path.GetDirectoryName(bin));
                System.IO.File.Delete(bin);
                System.IO.File.Move(path, bin);
                string history = Context.LocalPath(Context.SystemUrl(_url, "_vti_history"));
                if (Directory.Exists(history))
                    Directory.Delete(history, true);
                entry.Remove();
            });
        }

        internal void Create(Stream content)
        {
            string path = Context.LocalPath(_url);
            Context.FolderPath(ClientContext.Parent(_url));
            if (System.IO.File.Exists(path))
                throw new InvalidOperationException("A file named " + _url + " already exists.");
            string login = Context.Writer();
            using (FileStream target = System.IO.File.Create(path))
                content.CopyTo(target);
            XDocument doc;
            XElement entry = Context.FileEntry(_url, out doc);
            entry.SetAttributeValue("author", login);
            Stamp(entry, "");
            ClientContext.Save(doc);
        }

        /// <summary>
        /// Old versions by id, then the current one.
        /// </summary>
        internal IEnumerable<FileVersion> ReadVersions()
        {
            XElement entry = Context.FileEntry(_url, out _);
            string history = Context.SystemUrl(_url, "_vti_history");
            // The list here ends with the current version, marked IsCurrentVersion; SharePoint's
            // File.Versions holds only the older versions and leaves the current one out.
            return entry.Elements("version").OrderBy(VersionId)
                .Select(v => new FileVersion(Context, VersionId(v), v, history + "/" + VersionId(v), false))
                .Concat(new[] { new FileVersion(Context, VersionId(entry), entry, _url, true) }).ToList();
        }

        /// <summary>
        /// Makes an old version's content the next major version; the current one is kept.
        /// </summary>
        internal void Restore(string label)
        {
            Change((entry, path) =>
            {
                if (entry.Attribute("checkedOutBy") != null)
                    throw new InvalidOperationException("The file " + _url + " is checked out by " + (string)entry.Attribute("checkedOutBy") + ".");
                XElement version = OldVersion(entry, label);
                KeepCopy(path, VersionId(entry));
                System.IO.File.Copy(HistoryPath(VersionId(version)), path, true);
                NextVersion(entry, true);
                Stamp(entry, (string)version.Attribute("comment") ?? "");
            });
        }

        internal void DeleteVersion(string label)
        {
            Change((entry, path) =>
            {
                XElement version = OldVersion(entry, label);
                System.IO.File.Delete(HistoryPath(VersionId(version)));
                version.Remove();
            });
        }

        string Entry(string attribute)
        {
            return (string)Context.FileEntry(_url, out _).Attribute(attribute);
        }

        /// <summary>
        /// Queues a change of the file and its entry, saved when it succeeds.
        /// </summary>
        void Change(Action<XElement, string> change)
        {
            Context.Queue(() =>
            {
                Context.Writer();
                XDocument doc;
                XElement entry = Context.FileEntry(_url, out doc);
                change(entry, Context.FilePath(_url));
                ClientContext.Save(doc);
            });
        }

        void CheckMine(XElement entry)
        {
            if (!ClientContext.Same((string)entry.Attribute("checkedOutBy"), Context.Writer()))
                throw new InvalidOperationException("The file " + _url + " is not checked out by " + Context.Login + ".");
        }

        static int VersionId(XElement entry)
        {
            string[] label = ((string)entry.Attribute("label")).Split('.');
            return int.Parse(label[0]) * 512 + int.Parse(label[1]);
        }

        string HistoryPath(int id)
        {
            return Context.LocalPath(Context.SystemUrl(_url, "_vti_history") + "/" + id);
        }

        void KeepCopy(string path, int id)
        {
            string copy = HistoryPath(id);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            System.IO.File.Copy(path, copy, true);
        }

        static void NextVersion(XElement entry, bool major)
        {
            int id = VersionId(entry);
            entry.Add(new XElement("version", entry.Attribute("label"), entry.Attribute("comment"), entry.Attribute("editor"), entry.Attribute("modified")));
            id = major ? (id / 512 + 1) * 512 : id + 1;
            entry.SetAttributeValue("label", id / 512 + "." + id % 512);
        }

        void Stamp(XElement entry, string comment)
        {
            entry.SetAttributeValue("comment", comment);
            entry.SetAttributeValue("editor", Context.Writer());
            // Stamps local time, whereas the client library gives file times such as
            // TimeLastModified in UTC.
            entry.SetAttributeValue("modified", DateTime.Now);
            entry.SetAttributeValue("checkedOutBy", null);
        }

        static XElement OldVersion(XElement entry, string label)
        {
            XElement version = entry.Elements("version").FirstOrDefault(v => (string)v.Attribute("label") == label);
            if (version == null)
                throw new InvalidOperationException("Version " + label + " is not an old version of this file.");
            return version;
        }
    }

    public class FileVersion : ClientObject
    {
        readonly string _editor;
        User _createdBy;

        internal FileVersion(ClientContext context, int id, XElement version, string url, bool current) : base(context)
        {
            ID = id;
            VersionLabel = id / 512 + "." + id % 512;
            CheckInComment = (string)version.Attribute("comment") ?? "";
            Created = (DateTime)version.Attribute("modified");
            Url = url;
            IsCurrentVersion = current;
            Size = (int)new FileInfo(context.FilePath(url)).Length;
            _editor = (string)version.Attribute("editor");
        }

        public int ID { get; private set; }
        public string VersionLabel { get; private set; }
        public string CheckInComment { get; private set; }
        public DateTime Created { get; private set; }
        public bool IsCurrentVersion { get; private set; }
        /// <summary>
        /// Server-relative, so OpenBinaryDirect reads the version's bytes.
        /// </summary>
        public string Url { get; private set; }
        public int Size { get; private set; }

        public User CreatedBy
        {
            get { return _createdBy ?? (_createdBy = new User(Context, () => _editor)); }
        }
    }

    public class FileVersionCollection : ClientObjectCollection<FileVersion>
    {
        readonly File _file;

        internal FileVersionCollection(File file) : base(file.Context, file.ReadVersions)
        {
            _file = file;
        }

        public void RestoreByLabel(string versionLabel)
        {
            _file.Restore(versionLabel);
        }

        public void DeleteByLabel(string versionLabel)
        {
            _file.DeleteVersion(versionLabel);
        }
    }
}
