// Stand-in for the SharePoint client library (CSOM): the client context, the base of client
// objects and the sign-in types, with only the members SharePoint2013's connector calls. The
// server it talks to is the local folder store in Server.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security;

namespace Microsoft.SharePoint.Client
{
    public enum ClientAuthenticationMode
    {
        Default,
        Anonymous
    }

    /// <summary>
    /// One connection to one web. Load and the calls that change something only queue requests;
    /// ExecuteQuery signs in, runs the queue in order and fills what was loaded. A property read
    /// before its object was loaded keeps its default (or the value the client set).
    /// </summary>
    public partial class ClientContext
    {
        List<Action> _queue = new List<Action>();

        public ClientContext(string webFullUrl)
        {
            _uri = new Uri(webFullUrl);
            _webUrl = Trim(Uri.UnescapeDataString(_uri.AbsolutePath));
            Web = new Web(this, _webUrl);
            Site = new Site(this);
        }

        public Web Web { get; private set; }
        public Site Site { get; private set; }
        public ClientAuthenticationMode AuthenticationMode { get; set; }
        public ICredentials Credentials { get; set; }

        public void Load(ClientObject clientObject)
        {
            _queue.Add(clientObject.Fill);
        }

        /// <summary>
        /// Fails, as the server would, for a URL with no web or for credentials that match no user
        /// of the site; a failing request stops the rest of the queue.
        /// </summary>
        public void ExecuteQuery()
        {
            List<Action> queued = _queue;
            _queue = new List<Action>();
            SignIn();
            foreach (Action request in queued)
                request();
        }

        internal void Queue(Action request)
        {
            _queue.Add(request);
        }
    }

    public abstract class ClientObject
    {
        internal ClientObject(ClientContext context)
        {
            Context = context;
        }

        public ClientContext Context { get; private set; }

        /// <summary>
        /// Reads the server's state into the properties; objects listed by a collection come filled.
        /// </summary>
        internal virtual void Fill()
        {
        }
    }

    public abstract class ClientObjectCollection<T> : ClientObject, IEnumerable<T>
    {
        readonly Func<IEnumerable<T>> _read;
        List<T> _items = new List<T>();

        internal ClientObjectCollection(ClientContext context, Func<IEnumerable<T>> read) : base(context)
        {
            _read = read;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        internal override void Fill()
        {
            _items = new List<T>(_read());
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Online sign-in: the name and password are checked against the site's users like any other.
    /// </summary>
    public class SharePointOnlineCredentials : ICredentials
    {
        readonly NetworkCredential _credential;

        public SharePointOnlineCredentials(string username, SecureString password)
        {
            _credential = new NetworkCredential(username, password);
        }

        public NetworkCredential GetCredential(Uri uri, string authType)
        {
            return _credential;
        }
    }
}
