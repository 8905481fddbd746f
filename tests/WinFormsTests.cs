/*
 * Tests the library's input dialog, exception dialog, list-view column sorter and registry-backed
 * form settings. Modal dialogs are driven by WhenShown, which must be called before the blocking
 * Show call: its timer polls from inside the dialog's message loop, reads or changes the dialog's
 * controls, then closes it with a button click. The test then asserts on values the callback
 * captured once Show returns. Find looks controls up by designer name among a form's direct
 * children only.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using Ralviro.WinForms;
using Xunit;

namespace Ralviro.Tests
{
    public class WinFormsTests
    {
        /// <summary>
        /// Runs the action on the first open form of type T once the modal loop shows it.
        /// </summary>
        internal static void WhenShown<T>(Action<T> action) where T : Form
        {
            // This is the Windows Forms timer, so its ticks run on the UI thread and keep firing
            // while ShowDialog's modal loop blocks the caller, polling every 50 ms.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault();
                // The form can be listed in OpenForms before it is shown, so ticks are skipped
                // until it is visible.
                if (form == null || !form.Visible)
                    return;
                // The timer is stopped and disposed before the action runs, so a later tick cannot
                // run the action a second time while the dialog closes.
                timer.Stop();
                timer.Dispose();
                action(form);
            };
            timer.Start();
        }

        internal static TControl Find<TControl>(Form form, string name) where TControl : Control
        {
            // Returns null if no direct child has that name, since nested controls are not
            // searched; a wrong type throws InvalidCastException.
            return (TControl)form.Controls[name];
        }

        [Fact]
        public void InputBoxReturnsTheTypedTextOnOkAndNullOnCancel()
        {
            string shownDefault = null;
            // okWhenBlank starts true and okWithDefault false, so the assertions below pass only
            // if the callback really ran and overwrote them.
            bool okWithDefault = false, okWhenBlank = true;
            WhenShown<InputBox>(form =>
            {
                TextBox text = Find<TextBox>(form, "textBox1");
                Button ok = Find<Button>(form, "buttonOk");
                shownDefault = text.Text;
                okWithDefault = ok.Enabled;
                // Whitespace-only text should disable OK, as the later Assert.False checks.
                text.Text = "   ";
                okWhenBlank = ok.Enabled;
                text.Text = "typed";
                ok.PerformClick();
            });
            // Show blocks until the callback clicks OK, and it returns the typed text.
            Assert.Equal("typed", InputBox.Show(null, "Title", "Enter a name:", "default"));
            Assert.Equal("default", shownDefault);
            Assert.True(okWithDefault);
            Assert.False(okWhenBlank);

            WhenShown<InputBox>(form => Find<Button>(form, "buttonCancel").PerformClick());
            // Cancel yields null, here with the default-text argument omitted.
            Assert.Null(InputBox.Show(null, "Title", "Enter a name:"));
        }

        [Fact]
        public void ExceptionBoxShowsTheMessageAndTogglesTheDetails()
        {
            var owner = new Form { Text = "Owner caption" };
            var exception = new WebException("Server unreachable", WebExceptionStatus.Timeout);
            string caption = null, header = null, message = null, details = null;
            int collapsed = 0, expanded = 0, collapsedAgain = 0;
            bool detailsVisible = false;
            WhenShown<ExceptionBox>(form =>
            {
                caption = form.Text;
                header = Find<Label>(form, "labelHeader").Text;
                message = Find<Label>(form, "labelMessage").Text;
                collapsed = form.Height;
                Button toggle = Find<Button>(form, "buttonDetails");
                toggle.PerformClick();
                expanded = form.Height;
                TextBox text = Find<TextBox>(form, "textBoxException");
                detailsVisible = text.Visible;
                details = text.Text;
                toggle.PerformClick();
                collapsedAgain = form.Height;
                Find<Button>(form, "buttonOk").PerformClick();
            });

            // The dialog takes its caption from the owner form's Text.
            ExceptionBox.Show(owner, exception, "Could not connect");

            Assert.Equal("Owner caption", caption);
            Assert.Equal("Could not connect", header);
            // A WebException's message is followed by a line giving its status.
            Assert.Equal("Server unreachable\r\n:Status: Timeout", message);
            // Showing the details grows the form by exactly 186 pixels, and hiding them restores
            // the collapsed height.
            Assert.Equal(collapsed + 186, expanded);
            Assert.True(detailsVisible);
            Assert.Equal(exception.ToString(), details);
            Assert.Equal(collapsed, collapsedAgain);

            WhenShown<ExceptionBox>(form =>
            {
                message = Find<Label>(form, "labelMessage").Text;
                Find<Button>(form, "buttonOk").PerformClick();
            });
            ExceptionBox.Show(owner, new SoapException("Fault without detail", SoapException.ClientFaultCode));
            // For a SoapException the second line shows its details, which are empty when the
            // fault has no detail.
            Assert.Equal("Fault without detail\r\n:Details: ", message);
        }

        /// <summary>
        /// Exposes the protected OnColumnClick so the test can raise ColumnClick, which the
        /// comparer reacts to, without mouse input.
        /// </summary>
        private class ClickableListView : ListView
        {
            public void ClickColumn(int column)
            {
                OnColumnClick(new ColumnClickEventArgs(column));
            }
        }

        private static string Order(ListView list)
        {
            return string.Join(",", list.Items.Cast<ListViewItem>().Select(i => i.Text));
        }

        [Fact]
        public void ListViewItemComparerSortsTextAndNumberColumns()
        {
            var list = new ClickableListView();
            // The control's handle is created first so that Sort reorders the native list.
            list.CreateControl();
            list.Columns.Add("Name");
            list.Columns.Add("Count");
            list.Items.Add(new ListViewItem(new[] { "b", "10" }));
            list.Items.Add(new ListViewItem(new[] { "a", "9" }));
            list.Items.Add(new ListViewItem(new[] { "c", "100" }));
            // Column 1 is passed as a number column: 9, 10, 100 sort as a,b,c, where text order
            // "10","100","9" would give b,c,a.
            list.ListViewItemSorter = new ListViewItemComparer(list, new[] { 1 });
            list.Sort();
            Assert.Equal("a,b,c", Order(list));

            list.ClickColumn(1);
            Assert.Equal("a,b,c", Order(list));
            // Clicking the same column again reverses the order.
            list.ClickColumn(1);
            Assert.Equal("c,b,a", Order(list));
            // After switching to the name column, the order stays c,b,a.
            list.ClickColumn(0);
            Assert.Equal("c,b,a", Order(list));
        }

        [Fact]
        public void FormSettingsPersisterRestoresBoundsOnlyWhenAllValuesExist()
        {
            using (var scratch = new ScratchKey())
            {
                var saved = new Form { Name = "MainForm", StartPosition = FormStartPosition.Manual, Location = new Point(40, 30), Size = new Size(320, 240) };
                FormSettingsPersister.SaveFormSettings(scratch.Key, "Forms", saved);

                var restored = new Form { Name = "MainForm", StartPosition = FormStartPosition.Manual };
                FormSettingsPersister.ApplyFormSettings(scratch.Key, "Forms", restored);
                Assert.Equal(new Point(40, 30), restored.Location);
                Assert.Equal(new Size(320, 240), restored.Size);
                Assert.Equal(FormWindowState.Normal, restored.WindowState);

                // The saved values sit under Forms\System.Windows.Forms\MainForm; deleting just
                // Width must make ApplyFormSettings leave the form's size unchanged.
                scratch.Key.OpenSubKey(@"Forms\System.Windows.Forms\MainForm", true).DeleteValue("Width");
                var untouched = new Form { Name = "MainForm", StartPosition = FormStartPosition.Manual, Size = new Size(200, 150) };
                FormSettingsPersister.ApplyFormSettings(scratch.Key, "Forms", untouched);
                Assert.Equal(new Size(200, 150), untouched.Size);
            }
        }
    }
}
