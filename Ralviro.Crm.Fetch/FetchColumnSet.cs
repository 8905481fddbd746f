/*
 * Describes which attributes an entity returns and writes them into fetch XML. AddToFetchDocument
 * writes either a single all-attributes element, ignoring Columns, or one attribute element per
 * column name. A count aggregate and alias apply to the set as a whole. The default constructor
 * leaves Columns null.
 */
using System;
using System.Xml;
using System.Collections.Specialized;

namespace Ralviro.Crm.Fetch
{
	public class FetchColumnSet
	{
		bool _allColumns = false;
		StringCollection _columns;

		FetchAggregate _aggregate;
		string _alias;

		public FetchColumnSet()
		{}

		public FetchColumnSet( string[] columns )
		{
			_columns = new StringCollection();
			_columns.AddRange( columns );
		}

		public FetchColumnSet( bool allColumns )
		{
			_allColumns = allColumns;
		}

		public FetchAggregate Aggregate
		{
			get
			{
				return _aggregate;
			}
			set
			{
				_aggregate = value;
			}
		}

		public bool AllColumns
		{
			get
			{
				return _allColumns;
			}
			set
			{
				_allColumns = value;
			}
		}

		public StringCollection Columns
		{
			get
			{
				return _columns;
			}
			set
			{
				_columns = value;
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

		public bool Contains( string attribute )
		{
			// A null Columns yields false instead of throwing, so a set built with the default or
			// bool constructor can be queried.
			return ( Columns == null ? false : Columns.Contains(attribute) );
		}

		internal void AddToFetchDocument( XmlElement entityNode )
		{
			if ( AllColumns )
			{
				XmlElement allAttributes = entityNode.OwnerDocument.CreateElement("all-attributes");
				entityNode.AppendChild(allAttributes);
			}
			else
			{
				if (Columns != null)
				{
					foreach ( string column in Columns )
					{
						// <attribute name="column" />
						XmlElement columnNode = FetchXmlDocument.AddElement( entityNode, "attribute" );
						FetchXmlDocument.AddAttribute( columnNode, "name", column );
						// With Count, only the first column is written, and it carries the
						// aggregate and the alias. For example, columns {"a","b"} produce one
						// attribute element for "a" with aggregate="count".
						if(Aggregate == FetchAggregate.Count)
						{
							FetchXmlDocument.AddAttribute(columnNode, "aggregate", "count");
							if(Alias != null && Alias.Length > 0)
								FetchXmlDocument.AddAttribute(columnNode, "alias", Alias);
							// The colum attribute is optional. Breaking the loop if a count node is found.
							break;
						}
					}
				}
			}
		}
	}
}
