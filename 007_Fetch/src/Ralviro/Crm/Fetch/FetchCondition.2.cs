using System;
using System.Collections;
using System.Xml;

namespace ralviro.CRM.Fetch {
	/// <summary>
	/// Members are turned into query keywords by ConditionOperatorText; their order and numeric
	/// values never reach the XML.
	/// </summary>
	public enum FetchConditionOperator {
		LowerThan,
		GreaterThan,
		LowerEqual,
		GreaterEqual,
		Equal,
		NotEqual,
		Null,
		NotNull,
		In,
		NotIn,
		Between,
		NotBetween,
		Like,
		NotLike,
		Yesterday,
		Today,
		Tomorrow,
		NextSevenDays,
		LastSevenDays,
		NextWeek,
		LastWeek,
		ThisMonth,
		LastMonth,
		NextMonth,
		On,
		OnOrBefore,
		OnOrAfter,
		ThisYear,
		LastYear,
		NextYear,
		EqualUserId,
		NotEqualUserId,
		EqualBusinessId,
		NotEqualBusinessId,
		LastXHours,
		NextXHours,
		LastXDays,
		NextXDays,
		LastXWeeks,
		NextXWeeks,
		LastXMonths,
		NextXMonths,
		LastXYears,
		NextXYears
	}
	
	/// <summary>
	/// One condition element: an attribute name, an operator and zero or more values. Values are
	/// held as objects and written with ToString.
	/// </summary>
	public class FetchCondition {
		public FetchCondition() {}
		
		public FetchCondition( string attribute ) {
			_attribute = attribute;
		}

		private string _attribute;
		private FetchConditionOperator _conditionOperator;
		/// <summary>
		/// Readonly and created here, so Values is never null; callers add to it rather than
		/// replace it.
		/// </summary>
		private readonly ArrayList _values = new ArrayList();

		public string Attribute {
			get {
				return _attribute;
			}
			set {
				_attribute = value;
			}
		}

		public FetchConditionOperator ConditionOperator {
			get {
				return _conditionOperator;
			}
			set {
				_conditionOperator = value;
			}
		}

		public ArrayList Values {
			get {
				return _values;
			}
		}


		internal void AddToFetchDocument( XmlElement entityNode ) {
			XmlElement conditionNode = FetchXmlDocument.AddElement( entityNode, "condition" );

			FetchXmlDocument.AddAttribute( conditionNode, "attribute", Attribute );
			FetchXmlDocument.AddAttribute( conditionNode, "operator", ConditionOperatorText );

			if ( Values != null ) {
				// List and range operators always get value child elements, even with a single
				// value.
				bool onlyValueAttribute = ConditionOperator != FetchConditionOperator.In &&
					ConditionOperator != FetchConditionOperator.NotIn &&
					ConditionOperator != FetchConditionOperator.Between &&
					ConditionOperator != FetchConditionOperator.NotBetween;

				// Any other operator with exactly one value gets a value attribute. Zero values
				// write nothing, and two or more become child elements. Example: Equal with 5
				// gives value="5"; In with 5 gives <value>5</value>.
				if ( onlyValueAttribute && Values.Count == 1 )
					FetchXmlDocument.AddAttribute( conditionNode, "value", Values[0].ToString() );
				else {                
					foreach ( object value in Values ) {
						XmlElement valueNode = FetchXmlDocument.AddElement( conditionNode, "value" );
						valueNode.InnerText = value.ToString();
					}
				}
			}
		}

		/// <summary>
		/// Reads a condition element. A value attribute wins, and value child elements are read
		/// only when it is absent. Values come back as strings, whatever type they were written
		/// from.
		/// </summary>
		public static FetchCondition FromXml( XmlNode node ) {
			XmlAttribute attribute = node.Attributes[ "attribute" ];
			XmlAttribute _operator = node.Attributes[ "operator" ];

			// The node must carry attribute and operator; neither is checked for null here.
			FetchCondition condition = new FetchCondition(attribute.InnerText);
			condition.ConditionOperatorText = _operator.Value;

			XmlAttribute value = node.Attributes[ "value" ];
			if ( value != null )
				condition.Values.Add( value.Value );
			else {
				XmlNodeList valueNodes = node.SelectNodes( "value" );
				foreach ( XmlNode valueNode in valueNodes )
					condition.Values.Add( valueNode.InnerText );
			}
				
			return condition;
		}

