// Stand-in for SharePoint Server: lists, items, files, views and queries, held in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint {
    public enum SPListTemplateType { GenericList = 100, DocumentLibrary = 101 }

    public class SPListCollection {
        readonly List<SPList> lists = new List<SPList>();
        readonly SPWeb web;

        internal SPListCollection(SPWeb web) {
            this.web = web;
        }

        public int Count { get { return lists.Count; } }

        public SPList this[Guid uniqueId] {
            get {
                SPList list = lists.FirstOrDefault(l => l.ID == uniqueId);
                if (list == null) throw new ArgumentException("No list with id " + uniqueId);
                return list;
            }
        }

        public SPList TryGetList(string listTitle) {
            return lists.FirstOrDefault(l => l.Title == listTitle);
        }

        /// <summary>
        /// In this stub, description and template type are ignored, so a DocumentLibrary is a plain
        /// list, unlike SharePoint, which builds the list from its template.
        /// </summary>
        public Guid Add(string title, string description, SPListTemplateType templateType) {
            var list = new SPList(web, title);
            lists.Add(list);
            return list.ID;
        }
    }

    public class SPList : SPSecurableObject {
        internal readonly List<SPListItem> Items = new List<SPListItem>();

        internal SPList(SPWeb web, string title) {
            ParentWeb = web;
            Title = title;
            RootFolder = new SPFolder(this);
            Fields.Add("Title", SPFieldType.Text, false);
        }

        public Guid ID { get; } = Guid.NewGuid();
        public string Title { get; }
        public SPWeb ParentWeb { get; }
        public SPFieldCollection Fields { get; } = new SPFieldCollection();
        public SPView DefaultView { get; } = new SPView();
        public SPFolder RootFolder { get; }

        public SPListItem AddItem() {
            return new SPListItem(this);
        }

        public SPListItem GetItemByIdAllFields(int id) {
            SPListItem item = Items.FirstOrDefault(i => i.ID == id);
            if (item == null) throw new ArgumentException("No item with id " + id);
            return item;
        }

        // Evaluates the query's Where/Eq; items are kept in the order they were created, which is its OrderBy Created.
        public SPListItemCollection GetItems(SPQuery query) {
            // In this stub, only a query with exactly one Eq works and anything else throws at
            // Single, unlike SharePoint, which evaluates full CAML.
            XElement eq = XElement.Parse("<Query>" + query.Query + "</Query>").Descendants("Eq").Single();
            string name = eq.Element("FieldRef").Attribute("Name").Value, value = eq.Element("Value").Value;
            return new SPListItemCollection(Items.Where(i => Convert.ToString(i[name]) == value).ToList());
        }

        /// <summary>
        /// Empty in this stub, since changes live in memory at once, unlike SharePoint, which saves
        /// them to the content database.
        /// </summary>
        public void Update() { }
    }

    public class SPListItem : SPSecurableObject {
        readonly Dictionary<Guid, object> values = new Dictionary<Guid, object>();

        internal SPListItem(SPList list) {
            ParentList = list;
        }

        public int ID { get; private set; }
        public SPList ParentList { get; }
        public SPFile File { get; internal set; }
        public string Title { get { return this["Title"] as string; } }

        public object this[Guid fieldId] {
            get {
                object value;
                values.TryGetValue(fieldId, out value);
                return value;
            }
            set { values[fieldId] = value; }
        }

        public object this[string fieldName] {
            get { return this[ParentList.Fields.GetField(fieldName).Id]; }
            set { this[ParentList.Fields.GetField(fieldName).Id] = value; }
        }

        public void Update() {
            if (ID != 0) return;
            ID = ParentList.Items.Count + 1;
            ParentList.Items.Add(this);
        }
    }

    public class SPListItemCollection {
        readonly List<SPListItem> items;

        internal SPListItemCollection(List<SPListItem> items) {
            this.items = items;
        }

        public int Count { get { return items.Count; } }
        public SPListItem this[int index] { get { return items[index]; } }
    }

    public class SPFolder {
        internal SPFolder(SPList list) {
            Files = new SPFileCollection(list);
        }

        public SPFileCollection Files { get; }
    }

    public class SPFileCollection {
        readonly SPList list;

        internal SPFileCollection(SPList list) {
            this.list = list;
        }

        /// <summary>
        /// In this stub, urlOfFile is ignored, unlike SharePoint, which stores the file under that
        /// name.
        /// </summary>
        public SPFile Add(string urlOfFile, byte[] file) {
            SPListItem item = list.AddItem();
            item.File = new SPFile(item, file);
            item.Update();
            return item.File;
        }
    }

    public class SPFile {
        readonly byte[] content;

        internal SPFile(SPListItem item, byte[] content) {
            Item = item;
            this.content = content;
        }

        public SPListItem Item { get; }

        public byte[] OpenBinary() {
            return (byte[]) content.Clone();
        }
    }

    public class SPView {
        public SPViewFieldCollection ViewFields { get; } = new SPViewFieldCollection();

        public void Update() { }
    }

    public class SPViewFieldCollection {
        readonly List<string> names = new List<string>();

        public void Add(SPField field) {
            names.Add(field.InternalName);
        }

        public bool Exists(string strField) {
            return names.Contains(strField);
        }
    }

    public class SPQuery {
        public string Query { get; set; }
    }
}
