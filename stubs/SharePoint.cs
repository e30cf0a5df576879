// Stand-in for SharePoint 2010, the host program that loads this web part and that can't be had here.
// It keeps sites, lists, fields, views and items in memory, with only the members that the web part calls
// and those a host needs to set up a site. Namespaces that the web part imports but calls nothing in stay empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SharePoint.Administration { }
namespace Microsoft.SharePoint.WebControls { }
namespace Microsoft.SharePoint.WebPartPages { }
namespace Microsoft.SharePoint.Security { }
namespace Microsoft.SharePoint.Utilities { }

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType { GenericList = 100 }
    public enum SPFieldType { Text = 2, Number = 9, URL = 11 }
    public enum SPUrlFieldFormatType { Hyperlink = 0, Image = 1 }

    // The current page's site and web; whatever hosts the part sets it.
    public class SPContext
    {
        public SPContext(SPWeb web)
        {
            Web = web;
            Site = new SPSite(web.Url);
        }
        /// <summary>
        /// Settable here so a test can choose the site; in SharePoint, SPContext.Current is
        /// read-only and comes from the current HTTP request.
        /// </summary>
        public static SPContext Current { get; set; }
        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
    }

    public class SPSite : IDisposable
    {
        private SPWeb mWeb;
        public SPSite(string url)
        {
            if (!SPWeb.Webs.TryGetValue(url, out mWeb))
                throw new FileNotFoundException("The site " + url + " could not be found.");
        }
        public bool AllowUnsafeUpdates { get; set; }
        public SPWeb OpenWeb() { return mWeb; }
        /// <summary>
        /// Does nothing here; in SharePoint, disposing an SPSite releases the resources it holds.
        /// </summary>
        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        internal static readonly Dictionary<string, SPWeb> Webs = new Dictionary<string, SPWeb>(StringComparer.OrdinalIgnoreCase);
        // A new site at this URL, with no lists yet.
        public SPWeb(string url)
        {
            Url = url;
            Lists = new SPListCollection();
            Webs[url] = this;
        }
        public string Url { get; private set; }
        public SPListCollection Lists { get; private set; }
        public bool AllowUnsafeUpdates { get; set; }
        public void Dispose() { }
    }

    public class SPListCollection
    {
        private readonly Dictionary<Guid, SPList> mLists = new Dictionary<Guid, SPList>();
        public SPList this[string title]
        {
            get
            {
                foreach (SPList list in mLists.Values)
                    if (list.Title == title) return list;
                throw new ArgumentException("List '" + title + "' does not exist at this site.");
            }
        }
        public SPList this[Guid id] { get { return mLists[id]; } }
        /// <summary>
        /// The description and template type are ignored here and only a Title column is made; in
        /// SharePoint the template decides the list's columns and the description is stored.
        /// </summary>
        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            Guid id = Guid.NewGuid();
            SPList list = new SPList(title);
            list.Fields.Add("Title", SPFieldType.Text, false);
            list.DefaultView.ViewFields.Add("Title");
            mLists.Add(id, list);
            return id;
        }
    }

    public class SPList
    {
        internal readonly List<SPListItem> StoredItems = new List<SPListItem>();
        internal int LastId;
        internal SPList(string title)
        {
            Title = title;
            Fields = new SPFieldCollection();
            DefaultView = new SPView();
            OnQuickLaunch = true;
        }
        public string Title { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public SPView DefaultView { get; private set; }
        public bool OnQuickLaunch { get; set; }
        public SPListItemCollection Items { get { return new SPListItemCollection(this); } }
        /// <summary>
        /// Empty here, so changes to a list take effect at once; in SharePoint they are saved only
        /// by Update.
        /// </summary>
        public void Update() { }
        public SPListItem GetItemById(int id)
        {
            foreach (SPListItem item in StoredItems)
                if (item.ID == id) return item;
            throw new ArgumentException("Item does not exist.");
        }
    }

    public class SPField
    {
        internal SPField(SPFieldType type) { Type = type; }
        public SPFieldType Type { get; private set; }
        public void Update() { }
    }

    public class SPFieldUrl : SPField
    {
        internal SPFieldUrl() : base(SPFieldType.URL) { }
        public SPUrlFieldFormatType DisplayFormat { get; set; }
    }

    public class SPFieldCollection
    {
        private readonly Dictionary<string, SPField> mFields = new Dictionary<string, SPField>();
        public bool ContainsField(string name) { return mFields.ContainsKey(name); }
        public string Add(string name, SPFieldType type, bool required)
        {
            // The required flag is ignored here; SharePoint would mark the column as required.
            mFields.Add(name, type == SPFieldType.URL ? new SPFieldUrl() : new SPField(type));
            return name;
        }
        public SPField this[string name]
        {
            get
            {
                SPField field;
                if (!mFields.TryGetValue(name, out field))
                    throw new ArgumentException("Column '" + name + "' does not exist.");
                return field;
            }
        }
    }

    public class SPView
    {
        internal SPView() { ViewFields = new SPViewFieldCollection(); }
        public SPViewFieldCollection ViewFields { get; private set; }
        public void Update() { }
    }

    public class SPViewFieldCollection : List<string> { }

    public class SPListItemCollection : IEnumerable
    {
        private readonly SPList mList;
        internal SPListItemCollection(SPList list) { mList = list; }
        // A new item; it joins the list on Update().
        public SPListItem Add() { return new SPListItem(mList); }
        public IEnumerator GetEnumerator() { return mList.StoredItems.ToArray().GetEnumerator(); }
    }

    public class SPListItem
    {
        private readonly SPList mList;
        private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();
        internal SPListItem(SPList list) { mList = list; }
        public int ID { get; private set; }
        public string Title { get { return (string)this["Title"]; } }
        public object this[string fieldName]
        {
            get
            {
                _ = mList.Fields[fieldName];
                object value;
                mValues.TryGetValue(fieldName, out value);
                return value;
            }
            set
            {
                SPField field = mList.Fields[fieldName];
                mValues[fieldName] = (field.Type == SPFieldType.Number && value != null) ? Convert.ToDouble(value) : value;
            }
        }
        public void Update()
        {
            if (ID != 0) return;
            ID = ++mList.LastId;
            mList.StoredItems.Add(this);
        }
    }
}
