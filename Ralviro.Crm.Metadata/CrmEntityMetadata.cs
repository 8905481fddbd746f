/*
 * Wraps one service entity record, turning its attribute records into CrmAttributeMetadata objects
 * keyed by logical name and optionally dropping those that fail a CrmAttributeFilter. Match then
 * tests the entity itself against a CrmEntityFilter, using the already filtered attribute set for
 * its attribute check. Most other properties pass values straight through from the wrapped record.
 * SortedKeys and LookupFields are created on first read and then reused.
 */
using System;
using System.Collections.Generic;
using Ralviro.Crm.Services.CrmMetadata3;

namespace Ralviro.Crm.Metadata
{
    public class CrmEntityMetadata
    {
        private EntityMetadata _metadata;
        private CrmAttributeMetadataDictionary _attributes = new CrmAttributeMetadataDictionary();
        /// <summary>
        /// Filled on the first read of SortedKeys; later changes to Attributes are not reflected in
        /// it.
        /// </summary>
        private string[] _sortedKeys;
        private List<RelationshipMetadata> _lookupFields;
        private object _lookupFieldsLock = new object();

        #region Constructors

        /// <summary>
        /// Keeps every attribute, since no attribute filter is applied.
        /// </summary>
        internal CrmEntityMetadata(EntityMetadata metadata)
            : this(metadata, null)
        {
        }

        /// <summary>
        /// Every attribute is wrapped, which also computes its references and read-only flag,
        /// before the filter is tested; a null filter keeps them all. Two attributes with the same
        /// name make Dictionary.Add throw ArgumentException.
        /// </summary>
        internal CrmEntityMetadata(EntityMetadata metadata, CrmAttributeFilter attributeFilter)
        {
            if (metadata == null)
            {
                throw new ArgumentNullException("metadata");
            }

            _metadata = metadata;
            foreach (AttributeMetadata attMetadata in _metadata.Attributes)
            {
                // filter attribute here
                CrmAttributeMetadata crmAttMetadata = new CrmAttributeMetadata(_metadata, attMetadata);
                if ((attributeFilter == null) || (crmAttMetadata.Match(attributeFilter)))
                {
                    _attributes.Add(crmAttMetadata.Name, crmAttMetadata);    
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the live dictionary, so additions made through it show up in Match and, before
        /// its first read, in SortedKeys.
        /// </summary>
        public CrmAttributeMetadataDictionary Attributes
        {
            get { return _attributes; }
        }

        /// <summary>
        /// A null filter accepts everything; otherwise the first failed check returns false. Null
        /// and empty strings count as absent, so an entity with ReportViewName "" fails
        /// HasFilteredView Yes. HasAttribute uses the filtered count, so an entity whose attributes
        /// were all filtered out fails HasAttribute Yes.
        /// </summary>
        public bool Match(CrmEntityFilter filter)
        {
            if (filter == null)
            {
                return true;
            }

            // go through the filter
            if ((filter.HasAttribute == CrmFilterOption.Yes) && (Attributes.Count == 0))
            {
                return false;
            }
            if ((filter.HasAttribute == CrmFilterOption.No) && (Attributes.Count > 0))
            {
                return false;
            }
            if ((filter.HasDisplayName == CrmFilterOption.Yes) && (String.IsNullOrEmpty(DisplayName)))
            {
                return false;
            }
            if ((filter.HasDisplayName == CrmFilterOption.No) && (!String.IsNullOrEmpty(DisplayName)))
            {
                return false;
            }
            if ((filter.HasFilteredView == CrmFilterOption.Yes) && (String.IsNullOrEmpty(ReportViewName)))
            {
                return false;
            }
            if ((filter.HasFilteredView == CrmFilterOption.No) && (!String.IsNullOrEmpty(ReportViewName)))
            {
                return false;
            }
            if ((filter.HasPrimaryField == CrmFilterOption.Yes) && (String.IsNullOrEmpty(PrimaryField)))
            {
                return false;
            }
            if ((filter.HasPrimaryField == CrmFilterOption.No) && (!String.IsNullOrEmpty(PrimaryField)))
            {
                return false;
            }
            if ((filter.IsCustomEntity == CrmFilterOption.Yes) && (!IsCustomEntity))
            {
                return false;
            }
            if ((filter.IsCustomEntity == CrmFilterOption.No) && (IsCustomEntity))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the keys and sorts them with the default string comparer, so name, accountid,
        /// createdon become accountid, createdon, name. The same array instance is returned on
        /// every later read.
        /// </summary>
        public string[] SortedKeys
        {
            get
            {
                if (_sortedKeys == null)
                {
                    List<string> keys = new List<string>();
                    foreach (string key in _attributes.Keys)
                    {
                        keys.Add(key);
                    }
                    keys.Sort();
                    _sortedKeys = keys.ToArray();
                }
                return _sortedKeys;
            }
        }

        public string Name
        {
            get { return _metadata.Name; }
        }

        public string DisplayName
        {
            get { return _metadata.DisplayName; }
        }

        public string DisplayCollectionName
        {
            get { return _metadata.DisplayCollectionName; }
        }

        public string PrimaryKey
        {
            get { return _metadata.PrimaryKey; }
        }

        public string PrimaryField
        {
            get { return _metadata.PrimaryField; }
        }

        public string Description
        {
            get { return _metadata.Description; }
        }

        public bool IsCustomEntity
        {
            get { return _metadata.IsCustomEntity; }
        }

        public bool IsCustomizable
        {
            get { return _metadata.IsCustomizable; }
        }

        public int ObjectTypeCode
        {
            get { return _metadata.ObjectTypeCode; }
        }

        public OwnershipTypes OwnershipType
        {
            get { return _metadata.OwnershipType; }
        }

        public SecurityPrivilege[] Privileges
        {
            get { return _metadata.Privileges; }
        }

        public RelationshipMetadata[] ReferencesFrom
        {
            get { return _metadata.ReferencesFrom; }
        }

        public RelationshipMetadata[] ReferencesTo
        {
            get { return _metadata.ReferencesTo; }
        }

        public string ReportViewName
        {
            get { return _metadata.ReportViewName; }
        }

        /// <summary>
        /// Creates an empty list on first read using double-checked locking, so concurrent first
        /// reads share one list instance. Every later read returns that same list.
        /// </summary>
        public List<RelationshipMetadata> LookupFields
        {
            get
            {
                if (_lookupFields == null)
                {
                    lock (_lookupFieldsLock)
                    {
                        if (_lookupFields == null)
                        {
                            _lookupFields = new List<RelationshipMetadata>();
                        }
                    }
                }
                return _lookupFields;
            }
        }

        #endregion
    }
}
