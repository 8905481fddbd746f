// Example: a small host program that pages through a view of accounts and edits a new account,
// with the stand-in CRM web services of stubs/ in place of a server.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Ralviro.Crm.Customization.Views;
using Ralviro.Crm.DynamicEntity;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Services.CrmMetadata3;
using Ralviro.Crm.WinControls.PropertyEditor;
using Ralviro.Crm.WinControls.Views;
using Ralviro.WinForms;

static class Program
{
    static Metadata ServerMetadata()
    {
        var name = new StringAttributeMetadata { Name = "name", DisplayName = "Account Name", Type = AttributeType.String, MaxLength = 40, RequiredLevel = AttributeRequiredLevel.Required };
        var industry = new PicklistAttributeMetadata { Name = "industrycode", DisplayName = "Industry", Type = AttributeType.Picklist };
        // The picklist accepts only the values 1 and 2. The seeding loop's i % 2 + 1 keeps to
        // them: i = 1 gives 2 (Services) and i = 2 gives 1 (Retail).
        industry.Options = new[] { new Option { OptionValue = 1, Description = "Retail" }, new Option { OptionValue = 2, Description = "Services" } };
        // MaxValue has room for the seeded counts, which reach at most 60 * 25 = 1500.
        var employees = new IntegerAttributeMetadata { Name = "numberofemployees", DisplayName = "Employees", Type = AttributeType.Integer, MaxValue = 100000 };
        var account = new EntityMetadata
        {
            Name = "account", DisplayName = "Account", ObjectTypeCode = 1, PrimaryKey = "accountid", PrimaryField = "name",
            Attributes = new AttributeMetadata[]
            {
                new AttributeMetadata { Name = "accountid", DisplayName = "Account", Type = AttributeType.PrimaryKey },
                name, industry, employees,
                new AttributeMetadata { Name = "parentaccountid", DisplayName = "Parent Account", Type = AttributeType.Lookup },
            },
            ReferencesFrom = new[] { new RelationshipMetadata { ReferencingAttribute = "parentaccountid", ReferencedEntity = "account" } },
        };
        return new Metadata { Timestamp = "1", Entities = new[] { account } };
    }

    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        string cacheFile = Path.Combine(Path.GetTempPath(), "ralviro-example", "metadata.cache");
        CrmMetadata metadata = CrmMetadata.FromFileOrServer(cacheFile, new MetadataService(ServerMetadata()), MetadataFlags.All, true);

        var service = new CrmService();
        Lookup parent = null;
        // Seeds 60 accounts and chains each one to the account before it as its parent. The first
        // account gets a null parent because parent starts as null.
        for (int i = 1; i <= 60; i++)
        {
            var record = new CrmDynamicEntity(metadata, "account");
            record["accountid"] = Guid.NewGuid();
            record["name"] = "Account " + i;
            record["industrycode"] = i % 2 + 1;
            record["numberofemployees"] = i * 25;
            record["parentaccountid"] = parent;
            // The service stores its own serialized copy, so building the Lookup from record below
            // does not touch what was stored.
            service.Create(record.ToDynamicEntity());
            // record.Id has a value because accountid was set above, so .Value cannot throw. The
            // Lookup also carries the display name, so the next record's parent shows as text.
            parent = new Lookup { Value = record.Id.Value, name = record.DisplayName, type = "account" };
        }

        // The layout's four cells become the list's columns with widths 150, 80, 80 and 150
        // pixels, read by CrmViewLayout. The fetch asks for the same four attributes.
        var view = new CrmView(
            "<fetch mapping=\"logical\"><entity name=\"account\"><attribute name=\"name\" /><attribute name=\"industrycode\" />"
            + "<attribute name=\"numberofemployees\" /><attribute name=\"parentaccountid\" /></entity></fetch>",
            "<grid name=\"resultset\" object=\"1\" jump=\"name\" select=\"1\" icon=\"1\" preview=\"1\"><row name=\"result\" id=\"accountid\">"
            + "<cell name=\"name\" width=\"150\" /><cell name=\"industrycode\" width=\"80\" /><cell name=\"numberofemployees\" width=\"80\" />"
            + "<cell name=\"parentaccountid\" width=\"150\" /></row></grid>");

        var form = new Form { Text = "Accounts", ClientSize = new Size(500, 420) };
        var list = new CrmListViewControl { View = System.Windows.Forms.View.Details, FullRowSelect = true, Location = new Point(10, 10), Size = new Size(480, 300) };
        var previous = new Button { Text = "Previous", Location = new Point(10, 320) };
        var next = new Button { Text = "Next", Location = new Point(95, 320) };
        // The buttons keep no paging state of their own; this lambda copies the list's paging
        // flags. It must therefore run after every SetView or page change, as the handlers below
        // do.
        Action updateButtons = () => { previous.Enabled = list.HasPrevPage; next.Enabled = list.HasNextPage; };
        previous.Click += (s, e) => { list.ShowPrevPage(); updateButtons(); };
        next.Click += (s, e) => { list.ShowNextPage(); updateButtons(); };

        // This is a separate, unsaved record, and both editors below read and write its fields.
        var newAccount = new CrmDynamicEntity(metadata, "account");
        var nameBox = new CrmTextBox(newAccount, "name") { Location = new Point(10, 360), Width = 200 };
        var industryBox = new CrmComboBox(newAccount, "industrycode") { Location = new Point(220, 360), Width = 120 };
        ((ICrmPropertyEditor)nameBox).AutoShowError = true;
        var save = new Button { Text = "Save", Location = new Point(350, 358) };
        save.Click += (s, e) =>
        {
            try
            {
                // The indexer checks each value against the metadata (name is required and at most
                // 40 characters) and throws CrmPropertyException when a check fails. The catch
                // below reports that error.
                newAccount["name"] = nameBox.Text;
                newAccount["industrycode"] = ((ICrmPropertyEditor)industryBox).CurrentValue;
                // The key is set only after both values have passed their checks, and each attempt
                // gets a fresh key.
                newAccount["accountid"] = Guid.NewGuid();
                service.Create(newAccount.ToDynamicEntity());
                // Disabling Save stops this same record from being created a second time.
                save.Enabled = false;
                // Setting the view again makes the list fetch afresh, so the new account (the 61st
                // record) can appear and the paging flags can change.
                list.SetView(service, metadata.Entities["account"], view);
                updateButtons();
            }
            catch (CrmPropertyException ex)
            {
                // Only value errors are caught here; any other exception escapes the handler.
                ExceptionBox.Show(form, ex, "The account can't be saved.");
            }
        };

        form.Controls.AddRange(new Control[] { list, previous, next, nameBox, industryBox, save });
        // Shows the first page before the form runs, and updateButtons then sets the buttons from
        // that page.
        list.SetView(service, metadata.Entities["account"], view);
        updateButtons();
        Application.Run(form);
    }
}
