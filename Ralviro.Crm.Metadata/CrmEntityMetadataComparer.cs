/*
 * Orders entity wrappers by the field chosen at construction. Text fields use culture-sensitive
 * String.Compare, where null sorts first. EntityTypeCode compares the integer codes numerically,
 * so 2 comes before 10. Name and any unlisted value fall back to the logical name.
 */
using System;
using System.Collections.Generic;

namespace Ralviro.Crm.Metadata
{
    public class CrmEntityMetadataComparer : IComparer<CrmEntityMetadata>
    {
        private EntityMetadataField _field;

        #region Constructors

        public CrmEntityMetadataComparer(EntityMetadataField field)
        {
            _field = field;
        }

        #endregion

        #region Methods

        public int Compare(CrmEntityMetadata x, CrmEntityMetadata y)
        {
            switch (_field)
            {
                case EntityMetadataField.DisplayName:
                    return String.Compare(x.DisplayName, y.DisplayName);
                case EntityMetadataField.DisplayCollectionName:
                    return String.Compare(x.DisplayCollectionName, y.DisplayCollectionName);
                case EntityMetadataField.EntityTypeCode:
                    return x.ObjectTypeCode.CompareTo(y.ObjectTypeCode);
                default:
                    return String.Compare(x.Name, y.Name);
            }
        }

        #endregion
    }
}
