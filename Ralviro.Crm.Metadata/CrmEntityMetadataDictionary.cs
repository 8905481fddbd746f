/*
 * Holds entity wrappers keyed by logical name. It is filled either from raw service records, which
 * are wrapped without an attribute filter, or from ready-made wrappers. On top of the inherited
 * string lookup it offers a scan by type code, a copied name list, sorting with
 * CrmEntityMetadataComparer and filtering with CrmEntityFilter. Filter and Sort put the existing
 * wrapper objects into their results rather than creating new ones.
 */
using System;
using System.Collections.Generic;
using Ralviro.Crm.Services.CrmMetadata3;

namespace Ralviro.Crm.Metadata
{
    public class CrmEntityMetadataDictionary : Dictionary<string, CrmEntityMetadata>
    {
        #region Constructors

        public CrmEntityMetadataDictionary()
        {
        }

        internal CrmEntityMetadataDictionary(IEnumerable<CrmEntityMetadata> entities)
        {
            AddRange(entities);
        }

        internal CrmEntityMetadataDictionary(IEnumerable<EntityMetadata> entities)
        {
            AddRange(entities);
        }

        #endregion

        /// <summary>
        /// Keys by entity.Name. A name already present makes Dictionary.Add throw
        /// ArgumentException, and AddRange then stops at that entry, leaving the earlier entries
        /// added.
        /// </summary>
        public void Add(EntityMetadata entity)
        {
            Add(entity.Name, new CrmEntityMetadata(entity));
        }

        public void AddRange(IEnumerable<EntityMetadata> entities)
        {
            foreach (EntityMetadata entity in entities)
            {
                this.Add(entity.Name, new CrmEntityMetadata(entity));
            }
        }

        public void AddRange(IEnumerable<CrmEntityMetadata> entities)
        {
            foreach (CrmEntityMetadata entity in entities)
            {
                this.Add(entity.Name, entity);
            }
        }

        /// <summary>
        /// Will only return the first match
        /// </summary>
        public CrmEntityMetadata this[int entityTypeCode]
        {
            // A linear scan over Values that returns null when nothing matches. If several
            // entities share a code, which one is returned depends on the dictionary's enumeration
            // order. An int argument picks this overload over the inherited string indexer.
            get
            {
                foreach (CrmEntityMetadata metadata in this.Values)
                {
                    if (metadata.ObjectTypeCode == entityTypeCode)
                    {
                        return metadata;
                    }
                }
                return null;
            }
        }

        public List<string> EntityTypeNames
        {
            get
            {
                List<string> entityTypeNames = new List<string>();
                entityTypeNames.AddRange(this.Keys);
                return entityTypeNames;
            }
        }

        public List<CrmEntityMetadata> Sort(EntityMetadataField field)
        {
            List<CrmEntityMetadata> entities = new List<CrmEntityMetadata>();
            entities.AddRange(this.Values);
            entities.Sort(new CrmEntityMetadataComparer(field));
            return entities;
        }

        /// <summary>
        /// Returns a new dictionary; a null filter copies every entry because Match accepts it.
        /// </summary>
        public CrmEntityMetadataDictionary Filter(CrmEntityFilter filter)
        {
            CrmEntityMetadataDictionary entities = new CrmEntityMetadataDictionary();
            foreach (CrmEntityMetadata entity in this.Values)
            {
                if (entity.Match(filter))
                {
                    entities.Add(entity.Name, entity);
                }
            }
            return entities;
        }
    }
}
