/*
 * Shows the records of a saved CRM view in a read-only grid, 50 per page. SetView stores the
 * service, entity metadata and view, builds one string-typed table named View and a matching table
 * style, then loads page 1. Until SetView runs, the paging and selection members report no pages
 * and no records. ShowPage runs the view's fetch query, keeps the result in _displayedEntities and
 * refills the table in the same order, which EntityAt relies on to map grid rows back to records.
 * The current row is selected whole on click, cell change and leave, and arrow keys that would
 * move sideways or past the first or last row are swallowed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Fetch;
using Ralviro.Crm.Customization.Views;


namespace Ralviro.Crm.WinControls.Views
{
  public class CrmViewControl : DataGrid
  {
    private CrmService _crmService;
    private CrmEntityMetadata _entityMetadata;
    private CrmView _view;
    private DataSet _dataSet;

    /// <summary>
    /// Records of the current page, in the same order their rows were added to the table; null
    /// until the first page loads.
    /// </summary>
    private CrmFetchEntityCollection _displayedEntities;
    /// <summary>
    /// Page number last shown, starting at 1; ShowNextPage, ShowPrevPage and HasPrevPage step from
    /// it.
    /// </summary>
    private int _lastPageNum;
    private string _pagingCookie;
    private bool _multiSelect = false;

    private System.ComponentModel.IContainer components = null;
    
    public CrmViewControl()
		{
			InitializeComponent();	
		}

    public void SetView(CrmService crmService, CrmEntityMetadata entityMetadata, CrmView view)
    {
      _crmService = crmService;
      _entityMetadata = entityMetadata;
      _view = view;
      CreateViewColumns();
      ShowPage(1);
    }

    private void CreateViewColumns()
    {
      _dataSet = new DataSet("Crm");
      // Makes sorting and searching the text columns ignore case.
      _dataSet.CaseSensitive = false;
      DataTable table = new DataTable("View");
      foreach (CrmViewColumn viewColumn in _view.Layout.Columns)
      {
        DataColumn col = new DataColumn(viewColumn.AttributeName);
        CrmAttributeMetadata attribute = _entityMetadata.Attributes[viewColumn.AttributeName];
				// Every column is string typed because rows are filled with display values, so
				// grid sorting compares text; for example, 10 sorts before 9.
				col.DataType = typeof(string);
        col.ColumnName = viewColumn.AttributeName;
        col.ReadOnly = true;
  		
      	table.Columns.Add(col);
      }
			_dataSet.Tables.Add(table);
			
			DataGridTableStyle tableStyle = new DataGridTableStyle();
			// Must equal the table name and DataMember, or the grid does not apply this style.
			tableStyle.MappingName = "View";
      tableStyle.AllowSorting = true;
      tableStyle.AlternatingBackColor = SystemColors.ControlLight;
      tableStyle.ColumnHeadersVisible = true;
      tableStyle.SelectionBackColor = SelectionBackColor;
      tableStyle.SelectionForeColor = SelectionForeColor;
      tableStyle.ReadOnly = true;
      tableStyle.RowHeadersVisible = false;

      foreach (CrmViewColumn viewColumn in _view.Layout.Columns)
      {
        CrmAttributeMetadata attribute = _entityMetadata.Attributes[viewColumn.AttributeName];
        // CrmDataGridColumnStyle maps by attribute.Name, which must match the DataColumn named
        // after viewColumn.AttributeName for the column to show values.
        DataGridColumnStyle columnStyle = new CrmDataGridColumnStyle(viewColumn, attribute);
        tableStyle.GridColumnStyles.Add(columnStyle);
      }

      this.DataSource = _dataSet.DefaultViewManager;
      this.DataMember = "View";
      // Clearing first leaves this as the only style, so calling SetView again replaces the
      // layout.
      TableStyles.Clear();
      TableStyles.Add(tableStyle);
    }

    private void ShowPage(int pageNum)
    {
      FetchStatement statement = FetchStatement.FromXml(_view.FetchXml);
      statement.PageCount = 50;
      statement.PageNumber = pageNum;
      // Pages after the first pass the paging cookie of the last fetched page; page 1 always
      // starts fresh.
      if (pageNum > 1 && _displayedEntities != null)
      {
        statement.PagingCookie = _displayedEntities.PagingCookie;
      }
      // Unless the query already asks for all columns, the primary key is added so each fetched
      // record carries it; the collection below is built with that key name.
      if (!statement.Entity.Columns.AllColumns)
      {
        if (!statement.Entity.Columns.Contains(_entityMetadata.PrimaryKey))
        {
          statement.Entity.Columns.Columns.Add(_entityMetadata.PrimaryKey);
        }
      }
      string entities = _crmService.Fetch(statement.ToString());
      _displayedEntities = new CrmFetchEntityCollection(entities, _entityMetadata.Name, 
        _entityMetadata.PrimaryKey, _entityMetadata.PrimaryField);

      // Load entities into dataset

      // Remove all rows from the dataset
      DataTable table = _dataSet.Tables[0];
      // Clearing and re-adding the rows keeps the table order equal to the order of
      // _displayedEntities.
      table.Rows.Clear();

      // Load new rows
      foreach (CrmFetchEntity entity in _displayedEntities)
      {
        DataRow row = table.NewRow();
        foreach (CrmViewColumn viewColumn in  _view.Layout.Columns)
        {
          row[viewColumn.AttributeName] = entity.GetAttributeDisplayValue(viewColumn.AttributeName);
        }
        table.Rows.Add(row);
      }
      
      // Tell the dataset that the data is updated
      table.AcceptChanges();
      
      _lastPageNum = pageNum;
      _pagingCookie = _displayedEntities.PagingCookie;
    }

    #region Public Properties

    [Browsable(true)]
    public bool MultiSelect
    {
      get { return _multiSelect; }
      set { _multiSelect = value; }
    }

    [Browsable(false)]
    public bool HasNextPage
    {
      // MoreRecords comes from the last fetch, so this is false before any page is loaded.
      get { return _displayedEntities != null && _displayedEntities.MoreRecords; }
    }

    [Browsable(false)]
    public bool HasPrevPage
    {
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
    public CrmFetchEntity SelectedEntity
    {
      // Maps the current grid row to the fetched record it shows and returns null when no valid
      // row is current.
      get 
      {
        int rowIndex = this.CurrentRowIndex;
        if (rowIndex < 0 || 
          _displayedEntities == null ||
          rowIndex >= _displayedEntities.Count)
          return null;
        else
          return EntityAt(rowIndex); 
      }
    }

    [Browsable(false)]
    public CrmFetchEntityCollection SelectedEntities
    {
      get
      {
        CrmFetchEntityCollection selected = new CrmFetchEntityCollection();
        for (int i = 0; _displayedEntities != null && i < _displayedEntities.Count; i ++)
        {
          // IsSelected works on grid row indexes, and EntityAt turns each one into its record, so
          // the result follows the on-screen order.
          if (this.IsSelected(i))
            selected.Add(EntityAt(i)); 
        }
        return selected;
      }
    }

    #endregion

    /// <summary>
    /// Returns the fetched record shown in a grid row, found through the table row that the grid
    /// row is bound to, so it stays right after the grid is sorted.
    /// </summary>
    private CrmFetchEntity EntityAt(int rowIndex)
    {
      CurrencyManager rows = (CurrencyManager)BindingContext[DataSource, DataMember];
      // Goes from the grid row index to its DataRowView in the current, possibly sorted view, then
      // to that row's index in the table, which equals its record's index. For example, after
      // sorting, grid row 0 may be table row 4, so record 4 is returned.
      return _displayedEntities[_dataSet.Tables[0].Rows.IndexOf(((DataRowView)rows.List[rowIndex]).Row)];
    }

    private void SelectEntireRow(int row)
    {
      if (row >= 0 && _displayedEntities != null && row <= _displayedEntities.Count)
      { 
        Select(row);
      }

    }

    protected override void OnCurrentCellChanged(EventArgs e)
    {
      // Selecting the whole current row keeps a full-row highlight as the current cell moves.
      SelectEntireRow(CurrentRowIndex);
      base.OnCurrentCellChanged(e);
    }

    protected override void OnClick(EventArgs e)
    {
      SelectEntireRow(CurrentRowIndex);
      base.OnClick(e);
    }

    private const int WM_KEYDOWN = 0x100; // key down  
    private const int WM_KEYUP = 0x101; // key up 

    private bool SuppressKey(Keys keyCode, Keys modifiers)
    {
      // Down on the last row or Up on the first is swallowed, so the current row cannot move past
      // the records; Left and Right are always swallowed.
      if (keyCode == Keys.Down && _displayedEntities != null && CurrentRowIndex == (_displayedEntities.Count-1))
      {
        return true;
      }
      if (keyCode == Keys.Up && _displayedEntities != null && CurrentRowIndex == 0)
      {
        return true;
      }
      if (keyCode == Keys.Left || keyCode == Keys.Right)
      {
        return true;
      }
      return false;
    }

    protected override void OnLeave(EventArgs e)
    {
      base.OnLeave(e);
      SelectEntireRow(CurrentRowIndex);
    }

    public override bool PreProcessMessage(ref Message msg)
    {
      if (msg.Msg == WM_KEYDOWN || msg.Msg == WM_KEYUP)
      {
        // For key messages WParam holds the virtual key code; modifiers are not read.
        Keys keyCode = (Keys)(int) msg.WParam; 
        if (SuppressKey(keyCode, Keys.None))
        {
          // Returning true marks the message as handled, so the grid never receives the key.
          return true;
        }
      }

      return base.PreProcessMessage (ref msg);
    }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Komponenten-Designer-generierter Code
		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// CrmViewControl
			// 
			this.Name = "CrmViewControl";
			this.Size = new System.Drawing.Size(368, 140);
			this.ResumeLayout(false);

		}
		#endregion


  }


  internal class CrmDataGridColumnStyle : DataGridTextBoxColumn
  {
    public CrmDataGridColumnStyle(CrmViewColumn viewColumn, CrmAttributeMetadata attribute)
    {
      this.MappingName = attribute.Name;
      // Numeric attributes are right-aligned; the empty NullText shows missing values as blanks.
      if (attribute.IsNumeric)
      {
        this.Alignment = HorizontalAlignment.Right;
      }
      this.HeaderText = attribute.DisplayName;
      this.Width = viewColumn.Width;
      this.NullText = string.Empty;
      this.ReadOnly = true;
    }

    /// <summary>
    /// Each Edit overload is empty, so clicking a cell opens no text editor and cells stay
    /// display-only.
    /// </summary>
    protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly)
    {
      // Do nothing
      // Don't put edit window into grid cell
    }

    protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string displayText)
    {
      // Do nothing
      // Don't put edit window into grid cell
    }
    protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string displayText, bool cellIsVisible)
    {
      // Do nothing
      // Don't put edit window into grid cell
    }

  }
}
