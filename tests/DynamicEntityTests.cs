/*
 * Exercises CrmDynamicEntity, which wraps a proxy DynamicEntity and uses the metadata from
 * TestMetadata.Load. Reads must turn each proxy value type into a plain value or formatted text.
 * Writes must convert strings and other input types, reject values outside the metadata's limits,
 * and come back out through ToDynamicEntity. Modification tracking must ignore loading, null-like
 * writes and rejected writes. CrmDynamicEntityCollection and CrmServiceOptions get smaller checks.
 */
using System;
using System.Linq;
using Ralviro.Crm.DynamicEntity;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmData3;
using Xunit;

namespace Ralviro.Tests
{
    public class DynamicEntityTests
    {
        /// <summary>
        /// These keys are fixed for the whole run, so Account() and the assertions compare against
        /// the same Guids.
        /// </summary>
        private static readonly Guid AccountId = Guid.NewGuid();
        private static readonly Guid ParentId = Guid.NewGuid();
        private static readonly Guid UserId = Guid.NewGuid();
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own metadata.
        /// </summary>
        private readonly CrmMetadata _metadata = TestMetadata.Load();

        /// <summary>
        /// Builds a minimal contact. fullname sits at index 1 of Properties, which is where the
        /// partners check reads Carl from.
        /// </summary>
        private static DynamicEntity Contact(string fullName)
        {
            return new DynamicEntity
            {
                Name = "contact",
                Properties = new Property[]
                {
                    new KeyProperty { Name = "contactid", Value = new Key { Value = Guid.NewGuid() } },
                    new StringProperty { Name = "fullname", Value = fullName },
                }
            };
        }

        /// <summary>
        /// Builds an account with one property of every Property subclass in the proxy types, each
        /// holding a known value.
        /// </summary>
        internal static DynamicEntity Account()
        {
            return new DynamicEntity
            {
                Name = "account",
                Properties = new Property[]
                {
                    new KeyProperty { Name = "accountid", Value = new Key { Value = AccountId } },
                    new StringProperty { Name = "name", Value = "Contoso" },
                    new CrmNumberProperty { Name = "numberofemployees", Value = new CrmNumber { Value = 50 } },
                    new CrmMoneyProperty { Name = "revenue", Value = new CrmMoney { Value = 1234.5m } },
                    // rating and uniqueid send IsNull (false) explicitly, as IsNullSpecified says.
                    new CrmDecimalProperty { Name = "rating", Value = new CrmDecimal { Value = 4.256m, IsNullSpecified = true } },
                    new CrmFloatProperty { Name = "share", Value = new CrmFloat { Value = 12.5f } },
                    new PicklistProperty { Name = "industrycode", Value = new Picklist { Value = 2 } },
                    new CrmBooleanProperty { Name = "donotemail", Value = new CrmBoolean { Value = true } },
                    new StatusProperty { Name = "statuscode", Value = new Status { Value = 1 } },
                    new StateProperty { Name = "statecode", Value = "Active" },
                    new CrmDateTimeProperty { Name = "createdon", Value = new CrmDateTime { Value = "2024-03-05T14:30:00" } },
                    new LookupProperty { Name = "parentid", Value = new Lookup { Value = ParentId, name = "Parent Co", type = "account" } },
                    new OwnerProperty { Name = "ownerid", Value = new Owner { Value = UserId, name = "Jane Doe", type = "systemuser" } },
                    new CustomerProperty { Name = "customerid", Value = new Customer { Value = ParentId, name = "Parent Co", type = "account" } },
                    new UniqueIdentifierProperty { Name = "uniqueid", Value = new UniqueIdentifier { Value = AccountId, IsNullSpecified = true } },
                    new EntityNameReferenceProperty { Name = "objecttypecode", Value = new EntityNameReference { Value = "contact" } },
                    new DynamicEntityArrayProperty { Name = "partners", Value = new[] { Contact("Ann"), Contact("Bob") } },
                }
            };
        }

