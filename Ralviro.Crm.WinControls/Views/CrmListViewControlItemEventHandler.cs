using System.Windows.Forms;

namespace Ralviro.Crm.WinControls.Views
{
	/// <summary>
	/// Handles an item that CrmListViewControl adds to its list.
	/// </summary>
	public delegate void CrmListViewControlItemEventHandler(object sender, ListViewItem item);
}
