/*
 * Drives the Windows Forms controls against the test metadata and an in-memory CrmService. The
 * controls covered are the text and combo property editors bound to a CrmDynamicEntity, the
 * attribute picker, the list and grid view controls, and the image lookups for entities and
 * attribute types. The list and grid controls page and sort the results of a fetch view. Protected
 * handlers such as OnLeave, OnColumnClick and OnMouseDown are reached by reflection or a subclass,
 * so user actions happen without real input. The view tests fill the service with generated
 * accounts, then check columns, pages of 50 and column sorting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Ralviro.Crm.Customization.Views;
using Ralviro.Crm.DynamicEntity;
using Ralviro.Crm.Fetch;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Services.CrmMetadata3;
using Ralviro.Crm.WinControls.Graphics;
using Ralviro.Crm.WinControls.Metadata;
using Ralviro.Crm.WinControls.PropertyEditor;
using Ralviro.Crm.WinControls.Views;
using Xunit;

namespace Ralviro.Tests
{
    public class WinControlsTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own metadata object.
        /// </summary>
        private readonly CrmMetadata _metadata = TestMetadata.Load();

        /// <summary>
        /// Calls the protected OnLeave through reflection; the editor tests expect this to commit
        /// the typed text to the record.
        /// </summary>
        private static void Leave(Control control)
        {
            typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void TextBoxEditsAFieldAndShowsItFormatted()
        {
            var record = new CrmDynamicEntity(_metadata, DynamicEntityTests.Account());
            var box = new CrmTextBox(record, "revenue");
            var editor = (ICrmPropertyEditor)box;
            editor.AutoShowError = true;
            var states = new List<bool>();
            box.PropertyValidStateChanged += (s, e) => states.Add(e.IsValid);

            // Revenue is a money attribute, shown with two decimals in the current culture and
            // right aligned.
            Assert.Equal(1234.5m.ToString("N2"), box.Text);
            Assert.Equal(HorizontalAlignment.Right, box.TextAlign);
            // Text that does not parse turns the background red because AutoShowError is on.
            box.Text = "abc";
            Assert.Equal(Color.Red, box.BackColor);
            box.Text = "2000";
            // The two edits give one invalid and then one valid notification, and the valid value
            // restores the window background.
            Assert.Equal(new[] { false, true }, states);
            Assert.Equal(SystemColors.Window, box.BackColor);
            // Before leaving, CurrentValue holds the raw text. Leave then converts it to the
            // decimal 2000 in the record, reformats the box and marks the record modified.
            Assert.Equal("2000", editor.CurrentValue);
            Leave(box);
            Assert.Equal(2000m, record["revenue"]);
            Assert.Equal(2000m.ToString("N2"), box.Text);
            Assert.True(record.IsModified);
        }

        [Fact]
        public void TextBoxAddsAMissingFieldAndRefusesWhatItCannotEdit()
        {
            // A new record has no name field yet. The box shows empty text, and Leave adds the
            // field with the typed value.
            var record = new CrmDynamicEntity(_metadata, "account");
            var box = new CrmTextBox(record, "name");
            Assert.Equal(string.Empty, box.Text);
            Assert.Equal(HorizontalAlignment.Left, box.TextAlign);
            box.Text = "New account";
            Leave(box);
            Assert.Equal("New account", record["name"]);

            // accountnumber has a ReadOnly required level, so its box is read-only. A date
            // attribute is refused by the text box and a string attribute by the combo box, each
            // with ArgumentException.
            Assert.True(new CrmTextBox(record, "accountnumber").ReadOnly);
            Assert.Throws<ArgumentException>(() => new CrmTextBox(record, "createdon"));
            Assert.Throws<ArgumentException>(() => new CrmComboBox(record, "name"));
        }

        [Fact]
        public void ComboBoxOffersTheOptionsAndReportsTheChoice()
        {
            var record = new CrmDynamicEntity(_metadata, DynamicEntityTests.Account());
            var combo = new CrmComboBox(record, "industrycode");
            var editor = (ICrmPropertyEditor)combo;
            int changes = 0;
            var states = new List<bool>();
            combo.PropertyValueChanged += (s, e) => changes++;
            combo.PropertyValidStateChanged += (s, e) => states.Add(e.IsValid);

            // The list starts with an empty entry meaning no value, followed by the option
            // descriptions in order.
            Assert.Equal(new[] { "", "Retail", "Services" }, combo.Items.Cast<object>().Select(o => o.ToString()));
            Assert.Equal("Services", combo.SelectedItem.ToString());
            // Index 1 is the first real option, so CurrentValue is its option value 1 and
            // PropertyValueChanged has fired once.
            combo.SelectedIndex = 1;
            Assert.Equal(1, editor.CurrentValue);
            Assert.Equal(1, changes);
            // Choosing the empty entry gives null. Because industrycode is required, this raises
            // one invalid state.
            combo.SelectedIndex = 0;
            Assert.Null(editor.CurrentValue);
            Assert.Equal(new[] { false }, states);

            // For the Boolean attribute the entries are empty, Allow and Do Not Allow. Index 1
            // maps to false and index 2 to true, rather than to the option numbers.
            var flag = new CrmComboBox(record, "donotemail");
            Assert.Equal("Do Not Allow", flag.SelectedItem.ToString());
            flag.SelectedIndex = 1;
            Assert.Equal(false, ((ICrmPropertyEditor)flag).CurrentValue);
            flag.SelectedIndex = 2;
            Assert.Equal(true, ((ICrmPropertyEditor)flag).CurrentValue);

            // The status reason combo is read-only. It and the state combo both show Active for
            // this record.
            var status = new CrmComboBox(record, "statuscode");
            Assert.Equal("Active", status.SelectedItem.ToString());
            Assert.True(((ICrmPropertyEditor)status).ReadOnly);
            Assert.Equal("Active", new CrmComboBox(record, "statecode").SelectedItem.ToString());
        }

        [Fact]
        public void AttributeComboBoxListsAndSelectsAttributes()
        {
            // HasEmptyOption puts an empty item first. The rest are shown as name - display name
            // and sorted with the current culture.
            var combo = new CrmAttributeComboBox { HasEmptyOption = true };
            combo.SetEntityMetadata(_metadata.Entities["account"]);
            string[] items = combo.Items.Cast<object>().Select(o => o.ToString()).ToArray();

            Assert.Equal("", items[0]);
            Assert.Equal("accountid - Account", items[1]);
            Assert.Equal(items.OrderBy(i => i, StringComparer.CurrentCulture), items);
            // owneridname, an AttributeOf helper, is not offered.
            Assert.DoesNotContain(items, i => i.StartsWith("owneridname"));
            combo.SelectedAttributeName = "revenue";
            Assert.Equal("revenue", combo.SelectedAttributeMetadata.Name);
            // An unknown name clears the selection, so the getter returns null rather than the
            // rejected name.
            combo.SelectedAttributeName = "nosuchattribute";
            Assert.Null(combo.SelectedAttributeName);
        }

        /// <summary>
        /// Base creation time: generated account i is created i days earlier, so the creation date
        /// falls as the index rises.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 3, 5, 14, 30, 0);

        /// <summary>
        /// Creates count accounts in the in-memory service and appends each new id to ids, so
        /// ids[i] belongs to the record named Account i. Names are zero-padded so name order equals
        /// index order. (i * 37) % 100 scatters the employee numbers: i = 1 gives 37, i = 2 gives
        /// 74, i = 3 gives 11.
        /// </summary>
        private CrmService ServiceWithAccounts(int count, List<Guid> ids)
        {
            var service = new CrmService();
            for (int i = 0; i < count; i++)
            {
                var record = new CrmDynamicEntity(_metadata, "account");
                ids.Add(Guid.NewGuid());
                record["accountid"] = ids[i];
                record["name"] = "Account " + i.ToString("00");
                record["numberofemployees"] = (i * 37) % 100;
                record["createdon"] = Start.AddDays(-i);
                record["ownerid"] = new Owner { Value = Guid.NewGuid(), name = "Jane Doe", type = "systemuser" };
                // The record is converted to the service's DynamicEntity form before Create.
                service.Create(record.ToDynamicEntity());
            }
            return service;
        }

        /// <summary>
        /// The fetch selects name, employees, creation date and owner, ordered by name. The grid
        /// layout also has a revenue cell, so that column is shown but stays empty because the
        /// fetch does not return it.
        /// </summary>
        private static CrmView AccountView()
        {
            return new CrmView(
                "<fetch mapping=\"logical\"><entity name=\"account\"><attribute name=\"name\" /><attribute name=\"numberofemployees\" />"
                + "<attribute name=\"createdon\" /><attribute name=\"ownerid\" /><order attribute=\"name\" /></entity></fetch>",
                "<grid name=\"resultset\" object=\"1\" jump=\"name\" select=\"1\" icon=\"1\" preview=\"1\"><row name=\"result\" id=\"accountid\">"
                + "<cell name=\"name\" width=\"300\" /><cell name=\"revenue\" width=\"100\" /><cell name=\"numberofemployees\" width=\"80\" />"
                + "<cell name=\"createdon\" width=\"120\" /><cell name=\"ownerid\" width=\"120\" /></row></grid>");
        }

        /// <summary>
        /// Exposes the protected OnColumnClick so a test can sort as a header click would.
        /// </summary>
        private class ClickableListViewControl : CrmListViewControl
        {
            public void ClickColumn(int column)
            {
                OnColumnClick(new ColumnClickEventArgs(column));
            }
        }

        /// <summary>
        /// Returns the texts of one column across the current items, in display order.
        /// </summary>
        private static IEnumerable<string> Column(ListView list, int column)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.SubItems[column].Text);
        }

        [Fact]
        public void ListViewControlPagesThroughAView()
        {
            var ids = new List<Guid>();
            CrmService service = ServiceWithAccounts(60, ids);
            var list = new ClickableListViewControl();
            // Creating the handle lets the list view hold columns and items as it would on a form.
            list.CreateControl();
            int before = 0, after = 0;
            list.BeforeItemAdded += (s, item) => before++;
            list.AfterItemAdded += (s, item) => after++;

            // With 60 accounts the first page holds 50 and the second the remaining 10.
            // BeforeItemAdded and AfterItemAdded fire once per added item.
            list.SetView(service, _metadata.Entities["account"], AccountView());

            // Column headers are the attributes' display names, widths come from the grid layout,
            // and the employee column is right aligned.
            Assert.Equal(new[] { "Account Name", "Revenue", "Employees", "Created On", "Owner" }, list.Columns.Cast<ColumnHeader>().Select(c => c.Text));
            Assert.Equal(300, list.Columns[0].Width);
            Assert.Equal(HorizontalAlignment.Right, list.Columns[2].TextAlign);
            Assert.Equal(50, list.Items.Count);
            Assert.Equal(50, before);
            Assert.Equal(50, after);
            // The first row shows the name, the empty revenue cell and 0 employees, since (0 * 37)
            // % 100 is 0. The owner cell shows the lookup's name.
            Assert.Equal(new[] { "Account 00", "", "0" }, list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Take(3).Select(s => s.Text));
            Assert.Equal("Jane Doe", list.Items[0].SubItems[4].Text);
            Assert.True(list.HasNextPage);
            Assert.False(list.HasPrevPage);
            list.Items[1].Selected = true;
            // Selected items map back to record ids, so row 1 yields ids[1].
            Assert.Equal(ids[1], list.SelectedItems.Single().Id);

            // The second page starts at Account 50 with no further page after it, and going back
            // reloads the first page.
            list.ShowNextPage();
            Assert.Equal(10, list.Items.Count);
            Assert.Equal("Account 50", list.Items[0].Text);
            Assert.Equal(ids[50], ((CrmFetchEntity)list.Items[0].Tag).Id);
            Assert.Equal("Account 50", ((CrmFetchEntity)list.Items[0].Tag).DisplayName);
            Assert.False(list.HasNextPage);
            list.ShowPrevPage();
            Assert.Equal("Account 00", list.Items[0].Text);

            // Clicking the same column twice switches from ascending to descending, and the values
            // are compared as numbers.
            list.ClickColumn(2);
            List<int> employees = Column(list, 2).Select(int.Parse).ToList();
            Assert.Equal(employees.OrderBy(n => n), employees);
            list.ClickColumn(2);
            employees = Column(list, 2).Select(int.Parse).ToList();
            Assert.Equal(employees.OrderByDescending(n => n), employees);
            // Dates fall as the name index rises, and the creation-date column is expected in
            // descending order after this click.
            list.ClickColumn(3);
            List<DateTime> created = Column(list, 3).Select(DateTime.Parse).ToList();
            Assert.Equal(created.OrderByDescending(d => d), created);
        }

        [Fact]
        public void ListViewControlSortsSignedNumbersByTheCurrentViewOnly()
        {
            // These accounts have only an id and a signed employee count. As text, -1 would sort
            // before -20 and -3, so the expected order requires a numeric comparison.
            var service = new CrmService();
            foreach (int n in new[] { 5, -3, 10, -20, 7, 0, -1 })
            {
                service.Create(new DynamicEntity { Name = "account", Properties = new Property[] {
                    new KeyProperty { Name = "accountid", Value = new Key { Value = Guid.NewGuid() } },
                    new CrmNumberProperty { Name = "numberofemployees", Value = new CrmNumber { Value = n } } } });
            }
            var list = new ClickableListViewControl();
            list.CreateControl();
            // A first view with a single name column is replaced by AccountView. The sort on
            // column 2 must then use the second view's columns, where column 2 is
            // numberofemployees.
            list.SetView(service, _metadata.Entities["account"], new CrmView("<fetch><entity name=\"account\"><attribute name=\"name\" /></entity></fetch>",
                "<grid><row><cell name=\"name\" width=\"100\" /></row></grid>"));
            list.SetView(service, _metadata.Entities["account"], AccountView());

            list.ClickColumn(2);
            Assert.Equal(new[] { "-20", "-3", "-1", "0", "5", "7", "10" }, Column(list, 2));
            list.ClickColumn(2);
            Assert.Equal(new[] { "10", "7", "5", "0", "-1", "-3", "-20" }, Column(list, 2));
        }

        private static void ClickHeader(DataGrid grid, int column)
        {
            // Scans every pixel row by row for the first point the grid reports as the header of
            // the wanted column. It then sends a left mouse-down there through the protected
            // OnMouseDown.
            Point header = Enumerable.Range(0, grid.Height).SelectMany(y => Enumerable.Range(0, grid.Width).Select(x => new Point(x, y)))
                .First(p => grid.HitTest(p).Type == DataGrid.HitTestType.ColumnHeader && grid.HitTest(p).Column == column);
            var click = new MouseEventArgs(MouseButtons.Left, 1, header.X, header.Y, 0);
            typeof(DataGrid).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { click });
        }

        [Fact]
        public void GridViewControlPagesThroughAView()
        {
            var ids = new List<Guid>();
            CrmService service = ServiceWithAccounts(55, ids);
            // The grid sits on a shown form so it has a real size, which the HitTest scan in
            // ClickHeader relies on.
            var form = new Form { Width = 800 };
            var grid = new CrmViewControl { Dock = DockStyle.Fill };
            form.Controls.Add(grid);
            form.Show();

            grid.SetView(service, _metadata.Entities["account"], AccountView());

            // The grid indexer takes the row, then the column: row 1, column 2 is the employee
            // count (1 * 37) % 100 = 37.
            Assert.Equal("Account 00", grid[0, 0]);
            Assert.Equal("37", grid[1, 2]);
            Assert.True(grid.HasNextPage);
            // Setting CurrentRowIndex selects the entity behind that row, here ids[2].
            grid.CurrentRowIndex = 2;
            Assert.Equal(ids[2], grid.SelectedEntity.Id);
            // 55 accounts leave 5 for the second page, starting with Account 50.
            grid.ShowNextPage();
            Assert.Equal("Account 50", grid[0, 0]);
            Assert.False(grid.HasNextPage);
            Assert.True(grid.HasPrevPage);
            // After sorting by the employee column, the selection still follows the displayed row:
            // the selected entity's name equals the name cell of row 3.
            ClickHeader(grid, 2);
            grid.CurrentRowIndex = 3;
            Assert.Equal(grid[3, 0], grid.SelectedEntity.DisplayName);
            Assert.Equal(grid[3, 0], grid.SelectedEntities.Cast<CrmFetchEntity>().Single().DisplayName);
            form.Close();
        }

        [Fact]
        public void ImagesAreFoundByEntityAndAttributeType()
        {
            // Image keys come from the entity name or its metadata. A custom entity gets the
            // shared custom key, and an unknown name gets the no-image key.
            Assert.Equal("entity_account", CrmEntityImages.GetImageKey("account"));
            Assert.Equal("entity_contact", CrmEntityImages.GetImageKey(_metadata.Entities["contact"]));
            Assert.Equal(CrmEntityImages.CustomEntityKey, CrmEntityImages.GetImageKey(_metadata.Entities["new_project"]));
            Assert.Equal(CrmEntityImages.NoImageKey, CrmEntityImages.GetImageKey("lead"));
            // Looking up by name or by object type code returns the same image instance, and code
            // 10001 returns the custom entity image.
            Assert.Same(CrmEntityImages.EntityImage("account"), CrmEntityImages.EntityImage(1));
            Assert.Same(CrmEntityImages.CustomEntityImage, CrmEntityImages.EntityImage(10001));
            Assert.NotNull(CrmEntityImages.CustomEntityImage);
            // Type code 5 must also yield an image.
            Assert.NotNull(CrmEntityImages.EntityImage(5));
            Assert.True(CrmEntityImages.CreateImageList().Images.ContainsKey(CrmEntityImages.NoImageKey));

            // Every AttributeType value must have a key in the attribute image list. The type name
            // is passed as the assertion message to show which one fails.
            ImageList attributeImages = CrmAttributeImages.CreateImageList();
            foreach (AttributeType type in Enum.GetValues(typeof(AttributeType)))
                Assert.True(attributeImages.Images.ContainsKey(CrmAttributeImages.GetImageKey(type)), type.ToString());
            // Attribute images are 16 by 16 pixels.
            Assert.Equal(new Size(16, 16), CrmAttributeImages.AttributeImage(AttributeType.UniqueIdentifier).Size);
        }
    }
}
