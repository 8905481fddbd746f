using System;
using System.Xml;

namespace Ralviro.Crm.Fetch
{
	/// <summary>
	/// One record of a fetch result, holding one element per fetched attribute.
	/// </summary>
	public class CrmFetchEntity
	{
		private XmlElement _result;
		private string _entityName;
		private string _primaryKey;
		private string _primaryField;

		public CrmFetchEntity(XmlElement result, string entityName, string primaryKey, string primaryField)
		{
			_result = result;
			_entityName = entityName;
			_primaryKey = primaryKey;
			_primaryField = primaryField;
		}

		public string EntityName
		{
			get {return _entityName;}
		}

		/// <summary>
		/// The record's key, or null when the primary key was not fetched.
		/// </summary>
		public Guid? Id
		{
			get
			{
				XmlElement key = _result[_primaryKey];
				return key == null ? (Guid?) null : new Guid(key.InnerText);
			}
		}

		public string DisplayName
		{
			get {return GetAttributeDisplayValue(_primaryField);}
		}

		/// <summary>
		/// The text the server gives for showing an attribute: the name of a referenced record,
		/// picklist option or status, else the formatted value, else the date and time, else the
		/// raw value. An attribute that is not in the result shows as empty.
		/// </summary>
		public string GetAttributeDisplayValue(string attributeName)
		{
			XmlElement attribute = _result[attributeName];
			if (attribute == null)
			{
				return String.Empty;
			}
			if (attribute.HasAttribute("name"))
			{
				return attribute.GetAttribute("name");
			}
			if (attribute.HasAttribute("formattedvalue"))
			{
				return attribute.GetAttribute("formattedvalue");
			}
			if (attribute.HasAttribute("date"))
			{
				return attribute.GetAttribute("date") + " " + attribute.GetAttribute("time");
			}
			return attribute.InnerText;
		}
	}
}
