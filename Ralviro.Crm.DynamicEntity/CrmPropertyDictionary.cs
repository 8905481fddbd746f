/*
 * Indexes service properties by name, with a lenient indexer and conversion back to an array.
 */
using System;
using System.Collections.Generic;
using Ralviro.Crm.Services.CrmData3;

namespace Ralviro.Crm.DynamicEntity
{
    public class CrmPropertyDictionary : Dictionary<string, Property>
    {
        public CrmPropertyDictionary()
            : base()
        { }

        public CrmPropertyDictionary(Property[] properties)
            : this()
        {
            // A null array gives an empty dictionary; two properties with the same name make Add
            // throw an ArgumentException.
            if (properties != null)
                foreach (Property property in properties)
                    this.Add(property.Name, property);
        }

        public void Add(CrmField field)
        {
            base.Add(field.Name, field.Property);
        }

        /// <summary>
        /// Hides the base indexer, so these rules apply only through a CrmPropertyDictionary
        /// reference. Reads return null for a null, empty or unknown name instead of throwing, and
        /// writes add or replace.
        /// </summary>
        public new Property this[string propertyName]
        {
            get
            {
                // Checked before ContainsKey, which would throw on a null key.
                if (string.IsNullOrEmpty(propertyName))
                    return null;
                if (!this.ContainsKey(propertyName))
                    return null;
                return base[propertyName];
            }
            set
            {
                if (this.ContainsKey(propertyName))
                    base[propertyName] = value;
                else
                    base.Add(propertyName, value);
            }
        }

        /// <summary>
        /// Returns the collection of properties as an array.
        /// </summary>
        /// <returns>An array with all properties.</returns>
        public Property[] ToArray()
        {
            Property[] properties = new Property[this.Count];
            // Array order follows the dictionary's Values enumeration.
            this.Values.CopyTo(properties, 0);
            return properties;
        }
    }
}