		/// <summary>
		/// Maps each operator to its query keyword and back. Both switches must be kept in step
		/// when an operator is added.
		/// </summary>
		private string ConditionOperatorText {
			get {
				switch ( ConditionOperator ) {
					case FetchConditionOperator.LowerThan:
						return "lt";
					case FetchConditionOperator.GreaterThan:
						return "gt";
					case FetchConditionOperator.LowerEqual:
						return "le";
					case FetchConditionOperator.GreaterEqual:
						return "ge";
					case FetchConditionOperator.Equal:
						return "eq";
					case FetchConditionOperator.NotEqual:
						return "ne";
					case FetchConditionOperator.Null:
						return "null";
					case FetchConditionOperator.NotNull:
						return "not-null";
					case FetchConditionOperator.In:
						return "in";
					case FetchConditionOperator.NotIn:
						return "not-in";
					case FetchConditionOperator.Between:
						return "between";
					case FetchConditionOperator.NotBetween:
						return "not-between";
					case FetchConditionOperator.Like:
						return "like";
					case FetchConditionOperator.NotLike:
						return "not-like";
					case FetchConditionOperator.Yesterday:
						return "yesterday";
					case FetchConditionOperator.Today:
						return "today";
					case FetchConditionOperator.Tomorrow:
						return "tomorrow";
					case FetchConditionOperator.NextSevenDays:
						return "next-seven-days";
					case FetchConditionOperator.LastSevenDays:
						return "last-seven-days";
					case FetchConditionOperator.NextWeek:
						return "next-week";
					case FetchConditionOperator.LastWeek:
						return "last-week";
					case FetchConditionOperator.ThisMonth:
						return "this-month";
					case FetchConditionOperator.LastMonth:
						return "last-month";
					case FetchConditionOperator.NextMonth:
						return "next-month";
					case FetchConditionOperator.On:
						return "on";
					case FetchConditionOperator.OnOrBefore:
						return "on-or-before";
					case FetchConditionOperator.OnOrAfter:
						return "on-or-after";
					case FetchConditionOperator.ThisYear:
						return "this-year";
					case FetchConditionOperator.LastYear:
						return "last-year";
					case FetchConditionOperator.NextYear:
						return "next-year";
					case FetchConditionOperator.EqualUserId:
						return "eq-userid";
					case FetchConditionOperator.NotEqualUserId:
						return "ne-userid";
					case FetchConditionOperator.EqualBusinessId:
						return "eq-businessid";
					case FetchConditionOperator.NotEqualBusinessId:
						return "ne-businessid";
					case FetchConditionOperator.LastXHours:
						return "last-x-hours";
					case FetchConditionOperator.NextXHours:
						return "next-x-hours";
					case FetchConditionOperator.LastXDays:
						return "last-x-days";
					case FetchConditionOperator.NextXDays:
						return "next-x-days";
					case FetchConditionOperator.LastXWeeks:
						return "last-x-weeks";
					case FetchConditionOperator.NextXWeeks:
						return "next-x-weeks";
					case FetchConditionOperator.LastXMonths:
						return "last-x-months"; 
					case FetchConditionOperator.NextXMonths:
						return "next-x-months";
					case FetchConditionOperator.LastXYears:
						return "last-x-years";
					case FetchConditionOperator.NextXYears:
						return "next-x-years";
					// A value outside the enum members is written as an empty operator string.
					default:
						return "";
				}
			}
			set {
				// A missing operator string falls back to LowerThan.
				if (value == null) {
					ConditionOperator = FetchConditionOperator.LowerThan;
				} else {
					// An unrecognised keyword matches no case and leaves ConditionOperator at its
					// previous value.
					switch (value) {
						case "lt"            : ConditionOperator = FetchConditionOperator.LowerThan;
							break;
						case "gt"            : ConditionOperator = FetchConditionOperator.GreaterThan;
							break;
						case "le"            : ConditionOperator = FetchConditionOperator.LowerEqual;
							break;
						case "ge"            : ConditionOperator = FetchConditionOperator.GreaterEqual;
							break;
						case "eq"            : ConditionOperator = FetchConditionOperator.Equal;
							break;
						case "ne"            : ConditionOperator = FetchConditionOperator.NotEqual;
							break;
						case "null"          : ConditionOperator = FetchConditionOperator.Null;
							break;
						case "not-null"      : ConditionOperator = FetchConditionOperator.NotNull;
							break;
						case "in"            : ConditionOperator = FetchConditionOperator.In;
							break;
						case "not-in"        : ConditionOperator = FetchConditionOperator.NotIn;
							break;
						case "between"       : ConditionOperator = FetchConditionOperator.Between;
							break;
						case "not-between"   : ConditionOperator = FetchConditionOperator.NotBetween;
							break;
						case "like"          : ConditionOperator = FetchConditionOperator.Like;
							break;
						case "not-like"      : ConditionOperator = FetchConditionOperator.NotLike;
							break;
						case "yesterday"     : ConditionOperator = FetchConditionOperator.Yesterday;
							break;
						case "today"         : ConditionOperator = FetchConditionOperator.Today;
							break;
						case "tomorrow"      : ConditionOperator = FetchConditionOperator.Tomorrow;
							break;
						case "next-seven-days" : ConditionOperator = FetchConditionOperator.NextSevenDays;
							break;
						case "last-seven-days" : ConditionOperator = FetchConditionOperator.LastSevenDays;
							break;
						case "next-week"     : ConditionOperator = FetchConditionOperator.NextWeek;
							break;
						case "last-week"     : ConditionOperator = FetchConditionOperator.LastWeek;
							break;
						case "this-month"    : ConditionOperator = FetchConditionOperator.ThisMonth;
							break;
						case "last-month"    : ConditionOperator = FetchConditionOperator.LastMonth;
							break;
						case "next-month"    : ConditionOperator = FetchConditionOperator.NextMonth;
							break;
						case "on"            : ConditionOperator = FetchConditionOperator.On;
							break;
						case "on-or-before"  : ConditionOperator = FetchConditionOperator.OnOrBefore;
							break;
						case "on-or-after"   : ConditionOperator = FetchConditionOperator.OnOrAfter;
							break;
						case "this-year"     : ConditionOperator = FetchConditionOperator.ThisYear;
							break;
						case "last-year"     : ConditionOperator = FetchConditionOperator.LastYear;
							break;
						case "next-year"     : ConditionOperator = FetchConditionOperator.NextYear;
							break;
						case "eq-userid"     : ConditionOperator = FetchConditionOperator.EqualUserId;
							break;
						case "ne-userid"     : ConditionOperator = FetchConditionOperator.NotEqualUserId;
							break;
						case "eq-businessid" : ConditionOperator = FetchConditionOperator.EqualBusinessId;
							break;
						case "ne-businessid" : ConditionOperator = FetchConditionOperator.NotEqualBusinessId;
							break;
						case "last-x-hours"  : ConditionOperator = FetchConditionOperator.LastXHours;
							break;
						case "next-x-hours"  : ConditionOperator = FetchConditionOperator.NextXHours;
							break;
						case "last-x-days"   : ConditionOperator = FetchConditionOperator.LastXDays;
							break;
						case "next-x-days"   : ConditionOperator = FetchConditionOperator.NextXDays;
							break;
						case "last-x-weeks"  : ConditionOperator = FetchConditionOperator.LastXWeeks;
							break;
						case "next-x-weeks"  : ConditionOperator = FetchConditionOperator.NextXWeeks;
							break;
						case "last-x-months" : ConditionOperator = FetchConditionOperator.LastXMonths;
							break;
						case "next-x-months" : ConditionOperator = FetchConditionOperator.NextXMonths;
							break;
						case "last-x-years"  : ConditionOperator = FetchConditionOperator.LastXYears;
							break;
						case "next-x-years"  : ConditionOperator = FetchConditionOperator.NextXYears;
							break;
					}
				}
			}
		}
	}
}
