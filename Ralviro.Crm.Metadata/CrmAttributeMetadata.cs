/*
 * Wraps one service attribute record together with its owning entity record. Once, in the
 * constructor, it works out three facts: which entity types a reference attribute may point to,
 * whether a picklist or integer carries the primary-name display flag, and whether the attribute
 * is read-only. These stored facts reflect the records as they were passed in. Match tests the
 * attribute against a CrmAttributeFilter, and the remaining properties pass values straight
 * through from the wrapped record.
 */
using System;
using System.Collections.Generic;
using Ralviro.Crm.Services.CrmMetadata3;

namespace Ralviro.Crm.Metadata
{
    public class CrmAttributeMetadata
    {
        private EntityMetadata _entityMetadata;
        private AttributeMetadata _attributeMetadata;
        private string[] _validReferences;
        private bool _isEntityNameReference;
        private bool _isEntityName;
        private bool _isReadOnly;

        #region Constructors

        /// <summary>
        /// Both records are required. The fields must be assigned before the switch because Type
        /// and Name read the wrapped attribute. Types not listed in the switch leave
        /// ValidReferences null and both primary-name flags false.
        /// </summary>
        internal CrmAttributeMetadata(EntityMetadata entityMetadata, AttributeMetadata attributeMetadata)
        {
            if (entityMetadata == null)
            {
                throw new ArgumentNullException("entityMetadata");
            }
            if (attributeMetadata == null)
            {
                throw new ArgumentNullException("attributeMetadata");
            }

            _entityMetadata = entityMetadata;
            _attributeMetadata = attributeMetadata;
            switch (this.Type)
            {
                case AttributeType.Customer:
                    _validReferences = new string[] { "account", "contact" };
                    break;
                // Lookup targets come from the entity's outgoing relationships whose referencing
                // attribute is this one. For example, if two such relationships point to contact
                // and account, ValidReferences becomes { "account", "contact" } after the
                // default-comparer sort.
                case AttributeType.Lookup:
                    List<string> validReferences = new List<string>();
                    foreach (RelationshipMetadata relationship in entityMetadata.ReferencesFrom)
                    {
                        if (relationship.ReferencingAttribute == this.Name)
                        {
                            validReferences.Add(relationship.ReferencedEntity);
                        }
                    }
                    validReferences.Sort();
                    _validReferences = validReferences.ToArray();
                    break;
                case AttributeType.Owner:
                    _validReferences = new string[] { "systemuser", "team" };
                    break;
                case AttributeType.Picklist:
                    // True only when every bit of PrimaryName is set in the mask; other mask bits
                    // make no difference.
                    _isEntityNameReference = (this.DisplayMask & DisplayMasks.PrimaryName) == DisplayMasks.PrimaryName;
                    break;
                case AttributeType.Integer:
                    _isEntityName = (this.DisplayMask & DisplayMasks.PrimaryName) == DisplayMasks.PrimaryName;
                    break;
            }
            // Runs last so it sees the fully initialised wrapper; the result is stored in a field
            // and never recomputed.
            _isReadOnly = CheckReadOnly();
        }

        #endregion

        /// <summary>
        /// A null filter accepts everything. Otherwise each filter property is checked in turn, and
        /// the first failed check returns false; null and empty strings both count as absent. For
        /// example, with Displayable an attribute with display name "Email" and no AttributeOf
        /// passes, while one whose AttributeOf is set fails the IsAttributeOf check.
        /// </summary>
        public bool Match(CrmAttributeFilter filter)
        {
            if (filter == null)
            {
                return true;
            }

            // go through the filter
            if ((filter.HasDisplayName == CrmFilterOption.Yes) && (String.IsNullOrEmpty(DisplayName)))
            {
                return false;
            }
            if ((filter.HasDisplayName == CrmFilterOption.No) && (!String.IsNullOrEmpty(DisplayName)))
            {
                return false;
            }
            if ((filter.IsAttributeOf == CrmFilterOption.Yes) && (String.IsNullOrEmpty(AttributeOf)))
            {
                return false;
            }
            if ((filter.IsAttributeOf == CrmFilterOption.No) && (!String.IsNullOrEmpty(AttributeOf)))
            {
                return false;
            }
            if ((filter.IsCustomAttribute == CrmFilterOption.Yes) && (!IsCustomField))
            {
                return false;
            }
            if ((filter.IsCustomAttribute == CrmFilterOption.No) && (IsCustomField))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decimal, Float, Integer and Money count as numeric; every other type, including
        /// picklists, does not.
        /// </summary>
        public bool IsNumeric
        {
            get
            {
                return (this.Type == AttributeType.Decimal) ||
                    (this.Type == AttributeType.Float) ||
                    (this.Type == AttributeType.Integer) ||
                    (this.Type == AttributeType.Money);
            }
        }

        public string Name
        {
            get { return _attributeMetadata.Name; }
        }

        public string DisplayName
        {
            get { return _attributeMetadata.DisplayName; }
        }

        public bool IsCustomField
        {
            get { return _attributeMetadata.IsCustomField; }
        }

        public object DefaultValue
        {
            get { return _attributeMetadata.DefaultValue; }
        }

        public string AttributeOf
        {
            get { return _attributeMetadata.AttributeOf; }
        }

        public string Description
        {
            get { return _attributeMetadata.Description; }
        }

        public DisplayMasks DisplayMask
        {
            get { return _attributeMetadata.DisplayMask; }
        }

        public AttributeRequiredLevel RequiredLevel
        {
            get { return _attributeMetadata.RequiredLevel; }
        }

        /// <summary>
        /// Only the Required level counts; any other level gives false.
        /// </summary>
        public bool IsRequired
        {
            get { return (this.RequiredLevel == AttributeRequiredLevel.Required); }
        }

        public AttributeType Type
        {
            get { return _attributeMetadata.Type; }
        }

        public bool ValidForCreate
        {
            get { return _attributeMetadata.ValidForCreate; }
        }

        public bool ValidForRead
        {
            get { return _attributeMetadata.ValidForRead; }
        }

        public bool ValidForUpdate
        {
            get { return _attributeMetadata.ValidForUpdate; }
        }

        /// <summary>
        /// Null for types other than Customer, Owner and Lookup. The stored array itself is
        /// returned, not a new one.
        /// </summary>
        public string[] ValidReferences
        {
            get
            {
                return _validReferences;
            }
        }

        public AttributeMetadata AttributeMetadata
        {
            get { return _attributeMetadata; }
        }

        public EntityMetadata EntityMetadata
        {
            get { return _entityMetadata; }
        }

        public bool IsEntityNameReference
        {
            get { return _isEntityNameReference; }
        }

        public bool IsEntityName
        {
            get { return _isEntityName; }
        }

        /// <summary>
        /// State and Status attributes, and the four audit fields matched by name, are always
        /// read-only. Anything else is read-only only when its required level is ReadOnly, so
        /// modifiedon with level None still gives true. The name comparison is exact and
        /// case-sensitive.
        /// </summary>
        private bool CheckReadOnly()
        {
            // fixed types check
            if ((this.Type == AttributeType.State) ||
                (this.Type == AttributeType.Status))
            {
                return true;
            }
            if (this.Name == "createdon" ||
                this.Name == "createdby" ||
                this.Name == "modifiedon" ||
                this.Name == "modifiedby")
            {
                return true;
            }
            return (this.RequiredLevel == AttributeRequiredLevel.ReadOnly);
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
        }
    }
}
