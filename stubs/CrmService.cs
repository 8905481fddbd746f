// Stand-in for the CRM server's data web service proxy: it keeps a copy of each record as Create
// sends it, as the server would store it, and answers Fetch from them in the server's result
// format. It reads the fetched entity, its attributes, count and page, and evaluates no filters or
// orders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Ralviro.Crm.Services.CrmData3
{
    public class CrmService
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(DynamicEntity),
            typeof(Property).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Property))).ToArray());
        private readonly List<DynamicEntity> _records = new List<DynamicEntity>();

        /// <summary>
        /// The server's Create returns the new record's key and assigns one when the record has
        /// none. This stub returns nothing and stores the record exactly as sent, so a record
        /// created without its primary key stays without one.
        /// </summary>
        public void Create(DynamicEntity entity)
        {
            var sent = new StringWriter();
            Serializer.Serialize(sent, entity);
            _records.Add((DynamicEntity)Serializer.Deserialize(new StringReader(sent.ToString())));
        }

        public string Fetch(string fetchXml)
        {
            var fetch = new XmlDocument();
            fetch.LoadXml(fetchXml);
            var entity = (XmlElement)fetch.DocumentElement.SelectSingleNode("entity");
            bool allAttributes = entity.SelectSingleNode("all-attributes") != null;
            var names = entity.SelectNodes("attribute").Cast<XmlElement>().Select(a => a.GetAttribute("name")).ToList();
            var records = _records.Where(r => r.Name == entity.GetAttribute("name")).ToList();
            int count = fetch.DocumentElement.HasAttribute("count") ? int.Parse(fetch.DocumentElement.GetAttribute("count")) : records.Count;
            int page = fetch.DocumentElement.HasAttribute("page") ? int.Parse(fetch.DocumentElement.GetAttribute("page")) : 1;

            var output = new StringWriter();
            using (var writer = XmlWriter.Create(output, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("resultset");
                writer.WriteAttributeString("morerecords", page * count < records.Count ? "1" : "0");
                writer.WriteAttributeString("paging-cookie", "<cookie page=\"" + page + "\" />");
                foreach (DynamicEntity record in records.Skip((page - 1) * count).Take(count))
                {
                    writer.WriteStartElement("result");
                    foreach (Property property in record.Properties)
                    {
                        if (allAttributes || names.Contains(property.Name))
                            WriteValue(writer, property);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return output.ToString();
        }

        private static object Field(object owner, string name)
        {
            FieldInfo field = owner.GetType().GetField(name);
            return field == null ? null : field.GetValue(owner);
        }

        /// <summary>
        /// Writes one attribute element; a null value writes none.
        /// </summary>
        private static void WriteValue(XmlWriter writer, Property property)
        {
            object value = Field(property, "Value");
            if (value == null || true.Equals(Field(value, "IsNull")))
                return;
            var reference = value as CrmReference;
            var dateTime = value as CrmDateTime;
            if (value is DynamicEntity[] || (dateTime != null && string.IsNullOrEmpty(dateTime.Value)))
                return;

            writer.WriteStartElement(property.Name);
            if (reference != null)
            {
                writer.WriteAttributeString("name", reference.name);
                writer.WriteAttributeString("type", reference.type);
                writer.WriteString(reference.Value.ToString("B").ToUpperInvariant());
            }
            else if (dateTime != null)
            {
                DateTime parsed = DateTime.Parse(dateTime.Value, CultureInfo.InvariantCulture);
                writer.WriteAttributeString("date", parsed.ToShortDateString());
                writer.WriteAttributeString("time", parsed.ToShortTimeString());
                writer.WriteString(dateTime.Value);
            }
            else
            {
                object raw = value is string ? value : Field(value, "Value");
                writer.WriteString(raw is Guid ? ((Guid)raw).ToString("B").ToUpperInvariant() : Convert.ToString(raw, CultureInfo.InvariantCulture));
            }
            writer.WriteEndElement();
        }
    }
}
