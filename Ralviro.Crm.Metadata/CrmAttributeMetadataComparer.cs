/*
 * Orders attribute wrappers by the field chosen at construction, using culture-sensitive
 * String.Compare, where a null sorts before any text. DisplayName compares display names; Name and
 * any other value fall through to the logical name.
 */
using System;
using System.Collections.Generic;

namespace Ralviro.Crm.Metadata
{
    public class CrmAttributeMetadataComparer : IComparer<CrmAttributeMetadata>
    {
        private AttributeMetadataField _field;

        #region Constructors

        public CrmAttributeMetadataComparer(AttributeMetadataField field)
        {
            _field = field;
        }

        #endregion

        #region Methods

        public int Compare(CrmAttributeMetadata x, CrmAttributeMetadata y)
        {
            switch (_field)
            {
                case AttributeMetadataField.DisplayName:
                    return String.Compare(x.DisplayName, y.DisplayName);
                default:
                    return String.Compare(x.Name, y.Name);
            }
        }

        #endregion
    }
}
