/*
 * Describes which attributes CrmAttributeMetadata.Match accepts. Each property is a three-way
 * CrmFilterOption: Yes demands the trait, No forbids it and Ignore skips the check. A property
 * left unset stays Ignore, the enum's zero value.
 */
namespace Ralviro.Crm.Metadata
{
    public class CrmAttributeFilter
    {
        private CrmFilterOption _isCustomAttribute;
        private CrmFilterOption _hasDisplayName;
        private CrmFilterOption _isAttributeOf;

        #region Properties

        public CrmFilterOption IsCustomAttribute
        {
            get { return _isCustomAttribute; }
            set { _isCustomAttribute = value; }
        }

        public CrmFilterOption HasDisplayName
        {
            get { return _hasDisplayName; }
            set { _hasDisplayName = value; }
        }

        public CrmFilterOption IsAttributeOf
        {
            get { return _isAttributeOf; }
            set { _isAttributeOf = value; }
        }

        /// <summary>
        /// Builds a new filter on every read, so callers can change it freely. It keeps attributes
        /// that have a display name and are not AttributeOf children, custom or not.
        /// </summary>
        public static CrmAttributeFilter Displayable
        {
            get
            {
                CrmAttributeFilter filter = new CrmAttributeFilter();
                filter.IsCustomAttribute = CrmFilterOption.Ignore;
                filter.HasDisplayName = CrmFilterOption.Yes;
                filter.IsAttributeOf = CrmFilterOption.No;
                return filter;
            }
        }

        #endregion
    }
}
