using System.Xml;

namespace Ralviro.Crm.Fetch
{
	/// <summary>
	/// Represents a fetchxml filter.
	/// </summary>
	public class FetchFilter
	{
		FetchFilterType _filterType;

		readonly FetchConditionCollection _conditions = new FetchConditionCollection();
		readonly FetchFilterCollection    _filters    = new FetchFilterCollection();

		
		public FetchFilter( FetchFilterType filterType )
		{
			_filterType = filterType;
		}


		public FetchFilterType FilterType
		{
			get
			{
				return _filterType;
			}
			set
			{
				_filterType = value;
			}
		}


		public FetchConditionCollection Conditions
		{
			get
			{
				return _conditions;
			}
		}

		public FetchFilterCollection Filters
		{
			get
			{
				return _filters;
			}
		}


		/// <summary>
		/// Creates the filter element node in the specified document and appends the string
		/// representation of the filter to it.
		/// </summary>
		/// <param name="entityNode">The parent entity element.</param>
		internal void AddToFetchDocument( XmlElement entityNode )
		{
			// Create the filter element and add the type attribute if necessary.
			XmlElement filterNode = FetchXmlDocument.AddElement( entityNode, "filter" );
			if ( FilterType == FetchFilterType.Or )
				FetchXmlDocument.AddAttribute( filterNode, "type", "or" );

			// Conditions are written before nested filters, so reading and rewriting a filter
			// regroups interleaved children this way.
			if ( Conditions != null ) {
				foreach ( FetchCondition condition in Conditions )
					condition.AddToFetchDocument( filterNode );
			}

			if ( Filters != null ) {
				foreach ( FetchFilter filter in Filters )
					filter.AddToFetchDocument( filterNode );
			}
		}

		public static FetchFilter FromXml( XmlNode node )
		{
			XmlAttribute type = node.Attributes[ "type" ];
			FetchFilterType filterType = FetchFilterType.And;

			// Any type other than exactly "or", a missing one included, reads as And.
			if ( type != null && type.Value == "or" )
				filterType = FetchFilterType.Or;

			FetchFilter filter = new FetchFilter( filterType );
			
			// Nested filters are read recursively, to any depth.
			XmlNodeList filterNodes = node.SelectNodes( "filter" );
			foreach ( XmlNode filterNode in filterNodes )
				filter.Filters.Add( FromXml( filterNode ) );

			XmlNodeList conditionNodes = node.SelectNodes( "condition" );
			foreach ( XmlNode conditionNode in conditionNodes )
				filter.Conditions.Add( FetchCondition.FromXml( conditionNode ) );
				
			return filter;
		}
	}
}
