namespace Ralviro.Crm.Customization.Views
{
	/// <summary>
	/// One column of a view's layout: the attribute it shows and its width in pixels.
	/// </summary>
	public class CrmViewColumn
	{
		private string _attributeName;
		private int _width;

		public CrmViewColumn(string attributeName, int width)
		{
			_attributeName = attributeName;
			_width = width;
		}

		public string AttributeName
		{
			get { return _attributeName; }
		}

		public int Width
		{
			get { return _width; }
		}
	}
}
