/*
 * Exercises the metadata layer on top of the in-memory service built by TestMetadata. The tests
 * cover loading through the service, saving to and reading from a cache file, and choosing between
 * cache and service by timestamp. They also cover the lookups, filters and sorts of the entity and
 * attribute dictionaries, and the attribute properties derived from metadata. Each test that
 * touches disk uses a path in its own new temporary folder and removes that folder in finally.
 */
using System;
using System.IO;
using System.Linq;
using Ralviro.Crm.Metadata;
using Ralviro.Crm.Services.CrmMetadata3;
using Xunit;

namespace Ralviro.Tests
{
    public class MetadataTests
    {
        /// <summary>
        /// Returns a path inside a folder named with a fresh GUID, so no two tests share a cache
        /// file. The folder itself is not created here.
        /// </summary>
        private static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), "ralviro-tests-" + Guid.NewGuid().ToString("N"), "metadata.cache");
        }

        /// <summary>
        /// Deletes the whole per-test folder recursively, and only if it exists, since a test can
        /// fail before anything was written.
        /// </summary>
        private static void Delete(string path)
        {
            if (Directory.Exists(Path.GetDirectoryName(path)))
                Directory.Delete(Path.GetDirectoryName(path), true);
        }

        [Fact]
        public void LoadsFromTheServerAndRoundTripsThroughAFile()
        {
            CrmMetadata metadata = TestMetadata.Load();
            string path = TempFile();
            // The per-test folder is created before Save writes into it.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            try
            {
                metadata.Save(path);
                CrmMetadata loaded = CrmMetadata.FromFile(path);

                // TestMetadata.Load uses timestamp "1", and it must survive the file round trip.
                Assert.Equal("1", loaded.Timestamp);
                Assert.Equal(metadata.Entities.Keys.OrderBy(k => k), loaded.Entities.Keys.OrderBy(k => k));
                CrmEntityMetadata account = loaded.Entities["account"];
                Assert.Equal(metadata.Entities["account"].SortedKeys, account.SortedKeys);
                // The concrete metadata subclasses must come back from the file, not just the base
                // type. Options[1] is the second option, which TestMetadata names Services.
                var industry = Assert.IsType<PicklistAttributeMetadata>(account.Attributes["industrycode"].AttributeMetadata);
                Assert.Equal("Services", industry.Options[1].Description);
                Assert.IsType<StatusOption>(((StatusAttributeMetadata)account.Attributes["statuscode"].AttributeMetadata).Options[0]);
                var rating = Assert.IsType<DecimalAttributeMetadata>(account.Attributes["rating"].AttributeMetadata);
                // Rating sets only MaxValue, so MinValue must still be null after reloading rather
                // than becoming zero.
                Assert.Null(rating.MinValue);
                Assert.Equal(10m, rating.MaxValue);
                Assert.Equal(20, ((StringAttributeMetadata)account.Attributes["name"].AttributeMetadata).MaxLength);
                Assert.Equal(7, account.Attributes["numberofemployees"].DefaultValue);
                // ValidReferences for parentid is derived from the entity's ReferencesFrom list.
                // Its two parentid relationships name contact and account, the otherid
                // relationship is not included, and the result is listed as account, contact.
                Assert.Equal(new[] { "account", "contact" }, account.Attributes["parentid"].ValidReferences);
            }
            finally
            {
                Delete(path);
            }
        }

        [Fact]
        public void FromFileOrServerUsesTheCacheOnlyWhileTheTimestampMatches()
        {
            string path = TempFile();
            try
            {
                // A missing cache file: the server answers and the cache is written.
                CrmMetadata first = CrmMetadata.FromFileOrServer(path, new MetadataService(TestMetadata.Build("1")), MetadataFlags.All, true);
                // Build returns three entities, so a count of three shows the service answered.
                Assert.Equal(3, first.Entities.Count);
                Assert.True(File.Exists(path));

                // The same timestamp: the cached entities are used, not the server's.
                var changed = TestMetadata.Build("1");
                // Only the entity list changes while the timestamp stays "1". A cache hit
                // therefore still yields the three entities stored in the file.
                changed.Entities = new[] { TestMetadata.Contact() };
                CrmMetadata cached = CrmMetadata.FromFileOrServer(path, new MetadataService(changed), MetadataFlags.All, true);
                Assert.Equal(3, cached.Entities.Count);

                // A new timestamp: the server answers and the cache is rewritten.
                changed.Timestamp = "2";
                CrmMetadata fresh = CrmMetadata.FromFileOrServer(path, new MetadataService(changed), MetadataFlags.All, true);
                Assert.Equal(new[] { "contact" }, fresh.Entities.EntityTypeNames);
                // Reading the file directly confirms the rewrite: it holds the new timestamp and
                // only the contact entity.
                Assert.Equal("2", CrmMetadata.FromFile(path).Timestamp);
                Assert.Single(CrmMetadata.FromFile(path).Entities);
            }
            finally
            {
                Delete(path);
            }
        }

        [Fact]
        public void FindsFiltersAndSortsEntities()
        {
            CrmEntityMetadataDictionary entities = TestMetadata.Load().Entities;

            // The integer indexer looks up by object type code. Code 2 is contact, and an unknown
            // code such as 99 returns null instead of throwing.
            Assert.Equal("contact", entities[2].Name);
            Assert.Equal(10001, entities["new_project"].ObjectTypeCode);
            Assert.Null(entities[99]);
            // The custom entity has no display name and is left out by the Displayable filter. The
            // names are put in order here because the filter's own result order is not what is
            // being checked.
            Assert.Equal(new[] { "account", "contact" }, entities.Filter(CrmEntityFilter.Displayable).EntityTypeNames.OrderBy(n => n));
            // Sorting by display name puts new_project, which has none, before Account and
            // Contact. Sorting by type code gives 1, 2, 10001.
            Assert.Equal(new[] { "new_project", "account", "contact" }, entities.Sort(EntityMetadataField.DisplayName).Select(e => e.Name));
            Assert.Equal(new[] { "account", "contact", "new_project" }, entities.Sort(EntityMetadataField.EntityTypeCode).Select(e => e.Name));
            Assert.Equal(new[] { "new_project" }, entities.Filter(new CrmEntityFilter { IsCustomEntity = CrmFilterOption.Yes }).EntityTypeNames);
        }

        [Fact]
        public void DerivesReferencesReadOnlyAndEntityNameRulesOfAttributes()
        {
            CrmAttributeMetadataDictionary attributes = TestMetadata.Load().Entities["account"].Attributes;

            // References follow the attribute type. The customer type allows account and contact,
            // and the owner type allows systemuser and team. A string attribute has none and gives
            // null rather than an empty list.
            Assert.Equal(new[] { "account", "contact" }, attributes["customerid"].ValidReferences);
            Assert.Equal(new[] { "systemuser", "team" }, attributes["ownerid"].ValidReferences);
            Assert.Null(attributes["name"].ValidReferences);

            // Every test attribute is valid for create, read and update, so read-only here comes
            // from other rules. These are the state type, the createdon attribute, and a ReadOnly
            // required level on accountnumber.
            Assert.True(attributes["statecode"].IsReadOnly);
            Assert.True(attributes["createdon"].IsReadOnly);
            Assert.True(attributes["accountnumber"].IsReadOnly);
            Assert.False(attributes["name"].IsReadOnly);

            // objecttypecode carries the PrimaryName display mask and options named after
            // entities, while industrycode is an ordinary picklist.
            Assert.True(attributes["objecttypecode"].IsEntityNameReference);
            Assert.False(attributes["industrycode"].IsEntityNameReference);

            Assert.True(attributes["name"].Match(CrmAttributeFilter.Displayable));
            // owneridname has AttributeOf set and uniqueid has no display name; both must fail the
            // Displayable filter.
            Assert.False(attributes["owneridname"].Match(CrmAttributeFilter.Displayable));
            Assert.False(attributes["uniqueid"].Match(CrmAttributeFilter.Displayable));
            Assert.Equal("accountid", attributes.Sort(AttributeMetadataField.Name).First().Name);
            Assert.Equal("Account", attributes.Sort(AttributeMetadataField.DisplayName).First(a => a.DisplayName != null).DisplayName);
        }
    }
}
