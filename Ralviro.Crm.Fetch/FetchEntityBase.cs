/*
 * Holds the content shared by entity and link-entity elements: columns, orders, a filter and
 * nested link entities. AddElements writes them as children of a given element in that fixed
 * order. PopulateFromXml reads the same child elements back. Orders and LinkEntities are created
 * once and exposed without setters. Columns and Filter stay null until assigned.
 */
using System;
using System.Xml;
using System.Collections.Specialized;

namespace Ralviro.Crm.Fetch
{
	public abstract class FetchEntityBase 
	{
		public FetchEntityBase( string entityName )
		{
			_entityName = entityName;
		}

		string _entityName;
		FetchColumnSet _columnSet;
		FetchFilter _filter;

		readonly FetchOrderCollection			_orders		  = new FetchOrderCollection();
		readonly FetchLinkEntityCollection	_linkedEntities = new FetchLinkEntityCollection();
		
		public string EntityName
		{
			get
			{
				return _entityName;
			}
		}
		
		public FetchColumnSet Columns
		{
			get
			{
				return _columnSet;
			}

			set
			{
				_columnSet = value;
			}
		}

		public FetchOrderCollection Orders
		{
			get
			{
				return _orders;
			}
		}

		public FetchFilter Filter
		{
			get
			{
				return _filter;
			}
			set
			{
				_filter = value;
			}
		}

		public FetchLinkEntityCollection LinkEntities
		{
			get
			{
				return _linkedEntities;
			}
		}


		/// <summary>
		/// FetchLinkEntity also calls this for its own element, so nested link entities are written
		/// recursively.
		/// </summary>
		internal void AddElements( XmlElement parentElement )
		{
			if ( Columns != null )
				Columns.AddToFetchDocument( parentElement );

			if ( Orders != null ) {
				foreach ( FetchOrder order in Orders )
					order.AddToFetchDocument( parentElement );
			}
			
			if ( Filter != null )
				Filter.AddToFetchDocument( parentElement );

			if ( LinkEntities != null ) {
				foreach ( FetchLinkEntity linkEntity in LinkEntities )
					linkEntity.AddToFetchDocument( parentElement );
			}
		}


		protected void PopulateFromXml( XmlNode node )
		{
			// An all-attributes child takes precedence, and any attribute elements beside it are
			// then ignored.
			XmlNode allAttributesNode = node.SelectSingleNode( "all-attributes" );
			if ( allAttributesNode != null )
				Columns = new FetchColumnSet( true );
			else {
				XmlNodeList attributeNodes = node.SelectNodes( "attribute" );
				StringCollection columns = new StringCollection();

				string alias = null;
				FetchAggregate aggregate = FetchAggregate.None;

				// A node with a missing or empty name adds no column, but its aggregate is still
				// read. A count on any node marks the whole set as Count, and the last non-empty
				// alias wins.
				foreach ( XmlNode attributeNode in attributeNodes ) {
					XmlAttribute name = attributeNode.Attributes[ "name" ];
					if ( name != null && name.Value.Length > 0 )
						columns.Add( name.Value );

					XmlAttribute aggregateAttribute = attributeNode.Attributes["aggregate"];
					if(aggregateAttribute != null && aggregateAttribute.Value == "count")
					{
						aggregate = FetchAggregate.Count;
						XmlAttribute aliasAttribute = attributeNode.Attributes["alias"];
						if(aliasAttribute != null && aliasAttribute.Value.Length > 0)
							alias = aliasAttribute.Value;
					}
				}

				// When no named attributes are found, Columns is left unchanged. For example, the
				// attribute element name="x" aggregate="count" alias="n" gives columns {"x"},
				// Count and alias "n".
				if ( columns.Count > 0 ) {
					string[] cols = new string[ columns.Count ];
					columns.CopyTo( cols, 0 );
					Columns = new FetchColumnSet( cols );
					Columns.Aggregate = aggregate;
					Columns.Alias = alias;
				}
			}
			
			// Orders and link entities are appended to the existing collections, not replacing
			// them. Only the first filter child is read.
			XmlNodeList orderNodes = node.SelectNodes( "order" );
			foreach ( XmlNode orderNode in orderNodes )
				Orders.Add( FetchOrder.FromXml( orderNode ) );

			XmlNode filterNode = node.SelectSingleNode( "filter" );
			if ( filterNode != null )
				Filter = FetchFilter.FromXml( filterNode );

			XmlNodeList linkEntityNodes = node.SelectNodes( "link-entity" );
			foreach ( XmlNode linkEntityNode in linkEntityNodes )
				LinkEntities.Add( FetchLinkEntity.FromXml( linkEntityNode ) );
		}
	}
}
