/*
 * Represents a link-entity element that joins another entity beneath an entity or another link. It
 * adds from, to, alias and link type to the shared base content. AddToFetchDocument writes the
 * element and then calls AddElements, so nested links recurse. FromXml reverses this.
 */
using System;
using System.Xml;

namespace Ralviro.Crm.Fetch
{
	public class FetchLinkEntity : FetchEntityBase
	{	
		string _to;
		string _from;
		string _alias;
		FetchLinkType _linkType = FetchLinkType.Default;

		public FetchLinkEntity( string entityName ) : base( entityName )
		{}

		public string From
		{
			get
			{
				return _from;
			}
			set
			{
				_from = value;
			}
		}

		public string To
		{
			get
			{
				return _to;
			}
			set
			{
				_to = value;
			}
		}

		public string Alias
		{
			get
			{
				return _alias;
			}
			set
			{
				_alias = value;
			}
		}

		public FetchLinkType LinkType
		{
			get
			{
				return _linkType;
			}
			set
			{
				_linkType = value;
			}
		}


		internal void AddToFetchDocument( XmlElement entityNode )
		{
			XmlElement linkEntityNode = FetchXmlDocument.AddElement( entityNode, "link-entity" );
			FetchXmlDocument.AddAttribute( linkEntityNode, "name", EntityName );

			// Only null is skipped, so an empty string is still written as an attribute.
			if ( From != null )
				FetchXmlDocument.AddAttribute( linkEntityNode, "from", From );

			if ( To != null )
				FetchXmlDocument.AddAttribute( linkEntityNode, "to", To );

			if ( Alias != null )
				FetchXmlDocument.AddAttribute( linkEntityNode, "alias", Alias );

			// The attribute value is the lowercased enum name, for example Outer gives "outer".
			// Default writes no link-type at all.
			if ( LinkType == FetchLinkType.Inner ||
				LinkType == FetchLinkType.Natural ||
				LinkType == FetchLinkType.Outer ) {
				FetchXmlDocument.AddAttribute( linkEntityNode, "link-type", LinkType.ToString().ToLower() );
			}

			AddElements( linkEntityNode );
		}

		public static FetchLinkEntity FromXml( XmlNode node )
		{
			// A missing name throws XmlException before any child content is parsed.
			XmlAttribute attribute = node.Attributes[ "name" ];
			if ( attribute == null )
				throw new XmlException( "The name attribute in missing in the entity node." );

			FetchLinkEntity linkEntity = new FetchLinkEntity( attribute.Value );
			// Children are parsed before the link's own attributes. The steps touch separate
			// properties, so the order does not change the result.
			linkEntity.PopulateFromXml( node );

			attribute = node.Attributes[ "from" ];
			if ( attribute != null )
				linkEntity.From = attribute.Value;

			attribute = node.Attributes[ "to" ];
			if ( attribute != null )
				linkEntity.To = attribute.Value;
			
			attribute = node.Attributes[ "alias" ];
			if ( attribute != null )
				linkEntity.Alias = attribute.Value;

			attribute = node.Attributes[ "link-type" ];
			if ( attribute != null ) {
				// Matching is case-sensitive, and any other value, such as "Inner", leaves
				// LinkType at Default.
				switch ( attribute.Value ) {
				case "natural":
					linkEntity.LinkType = FetchLinkType.Natural;
					break;
				case "inner":
					linkEntity.LinkType = FetchLinkType.Inner;
					break;
				case "outer":
					linkEntity.LinkType = FetchLinkType.Outer;
					break;
				}
			}

			return linkEntity;
		}
	}
}
