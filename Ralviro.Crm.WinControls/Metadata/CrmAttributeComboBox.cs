/*
 * A combo box that lists an entity's attributes. Each item is a private wrapper whose text comes
 * from DisplayFormat, and the box keeps items sorted by that text. SetEntityMetadata fills the
 * list, and the selected-attribute properties read or set the selection through the wrappers.
 * Because a selection is matched by attribute name, SetEntityMetadata must run before a selection
 * is set.
 */
using System;
using System.Windows.Forms;
using Ralviro.Crm.Metadata;
using System.ComponentModel;

namespace Ralviro.Crm.WinControls.Metadata
{
	public class CrmAttributeComboBox : ComboBox
	{
		private bool _hasEmptyOption;
		private string _displayFormat;
		private System.ComponentModel.IContainer components;

		private class AttributeItem
		{
			private CrmAttributeMetadata _attributeMetadata;
			private string _displayName;

			public AttributeItem(CrmAttributeMetadata attributeMetadata, string displayFormat)
			{
				_attributeMetadata = attributeMetadata;
				// Placeholder {0} is the attribute's Name and {1} its DisplayName. With the
				// default format, a name of "x" and display name "X" show as "x - X".
				_displayName = String.Format(displayFormat, _attributeMetadata.Name, _attributeMetadata.DisplayName);
			}

			public override string ToString()
			{
				return _displayName;
			}


			public CrmAttributeMetadata AttributeMetadata
			{
				get { return _attributeMetadata; }
			}
		}

		public CrmAttributeComboBox()
		{
			InitializeComponent();
		}

		public CrmAttributeComboBox(System.ComponentModel.IContainer container) :
			base()
		{
			container.Add(this);

			InitializeComponent();
		}

		[Browsable(true)]
		public bool HasEmptyOption
		{
			get { return _hasEmptyOption; }
			set { _hasEmptyOption = value; }
		}


		[Browsable(true)]
		public string DisplayFormat
		{
			get
			{
				if (!String.IsNullOrEmpty(_displayFormat))
				{
					return _displayFormat;
				}
				// An empty or null format falls back to the name-dash-display-name form.
				return "{0} - {1}";
			}
			set { _displayFormat = value; }
		}


		public void SetEntityMetadata(CrmEntityMetadata entityMetadata)
		{
			// DisplayFormat is read as items are built, so changing it later has no effect until
			// SetEntityMetadata runs again.
			Items.Clear();

			if (_hasEmptyOption)
			{
				// The empty option is a plain string, not an AttributeItem, so selecting it makes
				// both selection getters return null.
				Items.Add(String.Empty);
			}

			if (entityMetadata != null)
			{
				foreach (CrmAttributeMetadata attribute in entityMetadata.Attributes.Values)
				{
					// Leaves out attributes whose AttributeOf is set; only attributes without it
					// are listed.
					if (attribute.AttributeOf == null)
					{
						Items.Add(new AttributeItem(attribute, DisplayFormat));
					}
				}
			}
		}

		[Browsable(false)]
		public CrmAttributeMetadata SelectedAttributeMetadata
		{
			get
			{
				AttributeItem ai = SelectedItem as AttributeItem;
				if (ai != null)
				{
					return ai.AttributeMetadata;
				}
				return null;
			}
			set
			{
				// Setting by metadata selects by name only, so any metadata object with a matching
				// Name selects the listed item.
				this.SelectedAttributeName = value == null ? null : value.Name;
			}
		}

		[Browsable(false)]
		public string SelectedAttributeName
		{
			get
			{
				AttributeItem ai = SelectedItem as AttributeItem;
				if (ai != null)
				{
					return ai.AttributeMetadata.Name;
				}
				return null;
			}
			set
			{
				if (value != null)
				{
					foreach (object o in Items)
					{
						if (o is AttributeItem)
						{
							AttributeItem ai = o as AttributeItem;
							if (ai.AttributeMetadata.Name == value)
							{
								SelectedItem = ai;
								return;
							}
						}
					}
				}
				// Reached on a null value or when no item has that name, and clears the selection.
				SelectedItem = null;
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
			this.Sorted = true;
			this.ResumeLayout(false);
		}
	}
}
