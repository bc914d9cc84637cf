// Stand-in for SharePoint Server: fields, field collections and URL values, held in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint {
    public enum SPFieldType { Text, DateTime, URL }

    public class SPField {
        public Guid Id { get; internal set; }
        public string Title { get; internal set; }
        public string InternalName { get; internal set; }
        public SPFieldType Type { get; internal set; }

        /// <summary>
        /// Every field type formats here with Convert.ToString in the current culture, unlike
        /// SharePoint, where field classes format by their own type.
        /// </summary>
        public string GetFieldValueAsText(object value) {
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    public class SPFieldDateTime : SPField { }

    public class SPFieldCollection {
        readonly List<SPField> fields = new List<SPField>();

        public int Count { get { return fields.Count; } }

        public SPField GetField(string strName) {
            return Find(strName, f => f.Title == strName || f.InternalName == strName);
        }

        public SPField GetFieldByInternalName(string strName) {
            return Find(strName, f => f.InternalName == strName);
        }

        public bool ContainsField(string fieldName) {
            return fields.Any(f => f.Title == fieldName || f.InternalName == fieldName);
        }

        public string Add(SPField field) {
            fields.Add(field);
            return field.InternalName;
        }

        /// <summary>
        /// In this stub, bRequired is ignored and the display name is the internal name unchanged,
        /// unlike SharePoint, which encodes characters such as spaces.
        /// </summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired) {
            return Add(Guid.NewGuid(), strDisplayName, strDisplayName, type);
        }

        public string AddFieldAsXml(string strXml) {
            XElement field = XElement.Parse(strXml);
            return Add(new Guid((string) field.Attribute("ID")), (string) field.Attribute("Name"),
                       (string) field.Attribute("DisplayName"),
                       (SPFieldType) Enum.Parse(typeof(SPFieldType), (string) field.Attribute("Type")));
        }

        string Add(Guid id, string internalName, string title, SPFieldType type) {
            SPField field = type == SPFieldType.DateTime ? new SPFieldDateTime() : new SPField();
            field.Id = id;
            field.InternalName = internalName;
            field.Title = title;
            field.Type = type;
            return Add(field);
        }

        SPField Find(string name, Func<SPField, bool> match) {
            SPField field = fields.FirstOrDefault(match);
            if (field == null) throw new ArgumentException("No field named " + name);
            return field;
        }
    }

    public class SPFieldUrlValue {
        public SPFieldUrlValue(string fieldValue) {
            int comma = fieldValue.IndexOf(", ", StringComparison.Ordinal);
            Url = comma < 0 ? fieldValue : fieldValue.Substring(0, comma);
            Description = comma < 0 ? fieldValue : fieldValue.Substring(comma + 2);
        }

        public string Url { get; }
        public string Description { get; }
    }
}
