using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Ralviro.Crm.Customization.Views
{
	/// <summary>
	/// The grid layout of a view: one cell per column in its row, in display order.
	/// </summary>
	public class CrmViewLayout
	{
		private List<CrmViewColumn> _columns = new List<CrmViewColumn>();

		public CrmViewLayout(string layoutXml)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(layoutXml);
			foreach (XmlElement cell in doc.SelectNodes("/grid/row/cell"))
			{
				_columns.Add(new CrmViewColumn(cell.GetAttribute("name"),
					int.Parse(cell.GetAttribute("width"), CultureInfo.InvariantCulture)));
			}
		}

		public List<CrmViewColumn> Columns
		{
			get { return _columns; }
		}
	}
}
