// Stand-in for the CRM server's data web service proxy types: plain data classes holding only the
// members that the parts use.
using System;

namespace Ralviro.Crm.Services.CrmData3
{
    public class DynamicEntity
    {
        public string Name;
        public Property[] Properties;
    }

    /// <summary>
    /// The names of the entities that entity-name fields accept.
    /// </summary>
    public enum EntityName
    {
        account,
        contact,
        systemuser,
        team
    }

    public abstract class Property
    {
        public string Name;
    }

    public class StringProperty : Property { public string Value; }
    public class StateProperty : Property { public string Value; }
    public class CrmBooleanProperty : Property { public CrmBoolean Value; }
    public class CrmDateTimeProperty : Property { public CrmDateTime Value; }
    public class CrmDecimalProperty : Property { public CrmDecimal Value; }
    public class CrmFloatProperty : Property { public CrmFloat Value; }
    public class CrmMoneyProperty : Property { public CrmMoney Value; }
    public class CrmNumberProperty : Property { public CrmNumber Value; }
    public class PicklistProperty : Property { public Picklist Value; }
    public class StatusProperty : Property { public Status Value; }
    public class UniqueIdentifierProperty : Property { public UniqueIdentifier Value; }
    public class KeyProperty : Property { public Key Value; }
    public class EntityNameReferenceProperty : Property { public EntityNameReference Value; }
    public class LookupProperty : Property { public Lookup Value; }
    public class OwnerProperty : Property { public Owner Value; }
    public class CustomerProperty : Property { public Customer Value; }
    public class DynamicEntityArrayProperty : Property { public DynamicEntity[] Value; }

    public class CrmBoolean { public bool IsNull; public bool IsNullSpecified; public bool Value; }
    public class CrmDecimal { public bool IsNull; public bool IsNullSpecified; public decimal Value; }
    public class CrmFloat { public bool IsNull; public bool IsNullSpecified; public float Value; }
    public class CrmMoney { public bool IsNull; public bool IsNullSpecified; public decimal Value; }
    public class CrmNumber { public bool IsNull; public bool IsNullSpecified; public int Value; }
    public class Picklist { public bool IsNull; public bool IsNullSpecified; public int Value; }
    public class Status { public bool IsNull; public bool IsNullSpecified; public int Value; }
    public class UniqueIdentifier { public bool IsNull; public bool IsNullSpecified; public Guid Value; }
    public class Key { public Guid Value; }
    public class EntityNameReference { public string Value; }

    /// <summary>
    /// A date and time as the server sends it: the value in sortable form, and its date and time
    /// formatted for display.
    /// </summary>
    public class CrmDateTime { public string date; public string time; public string Value; }

    /// <summary>
    /// A reference to another record: its key, its display name and its entity type.
    /// </summary>
    public class CrmReference
    {
        public bool IsNull;
        public bool IsNullSpecified;
        public Guid Value;
        public string name;
        public string type;
    }

    public class Lookup : CrmReference { }
    public class Owner : CrmReference { }
    public class Customer : CrmReference { }
}
