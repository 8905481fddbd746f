/*
 * Wraps an XmlDocument whose fetch root element is created in the constructor. The static helpers
 * create nodes through the parent's OwnerDocument, so writers need only their parent element to
 * build nested content.
 */
using System.Xml;

namespace Ralviro.Crm.Fetch
{
	internal class FetchXmlDocument
	{
		public FetchXmlDocument()
		{
			_doc = new XmlDocument();

			_root = _doc.CreateElement("fetch");
			_doc.AppendChild(_root);
		}

		XmlDocument _doc;
		XmlElement _root;

		internal void AddRootAttribute( string name, object value )
		{
			AddAttribute( _root, name, value );
		}

		internal static void AddAttribute( XmlNode parent, string name, object value )
		{
			XmlAttribute attribute = parent.OwnerDocument.CreateAttribute( name );
			// The value is converted with ToString, so 50 becomes "50", and a null value throws
			// NullReferenceException.
			attribute.Value = value.ToString();
			parent.Attributes.Append(attribute);

		}

		internal XmlElement AddRootElement( string name )
		{
			return AddElement(_root, name);
		}

		internal static XmlElement AddElement( XmlElement parentElement, string name )
		{
			XmlElement childEl = parentElement.OwnerDocument.CreateElement(name);
			parentElement.AppendChild( childEl );

			return childEl;
		}

		public override string ToString()
		{
			// No XML declaration node is added, so the output starts at the fetch element.
			return _doc.OuterXml;
		}
	}
}
