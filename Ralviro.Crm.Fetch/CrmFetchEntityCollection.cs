using System;
using System.Collections.Generic;
using System.Xml;

namespace Ralviro.Crm.Fetch
{
	/// <summary>
	/// The records of one page of a fetch result, with what the server said about the next page.
	/// </summary>
	public class CrmFetchEntityCollection : List<CrmFetchEntity>
	{
		private string _pagingCookie;
		private bool _moreRecords;

		public CrmFetchEntityCollection()
		{
		}

		/// <summary>
		/// Reads the text that the server's Fetch returns: a resultset element holding one result
		/// element per record.
		/// </summary>
		public CrmFetchEntityCollection(string fetchResult, string entityName, string primaryKey, string primaryField)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(fetchResult);
			XmlElement resultSet = doc.DocumentElement;
			_moreRecords = resultSet.GetAttribute("morerecords") == "1";
			_pagingCookie = resultSet.GetAttribute("paging-cookie");
			foreach (XmlElement result in resultSet.SelectNodes("result"))
			{
				Add(new CrmFetchEntity(result, entityName, primaryKey, primaryField));
			}
		}

		public string PagingCookie
		{
			get {return _pagingCookie;}
		}

		public bool MoreRecords
		{
			get {return _moreRecords;}
		}
	}
}
