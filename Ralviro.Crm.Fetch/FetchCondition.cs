/*
 * Holds one filter condition of a fetch query: an attribute name, an operator and a list of
 * values, and converts it to and from a "condition" XML element. The operator is stored as an enum
 * and converted to and from its text form by the private ConditionOperatorText property. Both
 * AddToFetchDocument and FromXml go through that property, so the two directions use one table.
 * AddToFetchDocument writes each value through GetFormattedValue, as one "value" attribute or as
 * several child "value" elements. FromXml reads either shape back and keeps every value as a plain
 * string.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;

namespace Ralviro.Crm.Fetch
{
	public class FetchCondition
	{
		public FetchCondition()
		{
		}

		/// <summary>
		/// Sets only the attribute name; the operator stays at its LowerThan default and the value
		/// list starts empty.
		/// </summary>
		public FetchCondition(string attribute)
		{
			_attribute = attribute;
		}

		private string _attribute = null;
		public string Attribute
		{
			get {return _attribute;}
			set {_attribute = value;}
		}

		/// <summary>
		/// Because the default is LowerThan, a condition whose operator is never set is written
		/// with operator "lt".
		/// </summary>
		private FetchConditionOperator _conditionOperator = FetchConditionOperator.LowerThan;
		public FetchConditionOperator ConditionOperator
		{
			get {return _conditionOperator;}
			set {_conditionOperator = value;}
		}

		/// <summary>
		/// Converts between the enum and the operator text written to the XML. Each case in the
		/// getter has a matching case in the setter, so a value written out reads back as the same
		/// enum member. A new enum member needs a case added in both switches.
		/// </summary>
		private string ConditionOperatorText
		{
			get
			{
				// An enum value with no case here, such as an integer cast to the enum, falls to
				// the default and produces an empty operator string.
				switch (this.ConditionOperator)
				{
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
					default:
						return "";
				}
			}
			// A null value resets the operator to LowerThan. Matching is exact and case-sensitive,
			// so text such as "EQ" or an unknown name matches no case and leaves the current
			// operator unchanged, without any error.
			set
			{
				if (value == null)
				{
					this.ConditionOperator = FetchConditionOperator.LowerThan;
					return;
				}
				
				switch (value)
				{
					case "lt": 
						this.ConditionOperator = FetchConditionOperator.LowerThan;
						break;
					case "gt":
						this.ConditionOperator = FetchConditionOperator.GreaterThan;
						break;
					case "le":
						this.ConditionOperator = FetchConditionOperator.LowerEqual;
						break;
					case "ge":
						this.ConditionOperator = FetchConditionOperator.GreaterEqual;
						break;
					case "eq":
						this.ConditionOperator = FetchConditionOperator.Equal;
						break;
					case "ne":
						this.ConditionOperator = FetchConditionOperator.NotEqual;
						break;
					case "null":
						this.ConditionOperator = FetchConditionOperator.Null;
						break;
					case "not-null":
						this.ConditionOperator = FetchConditionOperator.NotNull;
						break;
					case "in":
						this.ConditionOperator = FetchConditionOperator.In;
						break;
					case "not-in":
						this.ConditionOperator = FetchConditionOperator.NotIn;
						break;
					case "between":
						this.ConditionOperator = FetchConditionOperator.Between;
						break;
					case "not-between":
						this.ConditionOperator = FetchConditionOperator.NotBetween;
						break;
					case "like":
						this.ConditionOperator = FetchConditionOperator.Like;
						break;
					case "not-like":
						this.ConditionOperator = FetchConditionOperator.NotLike;
						break;
					case "yesterday":
						this.ConditionOperator = FetchConditionOperator.Yesterday;
						break;
					case "today":
						this.ConditionOperator = FetchConditionOperator.Today;
						break;
					case "tomorrow":
						this.ConditionOperator = FetchConditionOperator.Tomorrow;
						break;
					case "next-seven-days":
						this.ConditionOperator = FetchConditionOperator.NextSevenDays;
						break;
					case "last-seven-days":
						this.ConditionOperator = FetchConditionOperator.LastSevenDays;
						break;
					case "next-week":
						this.ConditionOperator = FetchConditionOperator.NextWeek;
						break;
					case "last-week":
						this.ConditionOperator = FetchConditionOperator.LastWeek;
						break;
					case "this-month":
						this.ConditionOperator = FetchConditionOperator.ThisMonth;
						break;
					case "last-month":
						this.ConditionOperator = FetchConditionOperator.LastMonth;
						break;
					case "next-month":
						this.ConditionOperator = FetchConditionOperator.NextMonth;
						break;
					case "on":
						this.ConditionOperator = FetchConditionOperator.On;
						break;
					case "on-or-before":
						this.ConditionOperator = FetchConditionOperator.OnOrBefore;
						break;
					case "on-or-after":
						this.ConditionOperator = FetchConditionOperator.OnOrAfter;
						break;
					case "this-year":
						this.ConditionOperator = FetchConditionOperator.ThisYear;
						break;
					case "last-year":
						this.ConditionOperator = FetchConditionOperator.LastYear;
						break;
					case "next-year":
						this.ConditionOperator = FetchConditionOperator.NextYear;
						break;
					case "eq-userid":
						this.ConditionOperator = FetchConditionOperator.EqualUserId;
						break;
					case "ne-userid":
						this.ConditionOperator = FetchConditionOperator.NotEqualUserId;
						break;
					case "eq-businessid":
						this.ConditionOperator = FetchConditionOperator.EqualBusinessId;
						break;
					case "ne-businessid":
						this.ConditionOperator = FetchConditionOperator.NotEqualBusinessId;
						break;
					case "last-x-hours":
						this.ConditionOperator = FetchConditionOperator.LastXHours;
						break;
					case "next-x-hours":
						this.ConditionOperator = FetchConditionOperator.NextXHours;
						break;
					case "last-x-days":
						this.ConditionOperator = FetchConditionOperator.LastXDays;
						break;
					case "next-x-days":
						this.ConditionOperator = FetchConditionOperator.NextXDays;
						break;
					case "last-x-weeks":
						this.ConditionOperator = FetchConditionOperator.LastXWeeks;
						break;
					case "next-x-weeks":
						this.ConditionOperator = FetchConditionOperator.NextXWeeks;
						break;
					case "last-x-months":
						this.ConditionOperator = FetchConditionOperator.LastXMonths;
						break;
					case "next-x-months":
						this.ConditionOperator = FetchConditionOperator.NextXMonths;
						break;
					case "last-x-years":
						this.ConditionOperator = FetchConditionOperator.LastXYears;
						break;
					case "next-x-years":
						this.ConditionOperator = FetchConditionOperator.NextXYears;
						break;
				}
			}
		}

		/// <summary>
		/// The list is created once and is readonly, so Values is never null here. Callers add,
		/// remove or clear items through the returned list. Items are untyped: callers may store
		/// numbers, dates or booleans, while FromXml stores only strings.
		/// </summary>
		private readonly ArrayList _values = new ArrayList();
		public ArrayList Values
		{
			get {return _values;}
		}

		/// <summary>
		/// Appends one condition element under the given node. The attribute and operator are
		/// always written, and the value list then decides the layout below.
		/// </summary>
		internal void AddToFetchDocument(XmlElement entityNode)
		{
			XmlElement conditionNode = FetchXmlDocument.AddElement(entityNode, "condition");
			FetchXmlDocument.AddAttribute(conditionNode, "attribute", this.Attribute);
			FetchXmlDocument.AddAttribute(conditionNode, "operator", this.ConditionOperatorText);
			if (this.Values != null)
			{
				// These four operators compare against a list of values, so their values are
				// always written as child elements, even when there is only one.
				var listValue = (this.ConditionOperator == FetchConditionOperator.In 
					|| this.ConditionOperator == FetchConditionOperator.NotIn
					|| this.ConditionOperator == FetchConditionOperator.Between
					|| this.ConditionOperator == FetchConditionOperator.NotBetween);
				// For example, Equal with the single value 5 gives the attribute value="5". Equal
				// with two values, or In with one value, gives child value elements. An empty list
				// adds neither form, which suits operators such as Null or Today.
				if (!listValue && this.Values.Count == 1)
				{
					FetchXmlDocument.AddAttribute(conditionNode, "value", GetFormattedValue(this.Values[0]));
				}
				else
				{
					foreach (object o in this.Values)
					{
						XmlElement valueNode = FetchXmlDocument.AddElement(conditionNode, "value");
						valueNode.InnerText = GetFormattedValue(o);
					}
				}
			}
		}

		/// <summary>
		/// Turns one value into the text written to the XML. Null becomes an empty string, and a
		/// bool becomes "0" or "1". A DateTime uses the sortable "s" pattern, with date and time to
		/// the second and no time zone. Decimal, float and double use invariant formatting, so 1.5
		/// is written as "1.5" and never with a comma. Every other type falls back to its own
		/// ToString.
		/// </summary>
		private static string GetFormattedValue(object o)
		{
			if (o == null)
			{
				return String.Empty;
			}
			if (o is Boolean)
			{
				return ((bool) o == false) ? "0" : "1";
			}
			if (o is DateTime)
			{
				return ((DateTime) o).ToString("s");
			}
			if (o is decimal)
			{
				return ((decimal) o).ToString(NumberFormatInfo.InvariantInfo);
			}
			if (o is float)
			{
				return ((float) o).ToString(NumberFormatInfo.InvariantInfo);
			}
			if (o is double)
			{
				return ((double) o).ToString(NumberFormatInfo.InvariantInfo);
			}
			if (o is Int32)
			{
				return o.ToString();
			}
			return o.ToString();
		}

		/// <summary>
		/// Reads a condition element back into a new condition. The "attribute" and "operator"
		/// attributes are read without a null check, so an element that lacks either one throws a
		/// NullReferenceException. The values are kept as raw strings: a bool written as "1" comes
		/// back as the string "1", not as true.
		/// </summary>
		public static FetchCondition FromXml(XmlNode node)
		{
			XmlAttribute attrAttribute = node.Attributes["attribute"];
			XmlAttribute attrOperator = node.Attributes["operator"];
			FetchCondition condition = new FetchCondition(attrAttribute.InnerText);
			// This assignment goes through the private setter, so unknown operator text keeps the
			// LowerThan default set by the field initializer.
			condition.ConditionOperatorText = attrOperator.Value;
			// A "value" attribute takes priority. When it is present, any child value elements are
			// ignored.
			XmlAttribute attrValue = node.Attributes["value"];
			if (attrValue != null)
			{
				condition.Values.Add(attrValue.Value);
			}
			else
			{
				// The relative path "value" matches only direct child elements of this condition,
				// not nested ones.
				XmlNodeList valueNodes = node.SelectNodes("value");
				foreach (XmlNode valueNode in valueNodes)
				{
					condition.Values.Add(valueNode.InnerText);
				}
			}
			return condition;
		}
	}
}
