// Stand-in for the SharePoint client library's lists, fields, views, items and content types, with
// only the members SharePoint2013's connector calls. Each list keeps one view, its default one, and
// one content type for its items (data: see Server.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    public enum ListTemplateType
    {
        GenericList = 100
    }

    public enum AddFieldOptions
    {
        DefaultValue
    }

    public class ListCreationInformation
    {
        public string Title { get; set; }
        public int TemplateType { get; set; }
    }

    public class ListItemCreationInformation
    {
    }

    /// <summary>
    /// The stand-in's lists give all their items to every query.
    /// </summary>
    public class CamlQuery
    {
        public static CamlQuery CreateAllItemsQuery()
        {
            return new CamlQuery();
        }
    }

    public class List : ClientObject
    {
        readonly string _web;
        readonly string _name;
        FieldCollection _fields;
        ViewCollection _views;

        /// <summary>
        /// web is null for the site's user information list; name is the title it is found by.
        /// </summary>
        internal List(ClientContext context, string web, string name) : base(context)
        {
            _web = web;
            _name = name;
            Title = name;
        }

        internal List(ClientContext context, string web, XElement list) : this(context, web, (string)list.Attribute("title"))
        {
            Set(list);
        }

        public Guid Id { get; private set; }
        public bool Hidden { get; private set; }
        /// <summary>
        /// Setting Title only changes this object, since the stub's List has no Update, while
        /// SharePoint's List stores a new title when Update is called and the query runs.
        /// </summary>
        public string Title { get; set; }
        public int ItemCount { get; private set; }

        public FieldCollection Fields
        {
            get { return _fields ?? (_fields = new FieldCollection(this)); }
        }

        public ViewCollection Views
        {
            get { return _views ?? (_views = new ViewCollection(Context, () => new[] { new View(this) })); }
        }

        public ListItemCollection GetItems(CamlQuery query)
        {
            return new ListItemCollection(Context, () =>
            {
                XElement list = Find(out _);
                return list.Elements("item").Select(item => new ListItem(this, list, item));
            });
        }

        public ListItem AddItem(ListItemCreationInformation parameters)
        {
            return new ListItem(this);
        }

        public void DeleteObject()
        {
            Change(list => list.Remove());
        }

        internal override void Fill()
        {
            Set(Find(out _));
        }

        void Set(XElement list)
        {
            Id = (Guid)list.Attribute("id");
            Hidden = (bool?)list.Attribute("hidden") ?? false;
            Title = (string)list.Attribute("title");
            ItemCount = list.Elements("item").Count();
        }

        internal XElement Find(out XDocument doc)
        {
            doc = null;
            if (_web == null)
                return Context.UserInfoList();
            doc = Context.WebXml(_web);
            XElement list = doc.Root.Elements("list").FirstOrDefault(l => ClientContext.Same((string)l.Attribute("title"), _name));
            if (list == null)
                throw new InvalidOperationException("List '" + _name + "' does not exist.");
            return list;
        }

        /// <summary>
        /// Queues a change of the list, saved when it succeeds.
        /// </summary>
        internal void Change(Action<XElement> change)
        {
            Context.Queue(() =>
            {
                Context.Writer();
                XDocument doc;
                XElement list = Find(out doc);
                if (doc == null)
                    throw new InvalidOperationException("The user information list is kept by the site.");
                change(list);
                ClientContext.Save(doc);
            });
        }
    }

    public class ListCollection : ClientObjectCollection<List>
    {
        readonly string _web;

        internal ListCollection(ClientContext context, string web)
            : base(context, () => context.WebXml(web).Root.Elements("list").Select(l => new List(context, web, l)))
        {
            _web = web;
        }

        /// <summary>
        /// Every new list is a generic one, with ID and Title.
        /// </summary>
        public List Add(ListCreationInformation parameters)
        {
            string title = parameters.Title;
            Context.Queue(() =>
            {
                Context.Writer();
                XDocument doc = Context.WebXml(_web);
                if (doc.Root.Elements("list").Any(l => ClientContext.Same((string)l.Attribute("title"), title)))
                    throw new InvalidOperationException("A list titled '" + title + "' already exists.");
                doc.Root.Add(new XElement("list", new XAttribute("id", Guid.NewGuid()), new XAttribute("title", title),
                    new XAttribute("contentType", "Item"), new XAttribute("view", "Title"),
                    ClientContext.FieldXml("ID", "ID", "Counter"), ClientContext.FieldXml("Title", "Title", "Text")));
                ClientContext.Save(doc);
            });
            return new List(Context, _web, title);
        }

        public List GetByTitle(string title)
        {
            return new List(Context, _web, title);
        }
    }

    public class Field : ClientObject
    {
        internal Field(ClientContext context, XElement field) : base(context)
        {
            InternalName = (string)field.Attribute("name");
            Title = (string)field.Attribute("title");
            TypeAsString = (string)field.Attribute("type");
            Hidden = (bool?)field.Attribute("hidden") ?? false;
        }

        public string Title { get; private set; }
        public string InternalName { get; private set; }
        public string TypeAsString { get; private set; }
        public bool Hidden { get; private set; }
    }

    public class FieldCollection : ClientObjectCollection<Field>
    {
        readonly List _list;

        internal FieldCollection(List list) : base(list.Context, () => list.Find(out _).Elements("field").Select(f => new Field(list.Context, f)))
        {
            _list = list;
        }

        /// <summary>
        /// schemaXml is a Field element with Type, DisplayName and Name (the internal name).
        /// </summary>
        public void AddFieldAsXml(string schemaXml, bool addToDefaultView, AddFieldOptions options)
        {
            // options is ignored here and Name always becomes the internal name; in SharePoint the
            // options decide, among other things, whether the field joins the default content type
            // and whether Name is used as the internal name instead of one made from DisplayName.
            _list.Change(list =>
            {
                XElement field = XElement.Parse(schemaXml);
                string name = (string)field.Attribute("Name");
                if (list.Elements("field").Any(f => (string)f.Attribute("name") == name))
                    throw new InvalidOperationException("A field named '" + name + "' already exists.");
                list.Add(ClientContext.FieldXml(name, (string)field.Attribute("DisplayName"), (string)field.Attribute("Type")));
                if (addToDefaultView)
                    list.SetAttributeValue("view", (string)list.Attribute("view") + "," + name);
            });
        }
    }

    public class View : ClientObject
    {
        readonly List _list;
        ViewFieldCollection _viewFields;

        internal View(List list) : base(list.Context)
        {
            _list = list;
            DefaultView = true;
        }

        public bool DefaultView { get; private set; }

        public ViewFieldCollection ViewFields
        {
            get
            {
                return _viewFields ?? (_viewFields = new ViewFieldCollection(Context,
                    () => ((string)_list.Find(out _).Attribute("view") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)));
            }
        }
    }

    public class ViewCollection : ClientObjectCollection<View>
    {
        internal ViewCollection(ClientContext context, Func<IEnumerable<View>> read) : base(context, read)
        {
        }
    }

    public class ViewFieldCollection : ClientObjectCollection<string>
    {
        internal ViewFieldCollection(ClientContext context, Func<IEnumerable<string>> read) : base(context, read)
        {
        }
    }

    public class ContentType : ClientObject
    {
        readonly Func<string> _name;

        internal ContentType(ClientContext context, Func<string> name) : base(context)
        {
            _name = name;
        }

        public string Name { get; private set; }

        internal override void Fill()
        {
            Name = _name();
        }
    }

    /// <summary>
    /// Values set on the client wait for Update; the server parses each as text of its field's type.
    /// </summary>
    public class ListItem : ClientObject
    {
        readonly List _list;
        readonly Dictionary<string, string> _changes = new Dictionary<string, string>();
        int? _id;
        ContentType _contentType;

        internal ListItem(List list) : base(list.Context)
        {
            _list = list;
            FieldValues = new Dictionary<string, object>();
        }

        internal ListItem(List list, XElement listXml, XElement item) : this(list)
        {
            _id = (int)item.Attribute("id");
            foreach (XElement field in listXml.Elements("field"))
            {
                string name = (string)field.Attribute("name");
                string type = (string)field.Attribute("type");
                string text = type == "Counter" ? _id.ToString() : (string)item.Elements("v").FirstOrDefault(v => (string)v.Attribute("n") == name);
                FieldValues[name] = text == null ? null : ClientContext.Typed(type, text);
            }
        }

        public Dictionary<string, object> FieldValues { get; private set; }

        public string DisplayName
        {
            get
            {
                object title;
                return FieldValues.TryGetValue("Title", out title) && title != null ? title.ToString() : "";
            }
        }

        public object this[string fieldName]
        {
            // The stub's indexer can only set a value; SharePoint's ListItem indexer also reads a
            // loaded value.
            set
            {
                FieldValues[fieldName] = value;
                _changes[fieldName] = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public void ParseAndSetFieldValue(string fieldName, string value)
        {
            this[fieldName] = value;
        }

        public ContentType ContentType
        {
            get { return _contentType ?? (_contentType = new ContentType(Context, () => (string)_list.Find(out _).Attribute("contentType"))); }
        }

        /// <summary>
        /// Queues adding the item (it gets the next ID) or storing its changed values.
        /// </summary>
        public void Update()
        {
            Dictionary<string, string> changes = new Dictionary<string, string>(_changes);
            _changes.Clear();
            _list.Change(list =>
            {
                XElement item = list.Elements("item").FirstOrDefault(i => (int)i.Attribute("id") == _id);
                if (item == null && _id != null)
                    throw new InvalidOperationException("Item does not exist.");
                if (item == null)
                    list.Add(item = new XElement("item", new XAttribute("id", list.Elements("item").Select(i => (int)i.Attribute("id")).DefaultIfEmpty().Max() + 1)));
                foreach (KeyValuePair<string, string> change in changes)
                {
                    XElement field = list.Elements("field").FirstOrDefault(f => (string)f.Attribute("name") == change.Key);
                    if (field == null || (string)field.Attribute("type") == "Counter")
                        throw new InvalidOperationException("Column '" + change.Key + "' does not exist or cannot be set.");
                    try
                    {
                        if (change.Value != "")
                            ClientContext.Typed((string)field.Attribute("type"), change.Value);
                    }
                    catch (FormatException)
                    {
                        throw new InvalidOperationException("'" + change.Value + "' is not a valid value for column '" + change.Key + "'.");
                    }
                    item.Elements("v").Where(v => (string)v.Attribute("n") == change.Key).Remove();
                    if (change.Value != "")
                        item.Add(new XElement("v", new XAttribute("n", change.Key), change.Value));
                }
                _id = (int)item.Attribute("id");
            });
        }
    }

    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        internal ListItemCollection(ClientContext context, Func<IEnumerable<ListItem>> read) : base(context, read)
        {
        }
    }
}
