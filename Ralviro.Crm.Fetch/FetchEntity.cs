using System.Xml;

namespace Ralviro.Crm.Fetch
{
	/// <summary>
	/// Represents a fetchxml entity element.
	/// </summary>
	public class FetchEntity : FetchEntityBase
	{
		public FetchEntity( string entityName ) : base ( entityName )
		{}

		/// <summary>
		/// Creates the entity element node in the specified document and appends the string
		/// representation of the entity to it.
		/// </summary>
		/// <param name="doc">The document to add the entity element to.</param>
		internal void AddToFetchDocument( FetchXmlDocument doc )
		{
			// Create the entity element and add the name attribute.
			XmlElement entityNode = doc.AddRootElement( "entity" );
			// The name is always written, before any child elements.
			FetchXmlDocument.AddAttribute( entityNode, "name", EntityName );

			AddElements( entityNode );
		}

		/// <summary>
		/// Reads an entity element. A missing name attribute throws XmlException before anything
		/// else is read.
		/// </summary>
		public static FetchEntity FromXml( XmlNode node )
		{
			XmlAttribute name = node.Attributes[ "name" ];
			if ( name == null )
				throw new XmlException( "The name attribute in missing in the entity node." );

			FetchEntity entity = new FetchEntity( name.Value );
			entity.PopulateFromXml( node );
			return entity;
		}
	}
}
