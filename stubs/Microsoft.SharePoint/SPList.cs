// Stand-in for SharePoint's lists, items, files, views, fields and content types (not
// SharePoint): each is a view of an element of the farm file under its web.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType
    {
        GenericList = 100,
        DocumentLibrary = 101,
        WebPartCatalog = 113
    }

    public enum SPBaseType
    {
        GenericList,
        DocumentLibrary
    }

    public class SPListCollection : List<SPList>
    {
        private readonly SPWeb _web;

        internal SPListCollection(SPWeb web) : base(web.Element.Elements("List").Select(e => new SPList(web, e)))
        {
            _web = web;
        }

        public SPList this[string strListName]
        {
            get { return Find(l => l.Title.Equals(strListName, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("Value does not fall within the expected range."); }
        }

        public SPList this[Guid uniqueID]
        {
            get { return Find(l => l.ID == uniqueID) ?? throw new ArgumentException("Value does not fall within the expected range."); }
        }

        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            var id = Guid.NewGuid();
            // Only the List element is written here, with no Url, views, fields or items;
            // SharePoint creates those from the list template.
            _web.Element.Add(new XElement("List", new XAttribute("Id", id), new XAttribute("Title", title),
                new XAttribute("Description", description), new XAttribute("Template", templateType)));
            Xml.Farm(_web.Element).Save();
            return id;
        }
    }

    public class SPList
    {
        internal SPList(SPWeb web, XElement element)
        {
            ParentWeb = web;
            Element = element;
        }

        internal XElement Element { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public Guid ID { get { return Xml.Id(Element); } }
        public string Title { get { return (string)Element.Attribute("Title"); } }
        public bool Hidden { get { return (bool?)Element.Attribute("Hidden") == true; } }

        /// <summary>Document libraries (template 101) and galleries (113) hold files; other lists hold items.</summary>
        public SPBaseType BaseType
        {
            get { return IsTemplate(SPListTemplateType.DocumentLibrary) || IsTemplate(SPListTemplateType.WebPartCatalog) ? SPBaseType.DocumentLibrary : SPBaseType.GenericList; }
        }

        /// <summary>The farm file names a list's template by its number or by its name.</summary>
        internal bool IsTemplate(SPListTemplateType template)
        {
            var value = (string)Element.Attribute("Template");
            return value == ((int)template).ToString() || value == template.ToString();
        }

        public IEnumerable<SPListItem> Items { get { return Element.Elements("Item").Select(e => new SPListItem(this, e)).ToList(); } }
        public IEnumerable<SPView> Views { get { return Element.Elements("View").Select(e => new SPView(this, e)).ToList(); } }

        public SPView DefaultView
        {
            get { return Views.FirstOrDefault(v => (bool?)v.Element.Attribute("Default") == true) ?? Views.FirstOrDefault(); }
        }
    }

    public class SPListItem
    {
        internal SPListItem(SPList list, XElement element)
        {
            ParentList = list;
            Element = element;
        }

        internal XElement Element { get; private set; }
        public SPList ParentList { get; private set; }
        public SPWeb Web { get { return ParentList.ParentWeb; } }
        public int ID { get { return (int)Element.Attribute("Id"); } }
        public string Name { get { return (string)Element.Attribute("Name"); } }

        /// <summary>The item's URL relative to its web, e.g. "Shared Documents/Plan.docx".</summary>
        public string Url { get { return (string)ParentList.Element.Attribute("Url") + "/" + Name; } }
        public SPFile File { get { return new SPFile(this); } }

        /// <summary>A field's value: the item's attribute of that name.</summary>
        public object this[string fieldName] { get { return (string)Element.Attribute(fieldName); } }

        public SPContentType ContentType
        {
            get
            {
                var id = new SPContentTypeId((string)Element.Attribute("ContentTypeId") ?? "0x01");
                return Element.Ancestors("Web").SelectMany(w => w.Elements("ContentType")).Select(e => new SPContentType(e)).First(c => c.Id == id);
            }
        }

        public void Delete()
        {
            var farm = Xml.Farm(Element);
            Element.Remove();
            farm.Save();
        }
    }

    public class SPFile
    {
        private readonly SPListItem _item;

        internal SPFile(SPListItem item) { _item = item; }

        public string Name { get { return _item.Name; } }

        public SPLimitedWebPartManager GetLimitedWebPartManager(PersonalizationScope scope)
        {
            // The scope argument is ignored, and the manager is built for the item's web rather
            // than for this file. SharePoint's manager works on the web parts of the page this
            // file holds, in the given scope.
            return new SPLimitedWebPartManager(_item.Web);
        }
    }

    public class SPView
    {
        internal SPView(SPList list, XElement element)
        {
            ParentList = list;
            Element = element;
        }

        internal XElement Element { get; private set; }
        public SPList ParentList { get; private set; }
        public Guid ID { get { return Xml.Id(Element); } }
        public string Title { get { return (string)Element.Attribute("Title"); } }
        public bool Hidden { get { return (bool?)Element.Attribute("Hidden") == true; } }
        public bool PersonalView { get { return (bool?)Element.Attribute("Personal") == true; } }

        /// <summary>A table of the view's fields, one row an item of its list.</summary>
        public string RenderAsHtml()
        {
            var fields = ((string)Element.Attribute("Fields") ?? "Title").Split(',');
            return new XElement("table", new XAttribute("class", "ms-listviewtable"),
                new XElement("tr", fields.Select(f => new XElement("th", f))),
                ParentList.Items.Select(i => new XElement("tr", fields.Select(f => new XElement("td", i[f] ?? string.Empty))))).ToString();
        }
    }

    public class SPField
    {
        internal SPField(XElement element)
        {
            Id = Xml.Id(element);
            InternalName = (string)element.Attribute("InternalName");
            Title = (string)element.Attribute("Title");
        }

        public Guid Id { get; private set; }
        public string InternalName { get; private set; }
        public string Title { get; private set; }
    }

    public class SPFieldCollection : List<SPField>
    {
        internal SPFieldCollection(XElement owner) : base(owner.Elements("Field").Select(e => new SPField(e))) { }

        public SPField this[Guid id] { get { return Find(f => f.Id == id) ?? throw new ArgumentException("Value does not fall within the expected range."); } }

        /// <summary>Matches the internal name or the display name.</summary>
        public SPField GetField(string strName)
        {
            return Find(f => f.InternalName == strName || f.Title == strName) ?? throw new ArgumentException("Value does not fall within the expected range.");
        }
    }

    public struct SPContentTypeId : IEquatable<SPContentTypeId>
    {
        private readonly string _id;

        /// <summary>
        /// Any string is accepted here and only upper-cased; SharePoint's constructor rejects a
        /// string that is not a valid content type id.
        /// </summary>
        public SPContentTypeId(string id) { _id = id.ToUpperInvariant(); }

        public bool Equals(SPContentTypeId other) { return _id == other._id; }
        public override bool Equals(object obj) { return obj is SPContentTypeId && Equals((SPContentTypeId)obj); }
        public override int GetHashCode() { return (_id ?? string.Empty).GetHashCode(); }
        public override string ToString() { return _id; }
        public static bool operator ==(SPContentTypeId a, SPContentTypeId b) { return a.Equals(b); }
        public static bool operator !=(SPContentTypeId a, SPContentTypeId b) { return !a.Equals(b); }
    }

    public class SPContentType
    {
        internal SPContentType(XElement element)
        {
            Id = new SPContentTypeId((string)element.Attribute("Id"));
            Name = (string)element.Attribute("Name");
            DisplayFormUrl = (string)element.Attribute("DisplayFormUrl");
            EditFormUrl = (string)element.Attribute("EditFormUrl");
        }

        public SPContentTypeId Id { get; private set; }
        public string Name { get; private set; }
        public string DisplayFormUrl { get; private set; }
        public string EditFormUrl { get; private set; }
    }

    /// <summary>The content types of the web and of the webs above it.</summary>
    public class SPContentTypeCollection : List<SPContentType>
    {
        /// <summary>
        /// SharePoint's SPWeb.ContentTypes holds only the web's own content types, with inherited
        /// ones in AvailableContentTypes; this stub merges both.
        /// </summary>
        internal SPContentTypeCollection(SPWeb web)
            : base(web.Element.AncestorsAndSelf("Web").SelectMany(w => w.Elements("ContentType")).Select(e => new SPContentType(e))) { }

        public SPContentType this[SPContentTypeId id] { get { return Find(c => c.Id == id) ?? throw new ArgumentException("Value does not fall within the expected range."); } }
        public SPContentType this[string name] { get { return Find(c => c.Name == name) ?? throw new ArgumentException("Value does not fall within the expected range."); } }
    }
}
