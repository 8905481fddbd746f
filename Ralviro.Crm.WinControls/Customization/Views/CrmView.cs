using System;

namespace Ralviro.Crm.Customization.Views
{
	/// <summary>
	/// A saved query: the fetch XML that selects its records and the layout that shows them.
	/// </summary>
	public class CrmView
	{
		private string _fetchXml;
		private CrmViewLayout _layout;

		public CrmView(string fetchXml, string layoutXml)
		{
			if (fetchXml == null)
			{
				throw new ArgumentNullException("fetchXml");
			}

			_fetchXml = fetchXml;
			_layout = new CrmViewLayout(layoutXml);
		}

		public string FetchXml
		{
			get { return _fetchXml; }
		}

		public CrmViewLayout Layout
		{
			get { return _layout; }
		}
	}
}
