/*
 * Sorts a ListView by the text of one column and changes the sort column or direction when a
 * column header is clicked. The constructor subscribes to ColumnClick, and each click updates the
 * column and direction, calls DetermineColumnType and asks the list to sort. DetermineColumnType
 * updates the header sort images and caches whether the current column is numeric, which Compare
 * then reads.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

namespace Ralviro.WinForms
{
    public class ListViewItemComparer : IComparer
    {
        private ListView _listView;
        private Int32 _sortColumn;
        /// <summary>
        /// Holds 1 for ascending or -1 for descending and is multiplied into every comparison
        /// result.
        /// </summary>
        private Int32 _sortAscending;
        /// <summary>
        /// Indexes of the columns compared as numbers; null means every column is compared as text.
        /// </summary>
        private Int32[] _numberColumns;
        private Boolean _isNumeric;

        private String _headerSortImageKeyAscending;
        private String _headerSortImageKeyDescending;

        public ListViewItemComparer(ListView listView)
            : this(listView, 0, true, null)
        {
        }

        public ListViewItemComparer(ListView listView, Int32[] numberColumns)
            : this(listView, 0, true, numberColumns)
        {
        }

        /// <summary>
        /// The default sort is column 0, ascending. listView must not be null, because the event
        /// subscription dereferences it.
        /// </summary>
        public ListViewItemComparer(ListView listView, Int32 column, Boolean ascending, Int32[] numberColumns)
        {
            _listView = listView;
            _sortColumn = column;
            _sortAscending = ascending ? 1 : -1;
            _numberColumns = numberColumns;

            _listView.ColumnClick += new ColumnClickEventHandler(_listView_ColumnClick);

            DetermineColumnType();
        }

        public String HeaderSortImageKeyAscending
        {
            get { return _headerSortImageKeyAscending; }
            set
            {
                // Changing an image key refreshes the header images at once, so they don't wait
                // for the next click.
                _headerSortImageKeyAscending = value;
                DetermineColumnType();
            }
        }

        public String HeaderSortImageKeyDescending
        {
            get { return _headerSortImageKeyDescending; }
            set
            {
                _headerSortImageKeyDescending = value;
                DetermineColumnType();
            }
        }

        private void _listView_ColumnClick(Object sender, ColumnClickEventArgs e)
        {
            // Clicking the current sort column reverses the direction, while another column keeps
            // the current direction.
            if (e.Column == _sortColumn)
            {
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
            // Header images are set only when the list has a small image list and both keys are
            // non-empty; otherwise the headers are left as they are.
            if ((_listView.SmallImageList != null)
                && !String.IsNullOrEmpty(HeaderSortImageKeyAscending)
                && !String.IsNullOrEmpty(HeaderSortImageKeyDescending))
            {
                foreach (ColumnHeader column in _listView.Columns)
                {
                    if (column.Index != _sortColumn)
                    {
                        column.ImageKey = null;
                    }
                    else
                        if (column.Index == _sortColumn)
                        {
                            column.ImageKey = (_sortAscending == 1) ? HeaderSortImageKeyAscending : HeaderSortImageKeyDescending;
                        }
                }
            }

            // Resetting to false before the search ensures that a column absent from
            // _numberColumns is always sorted as text.
            _isNumeric = false;
            if (_numberColumns != null)
            {
                foreach (Int32 columnNumber in _numberColumns)
                {
                    if (columnNumber == _sortColumn)
                    {
                        _isNumeric = true;
                        break;
                    }
                }
            }
        }

        #region IComparer Member

        public Int32 Compare(Object x, Object y)
        {
            try
            {
                if (_isNumeric)
                {
                    // Numeric columns compare the sign of the parsed difference, so ascending "9"
                    // before "10" gives Sign(-1) times 1, which is -1, where a text comparison
                    // would put "10" first.
                    return _sortAscending * Math.Sign(Double.Parse(((ListViewItem)x).SubItems[_sortColumn].Text) - Double.Parse(((ListViewItem)y).SubItems[_sortColumn].Text));
                }
                else
                {
                    return _sortAscending * String.Compare(((ListViewItem)x).SubItems[_sortColumn].Text, ((ListViewItem)y).SubItems[_sortColumn].Text);
                }
            }
            catch
            {
                // Any exception, such as unparsable text, a missing sub-item or a non-ListViewItem
                // argument, makes the two items compare as equal.
                return 0;
            }
        }

        #endregion
    }
}
