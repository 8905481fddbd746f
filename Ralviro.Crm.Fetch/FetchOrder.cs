using System;
using System.Xml;

namespace Ralviro.Crm.Fetch
{
	/// <summary>
	/// One sort attribute, ascending unless Descending is set.
	/// </summary>
	public class FetchOrder
	{
		public FetchOrder()
		{}

		public FetchOrder(string attribute) : this( attribute, false )
		{}

		public FetchOrder( string attribute, bool descending )
		{
			_attribute = attribute;
			_descending = descending;
		}

		string _attribute;
		bool _descending;

		public string Attribute { 
			get {
				return _attribute;
			}
			set {
				_attribute = value;
			}
		}

		public bool Descending {
			get {
				return _descending;
			}
			set {
				_descending = value;
			}
		}


		/// <summary>
		/// Creates the order element node in the specified document and appends the string
		/// representation of the order to it.
		/// </summary>
		/// <param name="entityNode">The parent entity element.</param>
		internal void AddToFetchDocument( XmlElement entityNode )
		{
			XmlElement orderNode = FetchXmlDocument.AddElement( entityNode, "order" );
			
			FetchXmlDocument.AddAttribute( orderNode, "attribute", Attribute );			
			// Ascending is the default, so only descending="true" is ever written.
			if ( Descending )
				FetchXmlDocument.AddAttribute( orderNode, "descending", "true" );
		}
		
		public static FetchOrder FromXml( XmlNode node )
		{
			XmlAttribute attribute = node.Attributes[ "attribute" ];
			XmlAttribute descending = node.Attributes[ "descending" ];
			// bool.Parse accepts only true or false, ignoring case and surrounding whitespace;
			// anything else throws FormatException.
			bool isDescending = descending != null && bool.Parse( descending.Value );
			// The node must carry an attribute attribute.
			return new FetchOrder( attribute.Value, isDescending );
		}
	}
}
