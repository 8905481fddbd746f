/*
 * A ListView that shows a saved CRM view's rows, 50 records per page, fetched through the CRM web
 * service. SetView stores the service, metadata and view, installs a sorting comparer, builds the
 * headers and loads page 1. ShowPage turns each fetched entity into a row whose cells follow the
 * view's column order. Next and previous paging reuse the stored state, and events fire around
 * each row's insertion. Each row's Tag holds its entity, which SelectedItems returns.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Services.CrmMetadata3;
using Ralviro.Crm.Fetch;
using System.Drawing;
using Ralviro.Crm.Customization.Views;

namespace Ralviro.Crm.WinControls.Views
{
	public class CrmListViewControl : ListView
	{
		public event CrmListViewControlItemEventHandler BeforeItemAdded;
		public event CrmListViewControlItemEventHandler AfterItemAdded;

		private CrmService _crmService;
		private CrmEntityMetadata _entityMetadata;
		private CrmView _view;
		/// <summary>
		/// Number of the page on screen; previous and next paging step from it.
		/// </summary>
		private int _lastPageNum;
		private string _pagingCookie;
		private CrmFetchEntityCollection _displayedEntities;
		private System.ComponentModel.IContainer components;

		public CrmListViewControl()
		{
			InitializeComponent();
		}

		protected void OnBeforeItemAdded(ListViewItem item)
		{
			if (BeforeItemAdded != null)
			{
				BeforeItemAdded(this, item);
			}
		}

		protected void OnAfterItemAdded(ListViewItem item)
		{
			if (AfterItemAdded != null)
			{
				AfterItemAdded(this, item);
			}
		}


		public void SetView(CrmService crmService, CrmEntityMetadata entityMetadata, CrmView view)
		{
			_crmService = crmService;
			_entityMetadata = entityMetadata;
			_view = view;

			// The comparer subscribes to ColumnClick; an earlier view's comparer ignores clicks once
			// it is no longer the sorter.
			this.ListViewItemSorter = new CrmListViewItemComparer(this, view, entityMetadata);
			

			// Headers come from the same layout as the row cells, keeping header N over
			// SubItems[N].
			CreateViewColumns();

			ShowPage(1);
		}

		private void CreateViewColumns()
		{
			Columns.Clear();

			foreach (CrmViewColumn column in _view.Layout.Columns)
			{
				CrmAttributeMetadata attribute = _entityMetadata.Attributes[column.AttributeName];

				ColumnHeader columnHeader = new ColumnHeader();
				columnHeader.Name = "columnHeader" + attribute.Name;
				columnHeader.Text = String.IsNullOrEmpty(attribute.DisplayName) ? attribute.Name : attribute.DisplayName;
				columnHeader.Width = column.Width;

					if (attribute.IsNumeric)
					{
					columnHeader.TextAlign = HorizontalAlignment.Right;
					}

				Columns.Add(columnHeader);
			}
		}

		private void ShowPage(int pageNum)
		{
			// Parses the view's FetchXml again on each call, so the paging settings never build up
			// across pages.
			FetchStatement fetchStatement = FetchStatement.FromXml(_view.FetchXml);
			fetchStatement.PageCount = 50;
			fetchStatement.PageNumber = pageNum;

			// Only later pages send a paging cookie, taken from the collection currently shown.
			if (pageNum > 1 && _displayedEntities != null)
			{
				fetchStatement.PagingCookie = _displayedEntities.PagingCookie;
			}

			// The primary key is added to an explicit column list because the result collection
			// below is built around it.
			if (!fetchStatement.Entity.Columns.AllColumns)
			{
				if (!fetchStatement.Entity.Columns.Contains(_entityMetadata.PrimaryKey))
				{
					fetchStatement.Entity.Columns.Columns.Add(_entityMetadata.PrimaryKey);
				}
			}

			string result = _crmService.Fetch(fetchStatement.ToString());

			_displayedEntities = new CrmFetchEntityCollection(result, _entityMetadata.Name, _entityMetadata.PrimaryKey, _entityMetadata.PrimaryField);

			Items.Clear();
			foreach (CrmFetchEntity entity in _displayedEntities)
			{
				ListViewItem item = null;

				// The first column becomes the item text and each later one a sub-item, keeping
				// cell N at the index the comparer reads.
				foreach (CrmViewColumn column in _view.Layout.Columns)
				{
					string display = entity.GetAttributeDisplayValue(column.AttributeName);
					if (item == null)
					{
						item = new ListViewItem(display);
					}
					else
					{
						item.SubItems.Add(display);
					}
				}

				// The fetched entity is kept in Tag, where SelectedItems reads it back.
				item.Tag = entity;

				// BeforeItemAdded handlers can change the row before it enters Items.
				OnBeforeItemAdded(item);
				Items.Add(item);
				OnAfterItemAdded(item);
			}

			_lastPageNum = pageNum;
			_pagingCookie = _displayedEntities.PagingCookie;
		}


		[Browsable(false)]
		public bool HasNextPage
		{
			get { return _displayedEntities != null && _displayedEntities.MoreRecords; }
		}

		[Browsable(false)]
		public bool HasPrevPage
		{
			// Page 1 or no loaded page means there is no previous page.
			get { return _displayedEntities != null && _lastPageNum > 1; }
		}
		
		public void ShowNextPage()
		{
			if (HasNextPage)
			{
				ShowPage(_lastPageNum + 1);
			}
		}

		public void ShowPrevPage()
		{
			if (HasPrevPage)
			{
				ShowPage(_lastPageNum - 1);
			}
		}

		[Browsable(false)]
		public new CrmFetchEntityCollection SelectedItems
		{
			get
			{
				// Builds a new collection on each read. A row whose Tag is not a CrmFetchEntity
				// adds null through the as cast.
				CrmFetchEntityCollection selectedItems = new CrmFetchEntityCollection();

				foreach (ListViewItem lvi in base.SelectedItems)
				{
					selectedItems.Add(lvi.Tag as CrmFetchEntity);
				}

				return selectedItems;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.Name = "CrmViewControl";
			this.Size = new System.Drawing.Size(368, 140);
			this.ResumeLayout(false);
		}
	}
}
