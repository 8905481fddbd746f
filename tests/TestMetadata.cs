/*
 * Builds in-memory service metadata for the other tests. It provides an account entity with
 * attributes of many types and rules, a contact, and a custom entity without a display name, with
 * object type codes 1, 2 and 10001. Build wraps them with a timestamp so cache tests can vary it.
 * Load passes that to CrmMetadata.FromServer through a MetadataService, giving the same
 * CrmMetadata form the controls consume.
 */
using System;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmMetadata3;

namespace Ralviro.Tests
{
    /// <summary>
    /// Metadata of a small CRM organization: accounts with an attribute of every type, contacts and
    /// a custom entity that is not displayable.
    /// </summary>
    internal static class TestMetadata
    {
        /// <summary>
        /// Creates an attribute of the requested metadata subclass with all three ValidFor flags
        /// set. Any read-only result in the tests therefore comes from type, name or required
        /// level, not from these flags.
        /// </summary>
        private static T Attribute<T>(string name, AttributeType type, string displayName) where T : AttributeMetadata, new()
        {
            return new T { Name = name, Type = type, DisplayName = displayName, ValidForCreate = true, ValidForRead = true, ValidForUpdate = true };
        }

        /// <summary>
        /// Base metadata for attributes that need no type-specific settings, such as keys, lookups,
        /// owners and dates.
        /// </summary>
        private static AttributeMetadata Plain(string name, AttributeType type, string displayName)
        {
            return Attribute<AttributeMetadata>(name, type, displayName);
        }

        /// <summary>
        /// Numbers options from 1 in argument order. For example, ("Retail", "Services") gives 1
        /// Retail and 2 Services, which is why index 1 in the tests is Services and choosing Retail
        /// yields 1.
        /// </summary>
        private static Option[] Options(params string[] descriptions)
        {
            var options = new Option[descriptions.Length];
            for (int i = 0; i < descriptions.Length; i++)
                options[i] = new Option { OptionValue = i + 1, Description = descriptions[i] };
            return options;
        }

        /// <summary>
        /// Makes one entry of an entity's ReferencesFrom list, pairing a referencing attribute with
        /// the entity it points to.
        /// </summary>
        private static RelationshipMetadata Relationship(string attribute, string entity)
        {
            return new RelationshipMetadata { ReferencingAttribute = attribute, ReferencedEntity = entity };
        }