        [Fact]
        public void ReadsARecordThroughItsFields()
        {
            var record = new CrmDynamicEntity(_metadata, Account());

            Assert.Equal(AccountId, record.Id);
            Assert.Equal("Contoso", record.DisplayName);
            Assert.Equal("account", record.EntityName);
            // The expected and actual values are compared as objects, so the indexer must return a
            // boxed int. A long holding 50 would fail here.
            Assert.Equal(50, record["numberofemployees"]);
            Assert.Equal(1234.5m, record["revenue"]);
            // The stored decimal keeps all three places. Only FormattedValue rounds it, and the
            // assertion builds its expected text with the same N2 format, so the current culture
            // does not matter.
            Assert.Equal(4.256m, record["rating"]);
            // The value must come back as float 12.5f, not widened to double.
            Assert.Equal(12.5f, record["share"]);
            Assert.Equal(2, record["industrycode"]);
            Assert.Equal(true, record["donotemail"]);
            Assert.Equal(1, record["statuscode"]);
            Assert.Equal("Active", record["statecode"]);
            // The date arrives as a sortable string and must read back as a DateTime.
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), record["createdon"]);
            // Lookup, owner and customer values come back as their proxy reference objects, with
            // key and type intact.
            Assert.Equal(ParentId, ((Lookup)record["parentid"]).Value);
            Assert.Equal("systemuser", ((Owner)record["ownerid"]).type);
            Assert.Equal(AccountId, record["uniqueid"]);
            Assert.Equal("contact", record["objecttypecode"]);
            // A picklist value of 2 formats as its option label Services, and a statuscode of 1
            // formats as Active.
            Assert.Equal("Services", record.Fields["industrycode"].FormattedValue);
            Assert.Equal("Active", record.Fields["statuscode"].FormattedValue);
            Assert.Equal(4.256m.ToString("N2"), record.Fields["rating"].FormattedValue);
            Assert.Equal(1234.5m.ToString("N2"), record.Fields["revenue"].FormattedValue);
            Assert.Equal("Jane Doe", record.Fields["ownerid"].FormattedValue);
            // An array of two contacts formats as a count of records.
            Assert.Equal("2 records", record.Fields["partners"].FormattedValue);
            // A new record takes its numberofemployees default, 7, from the metadata.
            Assert.Equal(7, new CrmDynamicEntity(_metadata, "account")["numberofemployees"]);
            // An unknown attribute throws instead of reading as null.
            Assert.Throws<CrmMetadataNotFoundException>(() => record["nosuchattribute"]);
            Assert.False(record.IsModified);
        }

        [Fact]
        public void ARecordLoadedWithNullValuesIsNotModified()
        {
            var entity = new DynamicEntity
            {
                Name = "account",
                Properties = new Property[]
                {
                    new KeyProperty { Name = "accountid" },
                    new CrmBooleanProperty { Name = "donotemail" },
                    new CrmDateTimeProperty { Name = "createdon" },
                    new CrmDecimalProperty { Name = "rating" },
                    new StatusProperty { Name = "statuscode" },
                    new LookupProperty { Name = "parentid" },
                    new StringProperty { Name = "owneridname" },
                    new EntityNameReferenceProperty { Name = "objecttypecode" },
                }
            };

            var record = new CrmDynamicEntity(_metadata, entity);

            Assert.All(record.Fields.Values, field => Assert.False(field.IsModified, field.Name));
            Assert.False(record.IsModified);
            record["owneridname"] = "";
            record["objecttypecode"] = null;
            Assert.False(record.IsModified);
        }

        /// <summary>
        /// Writes loosely typed input and expects it converted to each field's type. For example,
        /// "25" becomes 25, "3" becomes 3m, 2.5 becomes 2.5f, "Retail" becomes picklist 1, "false"
        /// becomes false, and EntityName.account becomes "account".
        /// </summary>
        [Fact]
        public void ChangesARecordAndWritesTheNewValues()
        {
            var record = new CrmDynamicEntity(_metadata, "account");
            DateTime created = new DateTime(2025, 1, 2, 3, 4, 5);
            record["accountid"] = AccountId;
            record["name"] = "Fabrikam";
            record["numberofemployees"] = "25";
            record["revenue"] = 99.5m;
            record["rating"] = "3";
            record["share"] = 2.5;
            record["industrycode"] = "Retail";
            record["donotemail"] = "false";
            record["createdon"] = created;
            record["parentid"] = new Lookup { Value = ParentId, name = "Someone", type = "contact" };
            record["ownerid"] = new Owner { Value = UserId, type = "team" };
            record["customerid"] = new Customer { Value = ParentId, type = "contact" };
            record["objecttypecode"] = EntityName.account;
            record["uniqueid"] = AccountId;
            record["partners"] = new CrmDynamicEntity(_metadata, Contact("Carl"));

            Assert.True(record.IsModified);
            var properties = record.ToDynamicEntity().Properties.ToDictionary(p => p.Name);
            Assert.Equal(AccountId, ((KeyProperty)properties["accountid"]).Value.Value);
            Assert.Equal("Fabrikam", ((StringProperty)properties["name"]).Value);
            Assert.Equal(25, ((CrmNumberProperty)properties["numberofemployees"]).Value.Value);
            Assert.Equal(99.5m, ((CrmMoneyProperty)properties["revenue"]).Value.Value);
            Assert.Equal(3m, ((CrmDecimalProperty)properties["rating"]).Value.Value);
            Assert.Equal(2.5f, ((CrmFloatProperty)properties["share"]).Value.Value);
            Assert.Equal(1, ((PicklistProperty)properties["industrycode"]).Value.Value);
            Assert.False(((CrmBooleanProperty)properties["donotemail"]).Value.Value);
            // A DateTime is written in sortable form; for 2025-01-02 03:04:05 that is
            // "2025-01-02T03:04:05".
            Assert.Equal(created.ToString("s"), ((CrmDateTimeProperty)properties["createdon"]).Value.Value);
            Assert.Equal("contact", ((LookupProperty)properties["parentid"]).Value.type);
            Assert.Equal("team", ((OwnerProperty)properties["ownerid"]).Value.type);
            Assert.Equal(ParentId, ((CustomerProperty)properties["customerid"]).Value.Value);
            Assert.Equal("account", ((EntityNameReferenceProperty)properties["objecttypecode"]).Value.Value);
            Assert.Equal(AccountId, ((UniqueIdentifierProperty)properties["uniqueid"]).Value.Value);
            // A wrapped contact assigned to partners must come back as a proxy DynamicEntity
            // array.
            Assert.Equal("Carl", ((StringProperty)((DynamicEntityArrayProperty)properties["partners"]).Value[0].Properties[1]).Value);
        }

        /// <summary>
        /// Each write breaks one rule from the metadata. Examples are name longer than 20
        /// characters or null, employee counts outside 0 to 1000 or not numeric, an option value or
        /// label that does not exist, an entity name missing from the EntityName enum, a lookup to
        /// an entity type it doesn't accept, and an int given for a date.
        /// </summary>
        [Fact]
        public void RejectsInvalidValues()
        {
            var record = new CrmDynamicEntity(_metadata, Account());

            Assert.Throws<CrmPropertyException>(() => record["name"] = new string('x', 21));
            Assert.Throws<CrmPropertyException>(() => record["name"] = null);
            Assert.Throws<CrmPropertyException>(() => record["numberofemployees"] = -1);
            Assert.Throws<CrmPropertyException>(() => record["numberofemployees"] = 1001);
            Assert.Throws<CrmPropertyException>(() => record["numberofemployees"] = "many");
            Assert.Throws<CrmPropertyException>(() => record["revenue"] = -0.01m);
            Assert.Throws<CrmPropertyException>(() => record["rating"] = 10.5m);
            Assert.Throws<CrmPropertyException>(() => record["share"] = 100.5f);
            Assert.Throws<CrmPropertyException>(() => record["industrycode"] = 9);
            Assert.Throws<CrmPropertyException>(() => record["industrycode"] = "Mining");
            Assert.Throws<CrmPropertyException>(() => record["objecttypecode"] = "lead");
            Assert.Throws<CrmPropertyException>(() => record["parentid"] = new Lookup { Value = ParentId, type = "lead" });
            Assert.Throws<CrmPropertyException>(() => record["createdon"] = 19850714);
            Assert.Throws<CrmPropertyException>(() => record["statecode"] = "Inactive");
            Assert.Throws<CrmPropertyException>(() => record["statuscode"] = 2);
            Assert.Throws<CrmMetadataNotFoundException>(() => record["nosuchattribute"] = 1);
            // Rejected writes must leave the record unmodified.
            Assert.False(record.IsModified);
        }

        /// <summary>
        /// Pointing a reference at a different key marks the field modified, even when the entity
        /// type stays the same.
        /// </summary>
        [Fact]
        public void ALoadedReferencePointedAtAnotherRecordIsModified()
        {
            var record = new CrmDynamicEntity(_metadata, Account());

            record["parentid"] = new Lookup { Value = Guid.NewGuid(), type = "account" };
            record["ownerid"] = new Owner { Value = Guid.NewGuid(), type = "systemuser" };
            record["customerid"] = new Customer { Value = Guid.NewGuid(), type = "account" };

            Assert.True(record.Fields["parentid"].IsModified);
            Assert.True(record.Fields["ownerid"].IsModified);
            Assert.True(record.Fields["customerid"].IsModified);
        }

        [Fact]
        public void CollectionsWrapEntitiesAndGiveThemBack()
        {
            var entities = new[] { Account(), Contact("Ann") };
            var collection = new CrmDynamicEntityCollection(_metadata, entities);

            Assert.Equal(new[] { "account", "contact" }, collection.Select(e => e.EntityName));
            // Converting back to proxy entities keeps the records' order and values, so the
            // display names match the originals.
            Assert.Equal(new[] { "Contoso", "Ann" }, collection.ToDynamicEntityArray().Select(e => new CrmDynamicEntity(_metadata, e).DisplayName));

            var record = new CrmDynamicEntity(_metadata, "account");
            // A proxy array assigned to an array field reads back as a CrmDynamicEntityCollection.
            record["partners"] = new[] { Contact("Ann"), Contact("Bob"), Contact("Cy") };
            Assert.Equal(3, ((CrmDynamicEntityCollection)record["partners"]).Count);
            Assert.Equal("3 records", record.Fields["partners"].FormattedValue);
            Assert.Throws<CrmPropertyException>(() => record["partners"] = "Ann");
        }

        [Fact]
        public void ServiceOptionsRejectAMissingOrMalformedUrl()
        {
            // Assert.Throws checks the exact exception type, so null must throw
            // ArgumentNullException and a malformed URL must throw plain ArgumentException, not a
            // subclass.
            Assert.Throws<ArgumentNullException>(() => new CrmServiceOptions(null));
            Assert.Throws<ArgumentException>(() => new CrmServiceOptions("not a url"));
            Assert.Equal("http://localhost/crm", new CrmServiceOptions("http://localhost/crm").CrmServiceUrl);
        }
    }
}
