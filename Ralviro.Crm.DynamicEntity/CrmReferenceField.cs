using System;
using System.Linq;
using Ralviro.Crm.Services.CrmData3;

namespace Ralviro.Crm.DynamicEntity
{
  /// <summary>
  /// Shared helpers for the lookup, owner and customer fields, which all hold their value as a
  /// CrmReference.
  /// </summary>
  internal static class CrmReferenceField
  {
    /// <summary>
    /// Sets the reference.
    /// </summary>
    /// <param name="reference">The reference to set.</param>
    /// <param name="typedValue">The value.</param>
    internal static void SetReference(CrmReference reference, CrmReference typedValue)
    {
      // A null reference or IsNull counts as null; IsNullSpecified only says whether IsNull is
      // sent, so a reference with IsNull false keeps its value.
      var isNull = (typedValue == null) || typedValue.IsNull;

      reference.IsNull = isNull;
      reference.IsNullSpecified = isNull;
      // On null, the Guid, name and type are all reset so that no earlier value survives under a
      // null flag.
      reference.Value = isNull ? Guid.Empty : typedValue.Value;
      reference.name = isNull ? null : typedValue.name;
      reference.type = isNull ? null : typedValue.type;
    }

    /// <summary>
    /// Copies a reference into a new object of its type, or returns null for null.
    /// </summary>
    /// <param name="reference">The reference to copy.</param>
    /// <returns>The copy, or null.</returns>
    internal static T Copy<T>(T reference) where T : CrmReference, new()
    {
      if (reference == null)
      {
        return null;
      }
      var copy = new T();
      SetReference(copy, reference);
      return copy;
    }

    /// <summary>
    /// Tries to parse the given value.
    /// </summary>
    /// <param name="field">The field.</param>
    /// <param name="value">The value.</param>
    /// <param name="validTypes">The valid types.</param>
    /// <param name="result">The result.</param>
    /// <returns></returns>
    internal static CrmPropertyException TryParse(CrmField field, object value, string[] validTypes, out CrmReference result)
    {
      result = null;

      CrmReference typed;

      // Null passes through as a null result with no error; the required check is up to the
      // caller.
      if (value == null)
      {
        typed = null;
      }
      else if (value is CrmReference)
      {
        typed = value as CrmReference;
      }
      else if (value is CrmLookupField)
      {
        typed = (value as CrmLookupField).TypedValue;
      }
      else if (value is CrmOwnerField)
      {
        typed = (value as CrmOwnerField).TypedValue;
      }
      else if (value is CrmCustomerField)
      {
        typed = (value as CrmCustomerField).TypedValue;
      }
      else
      {
        return CrmPropertyException.UnsupportedType(field, value);
      }

      // The type check only runs on a non-null reference; a null TypedValue from a field passes as
      // null.
      if (typed != null)
      {
        // Lookup, Owner or Customer.
        if ((validTypes == null) || (validTypes.Length == 0))
        {
          return CrmPropertyException.UnsupportedEntityReference(field, typed.type, validTypes);
        }

        foreach (var validType in validTypes)
        {
          // The match is exact and case-sensitive; for example "systemuser" passes when listed but
          // "SystemUser" does not.
          if (typed.type == validType)
          {
            result = typed;
            return null;
          }
        }

        return CrmPropertyException.UnsupportedEntityReference(field, typed.type, validTypes);
      }

      result = typed;
      return null;
    }
  } // CrmReferenceField
} // Ralviro.Crm.DynamicEntity