        /// <summary>
        /// Account carries the attributes probed by the metadata, editor and list-view tests. These
        /// include limits and precision for numbers, required levels, option lists, an AttributeOf
        /// name helper and reference attributes.
        /// </summary>
        public static EntityMetadata Account()
        {
            var name = Attribute<StringAttributeMetadata>("name", AttributeType.String, "Account Name");
            name.MaxLength = 20;
            name.RequiredLevel = AttributeRequiredLevel.Required;
            var employees = Attribute<IntegerAttributeMetadata>("numberofemployees", AttributeType.Integer, "Employees");
            employees.MaxValue = 1000;
            employees.DefaultValue = 7;
            var revenue = Attribute<MoneyAttributeMetadata>("revenue", AttributeType.Money, "Revenue");
            revenue.MaxValue = 1000000;
            revenue.Precision = 2;
            var rating = Attribute<DecimalAttributeMetadata>("rating", AttributeType.Decimal, "Rating");
            rating.MaxValue = 10;
            rating.Precision = 2;
            var share = Attribute<FloatAttributeMetadata>("share", AttributeType.Float, "Share");
            share.MaxValue = 100;
            share.Precision = 1;
            var industry = Attribute<PicklistAttributeMetadata>("industrycode", AttributeType.Picklist, "Industry");
            industry.Options = Options("Retail", "Services");
            industry.RequiredLevel = AttributeRequiredLevel.Required;
            // A Boolean attribute described with picklist metadata so its two states have display
            // texts: option 0 is Allow and option 1 is Do Not Allow.
            var email = Attribute<PicklistAttributeMetadata>("donotemail", AttributeType.Boolean, "Do not E-mail");
            email.Options = new[] { new Option { OptionValue = 0, Description = "Allow" }, new Option { OptionValue = 1, Description = "Do Not Allow" } };
            var status = Attribute<StatusAttributeMetadata>("statuscode", AttributeType.Status, "Status Reason");
            status.Options = new[] { new StatusOption { OptionValue = 1, Description = "Active" }, new StatusOption { OptionValue = 2, Description = "Inactive" } };
            // The PrimaryName display mask plus options named after entities make this the
            // entity-name reference the tests expect.
            var objectType = Attribute<PicklistAttributeMetadata>("objecttypecode", AttributeType.Picklist, "Record Type");
            objectType.DisplayMask = DisplayMasks.PrimaryName;
            objectType.Options = Options("account", "contact");
            var ownerName = Attribute<StringAttributeMetadata>("owneridname", AttributeType.String, "Owner Name");
            // AttributeOf ties this name helper to ownerid, and the tests expect it to be left out
            // of displayable and attribute-picker lists.
            ownerName.AttributeOf = "ownerid";
            var code = Attribute<StringAttributeMetadata>("accountnumber", AttributeType.String, "Account Number");
            // A ReadOnly required level is what the tests expect to make this text attribute
            // read-only in IsReadOnly and CrmTextBox.
            code.RequiredLevel = AttributeRequiredLevel.ReadOnly;
            code.MaxLength = 20;
            // uniqueid has no display name, giving the displayable filter an attribute to drop.
            // ReferencesFrom holds two parentid relationships, to contact and account, plus one
            // for otherid to lead.
            return new EntityMetadata
            {
                Name = "account", DisplayName = "Account", DisplayCollectionName = "Accounts", ObjectTypeCode = 1,
                PrimaryKey = "accountid", PrimaryField = "name", ReportViewName = "FilteredAccount",
                Attributes = new AttributeMetadata[]
                {
                    Plain("accountid", AttributeType.PrimaryKey, "Account"), name, employees, revenue, rating, share,
                    industry, email, status, objectType, ownerName, code,
                    Plain("createdon", AttributeType.DateTime, "Created On"),
                    Attribute<StateAttributeMetadata>("statecode", AttributeType.State, "Status"),
                    Plain("parentid", AttributeType.Lookup, "Parent"),
                    Plain("ownerid", AttributeType.Owner, "Owner"),
                    Plain("customerid", AttributeType.Customer, "Customer"),
                    Plain("partners", AttributeType.PartyList, "Partners"),
                    Plain("uniqueid", AttributeType.UniqueIdentifier, null),
                },
                ReferencesFrom = new[] { Relationship("parentid", "contact"), Relationship("parentid", "account"), Relationship("otherid", "lead") },
            };
        }

        /// <summary>
        /// Contact has only a key and a full name. It serves as the second entity for type codes
        /// and references, and as the single entity in the cache test.
        /// </summary>
        public static EntityMetadata Contact()
        {
            var fullName = Attribute<StringAttributeMetadata>("fullname", AttributeType.String, "Full Name");
            fullName.MaxLength = 100;
            return new EntityMetadata
            {
                Name = "contact", DisplayName = "Contact", DisplayCollectionName = "Contacts", ObjectTypeCode = 2,
                PrimaryKey = "contactid", PrimaryField = "fullname", ReportViewName = "FilteredContact",
                Attributes = new AttributeMetadata[] { Plain("contactid", AttributeType.PrimaryKey, "Contact"), fullName },
                ReferencesFrom = new RelationshipMetadata[0],
            };
        }

        /// <summary>
        /// The custom entity has no display name or primary field. Displayable filtering drops it,
        /// and display-name sorting puts it first.
        /// </summary>
        public static EntityMetadata Custom()
        {
            return new EntityMetadata
            {
                Name = "new_project", ObjectTypeCode = 10001, IsCustomEntity = true, PrimaryKey = "new_projectid",
                Attributes = new AttributeMetadata[] { Plain("new_projectid", AttributeType.PrimaryKey, null) },
                ReferencesFrom = new RelationshipMetadata[0],
            };
        }

        /// <summary>
        /// New entity objects are built on each call, so a test can change the returned Metadata
        /// without affecting another call.
        /// </summary>
        public static Metadata Build(string timestamp)
        {
            return new Metadata { Timestamp = timestamp, Entities = new[] { Account(), Contact(), Custom() } };
        }

        /// <summary>
        /// Uses timestamp "1" and every metadata flag, the baseline the other tests compare
        /// against.
        /// </summary>
        public static CrmMetadata Load()
        {
            return CrmMetadata.FromServer(new MetadataService(Build("1")), MetadataFlags.All);
        }
    }
}
