/*
 * Sorts the rows of a WinForms ListView by the column the user clicks, and compares cell text by
 * the type of that column's CRM attribute. The constructor subscribes to the list's ColumnClick
 * event. Each click updates the sort column or flips the direction, looks up the attribute for
 * that column again, and calls Sort, which in turn calls Compare for pairs of rows. View column N
 * is assumed to sit at SubItems[N], so the view's column order and the row layout must match.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using Ralviro.Crm.Fetch;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmMetadata3;
using Ralviro.Crm.Customization.Views;

namespace Ralviro.Crm.WinControls
{
	internal class CrmListViewItemComparer : IComparer
	{
		private ListView _listView;
		private CrmView _view;
		private CrmEntityMetadata _entityMetadata;

		private CrmAttributeMetadata _currentAttribute;
		private int _sortColumn;
		/// <summary>
		/// Holds +1 or -1 and multiplies every result of Compare; a raw comparison of -1 becomes 1
		/// when descending.
		/// </summary>
		private int _sortAscending;

		public CrmListViewItemComparer(ListView listView, CrmView view, CrmEntityMetadata entityMetadata)
		{
			_listView = listView;
			_view = view;
			_entityMetadata = entityMetadata;
			_sortColumn = 0;
			_sortAscending = 1;

			_listView.ColumnClick += new ColumnClickEventHandler(_listView_ColumnClick);
			DetermineColumnType();
		}

		private void _listView_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Only the comparer of the list's current view sorts; those of earlier views ignore
			// clicks.
			if (_listView.ListViewItemSorter != this)
			{
				return;
			}

			if (e.Column == _sortColumn)
			{
				// Clicking the column already sorted toggles the direction; clicking a new column
				// keeps the current direction.
				_sortAscending = -_sortAscending;
			}
			else
			{
				_sortColumn = e.Column;
			}

			DetermineColumnType();
			_listView.Sort();
		}


		private void DetermineColumnType()
		{
			// Resolves the attribute by name from the view layout, so the metadata must contain
			// every attribute the view lists.
			CrmViewColumn viewColumn = _view.Layout.Columns[_sortColumn];
			_currentAttribute = _entityMetadata.Attributes[viewColumn.AttributeName];
		}

		#region IComparer Members

		public int Compare(object x, object y)
		{
			// With no attribute every pair counts as equal, so the existing row order is kept.
			if (_currentAttribute == null)
			{
				return 0;
			}

			try
			{
				string s1 = ((ListViewItem)x).SubItems[_sortColumn].Text;
				string s2 = ((ListViewItem)y).SubItems[_sortColumn].Text;

				switch (_currentAttribute.Type)
				{
					case AttributeType.DateTime:
						// Empty cells become DateTime.MinValue, so blank dates come first when
						// ascending.
						DateTime d1 = DateTime.MinValue;
						DateTime d2 = DateTime.MinValue;
						if (!String.IsNullOrEmpty(s1))
						{
							d1 = DateTime.Parse(s1);
						}
						if (!String.IsNullOrEmpty(s2))
						{
							d2 = DateTime.Parse(s2);
						}
						return _sortAscending * DateTime.Compare(d1, d2);
					case AttributeType.Decimal:
					case AttributeType.Float:
					case AttributeType.Integer:
						double n1 = 0;
						double n2 = 0;
						if (!String.IsNullOrEmpty(s1))
						{
							n1 = double.Parse(s1, NumberStyles.Number);
						}
						if (!String.IsNullOrEmpty(s2))
						{
							n2 = double.Parse(s2, NumberStyles.Number);
						}
						// Math.Sign turns the double difference into -1, 0 or 1: for "3" and "10",
						// 3 - 10 = -7 gives -1.
						return _sortAscending * Math.Sign(n1 - n2);
					case AttributeType.Money:
						decimal m1 = 0;
						decimal m2 = 0;
						if (!String.IsNullOrEmpty(s1))
						{
							m1 = decimal.Parse(s1, NumberStyles.Currency);
						}
						if (!String.IsNullOrEmpty(s2))
						{
							m2 = decimal.Parse(s2, NumberStyles.Currency);
						}
						// NumberStyles.Currency lets the current culture's currency symbol and
						// grouping parse, e.g. "$1,200.00" becomes 1200.
						return _sortAscending * Math.Sign(m1 - m2);
					default:
						// Every other attribute type compares its displayed text with
						// String.Compare under the current culture.
						return _sortAscending * String.Compare(s1, s2);
				}
			}
			catch
			{
			}

			// When a cell fails to parse, the exception is swallowed and the pair counts as equal.
			return 0;
		}

		#endregion
	}
}
