/*
 * Models the root fetch element with paging, aggregate, distinct, paging cookie and one root
 * entity. ToString builds a FetchXmlDocument, adds root attributes and then the entity tree.
 * FromXml reads them back from a string or an XmlDocument.
 */
using System.Xml;

namespace Ralviro.Crm.Fetch
{
	public class FetchStatement
	{
		public FetchStatement()
		{}

		public static FetchStatement FromXml( string xml )
		{
			XmlDocument doc = new XmlDocument();
			// A null resolver keeps LoadXml from fetching external DTDs or entities.
			doc.XmlResolver = null;
			doc.LoadXml( xml );
			return FromXml( doc );
		}

		int _pageCount;
		int _pageNumber = 1;
		bool _aggregate;
		bool _distinct;
		string _pagingCookie;
		FetchEntity _fetchEntity;

		public int PageCount	{
			get {
				return _pageCount;
			}
			set {
				// Negative values are stored as 0, and 0 means no count attribute is written.
				_pageCount = value > 0 ? value : 0;
			}
		}

		public int PageNumber		{
			get {
				return _pageNumber;
			}
			set {
				// The default is 1. Because page is written only above 1, both 0 and 1 produce no
				// page attribute.
				_pageNumber = value > 0 ? value : 0;
			}
		}

		public bool Aggregate	{
			get {
				return _aggregate;
			}
			set {
				_aggregate = value;
			}
		}

		public bool Distinct {
			get {
				return _distinct;
			}
			set {
				_distinct = value;
			}
		}

		public string PagingCookie {
			get {
				return _pagingCookie;
			}
			set {
				_pagingCookie = value;
			}
		}

		public FetchEntity Entity {
			get {
				return _fetchEntity;
			}
			set {
				_fetchEntity = value;
			}
		}


		public override string ToString()
		{
			FetchXmlDocument doc = new FetchXmlDocument();

			// mapping="logical" is added on every call, whatever the other settings are.
			doc.AddRootAttribute( "mapping", "logical" );
			if ( PageCount > 0 )
				doc.AddRootAttribute( "count", PageCount );

			if ( PageNumber > 1 )
				doc.AddRootAttribute( "page", PageNumber );

			if ( Aggregate )
				doc.AddRootAttribute( "aggregate", "true" );

			if ( Distinct )
				doc.AddRootAttribute( "distinct", "true" );

			if ( PagingCookie != null )
				doc.AddRootAttribute( "paging-cookie", PagingCookie );

			if ( Entity != null )
				Entity.AddToFetchDocument( doc );

			return doc.ToString();
		}

		public static FetchStatement FromXml( XmlDocument doc )
		{
			FetchStatement stmt = new FetchStatement();

			if (doc.DocumentElement == null)
				throw new XmlException( "The fetch element is missing." );

			// The root element's name is not checked. int.Parse and bool.Parse throw
			// FormatException on bad text, and a parsed count of -5 is stored as 0 by the setter.
			XmlAttribute attribute = doc.DocumentElement.Attributes[ "count" ];
			if ( attribute != null )
				stmt.PageCount = int.Parse( attribute.Value );

			attribute = doc.DocumentElement.Attributes[ "page" ];
			if ( attribute != null )
				stmt.PageNumber = int.Parse( attribute.Value );

			attribute = doc.DocumentElement.Attributes[ "aggregate" ];
			if ( attribute != null ) 
				stmt.Aggregate = bool.Parse( attribute.Value );

			attribute = doc.DocumentElement.Attributes[ "distinct" ];
			if ( attribute != null ) 
				stmt.Distinct = bool.Parse( attribute.Value );

			attribute = doc.DocumentElement.Attributes[ "paging-cookie" ];
			if ( attribute != null )
				stmt.PagingCookie = attribute.Value;

			// Only the first entity child is used.
			XmlNode entityNode = doc.DocumentElement.SelectSingleNode( "entity" );
			if ( entityNode != null )
				stmt.Entity = FetchEntity.FromXml( entityNode );

			return stmt;
		}
	}
}
