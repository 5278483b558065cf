/*
 * Base class for the SharePoint tests. Each instance copies the SharePointSample folder into a new
 * temp folder, points the root environment variable at that copy and then gets its connector from
 * SPFactory, so every test starts from the same sample content. Helpers sign in, write local
 * files, list folder names and copy folder trees, and Dispose deletes the whole temp folder.
 */
using System;
using System.IO;
using SharePointCOM;
using Xunit;

// The stand-in's root is one environment variable for the whole process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SharePoint.Tests
{
    /// <summary>
    /// Each test gets its own temp copy of the sample sites and a connector from SPFactory.
    /// </summary>
    public abstract class SiteTest : IDisposable
    {
        protected const string Intranet = "http://intranet.contoso.local";
        protected readonly string Work = Path.Combine(Path.GetTempPath(), "SharePoint.Tests-" + Guid.NewGuid().ToString("N"));
        protected readonly ISPConnector Sp;

        protected SiteTest()
        {
            // The variable is set before the connector is made, and being process-wide, each new
            // test moves it to its own copy.
            Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SharePointSample"), Path.Combine(Work, "sites"));
            Environment.SetEnvironmentVariable("SP_STANDIN_ROOT", Path.Combine(Work, "sites"));
            Sp = new SPFactory().GetISPConnector();
        }

        /// <summary>
        /// The defaults sign Alice in to the intranet site; a failed sign-in fails the test with
        /// the returned error.
        /// </summary>
        protected void Connect(string user = @"CONTOSO\alice", string password = "Alice-2013")
        {
            string error;
            Assert.True(Sp.Init_2(Intranet, user, password, false, out error), error);
        }

        /// <summary>
        /// Overwrites any file of that name in Work and returns its full path.
        /// </summary>
        protected string Local(string name, string text)
        {
            string path = Path.Combine(Work, name);
            File.WriteAllText(path, text);
            return path;
        }

        protected static string[] Names(ISPFolderList list)
        {
            string[] names = new string[list.GetCount()];
            for (int i = 0; i < names.Length; i++)
                names[i] = list.GetByIndex(i).GetName();
            return names;
        }

        public void Dispose()
        {
            Directory.Delete(Work, true);
        }

        protected static void Copy(string from, string to)
        {
            // Copies files and subfolders recursively; File.Copy without overwrite throws if a
            // target file already exists.
            Directory.CreateDirectory(to);
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        }
    }
}
