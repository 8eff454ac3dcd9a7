/*
 * Holds one typed attribute value for an entity, with separate nullable slots for text, double,
 * integer and date/time values; a boolean is kept in the integer slot as 1 or 0. Each setter
 * raises change notifications for itself and for the computed properties that read it, so bound
 * views of ValueAsString and BooleanAttribute stay current. Identity is the AttributeID alone.
 * AttributeCollection offers lookup by id by forwarding to the parent entity's GetAttribute.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class Attribute : NotifyBase
    {
        public Attribute()
        { }

        /// <summary>
        /// Field-by-field copy; the AttributeType reference is shared with the source, not cloned.
        /// </summary>
        public Attribute(Attribute node)
        {
            _attributeID = node._attributeID;
            _entityID = node.EntityID;
            _entityType = node._entityType;
            _attributeTypeID = node._attributeTypeID;
            _textAttribute = node._textAttribute;
            _doubleAttribute = node._doubleAttribute;
            _dateTimeAttribute = node._dateTimeAttribute;
            _intAttribute = node._intAttribute;
            _attributeType = node._attributeType;
        }

        private long _attributeID;
        private long _entityID;
        private EntityTypes _entityType;
        private long _attributeTypeID;
        private string _textAttribute;
        private double? _doubleAttribute;
        private DateTime? _dateTimeAttribute;
        private int? _intAttribute;

        /// <summary>
        /// Not serialized, so after deserialization this is null until assigned, and ValueAsString
        /// then uses its untyped fallback.
        /// </summary>
        private AttributeType _attributeType;

        /// <summary>
        /// Hash and equality look only at AttributeID, so two attributes with different values but
        /// the same ID are equal, and new attributes whose ID is still 0 all compare equal.
        /// </summary>
        public override int GetHashCode()
        {
            return _attributeID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Attribute)) return false;
            return Equals((Attribute)obj);
        }

        public bool Equals(Attribute other)
        {
            return _attributeID == other._attributeID;
        }

        [DataMember]
        public long AttributeID { get { return _attributeID; } set { _attributeID = value; OnPropertyChanged("AttributeID"); } }
        [DataMember]
        public long EntityID { get { return _entityID; } set { _entityID = value; OnPropertyChanged("EntityID"); } }
        [DataMember]
        public EntityTypes EntityType { get { return _entityType; } set { _entityType = value; OnPropertyChanged("EntityType"); } }
        [DataMember]
        public long AttributeTypeID { get { return _attributeTypeID; } set { _attributeTypeID = value; OnPropertyChanged("AttributeTypeID"); } }
        /// <summary>
        /// Also raises ValueAsString because that computed property reads this field.
        /// </summary>
        [DataMember]
        public string TextAttribute { get { return _textAttribute; } set { _textAttribute = value; OnPropertyChanged("TextAttribute"); OnPropertyChanged("ValueAsString"); } }
        [DataMember]
        public double? DoubleAttribute { get { return _doubleAttribute; } set { _doubleAttribute = value; OnPropertyChanged("DoubleAttribute"); OnPropertyChanged("ValueAsString"); } }
        /// <summary>
        /// Also raises BooleanAttribute because the boolean view is stored in this same slot.
        /// </summary>
        [DataMember]
        public int? IntAttribute { get { return _intAttribute; } set { _intAttribute = value; OnPropertyChanged("IntAttribute"); OnPropertyChanged("BooleanAttribute"); OnPropertyChanged("ValueAsString"); } }
        [DataMember]
        public DateTime? DateTimeAttribute { get { return _dateTimeAttribute; } set { _dateTimeAttribute = value; OnPropertyChanged("DateTimeAttribute"); OnPropertyChanged("ValueAsString"); } }
        /// <summary>
        /// Has no field of its own and is not serialized; it persists only through IntAttribute.
        /// Reading maps 1 to true, any other number to false (2 gives false) and null to null.
        /// </summary>
        [IgnoreDataMember]
        public bool? BooleanAttribute
        {
            get
            {
                if (_intAttribute.HasValue)
                {
                    return _intAttribute.Value == 1;
                }
                return null;
            }
            set
            {
                // Writes the field directly, bypassing the IntAttribute setter, so all three
                // notifications are raised by hand below.
                if (value.HasValue)
                {
                    _intAttribute = value.Value ? 1 : 0;
                }
                else
                {
                    _intAttribute = null;
                }
                OnPropertyChanged("IntAttribute");
                OnPropertyChanged("BooleanAttribute");
                OnPropertyChanged("ValueAsString");
            }
        }
        [XmlIgnore, IgnoreDataMember]
        public AttributeType AttributeType
        {
            get { return _attributeType; }
            set
            {
                _attributeType = value; OnPropertyChanged("AttributeType");
            }
        }

        /// <summary>
        /// With an AttributeType, only the slot matching its DataType is read: adtDouble with
        /// DoubleAttribute 2.5 gives "2.5" even if TextAttribute is also set. Without a type, the
        /// first non-null slot wins in the order date/time, double, text, integer. A DataType
        /// outside the four cases, or an empty slot, gives "". Dates and doubles are formatted with
        /// the current culture.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public string ValueAsString
        {
            get
            {
                if (this.AttributeType != null)
                {

                    switch (this.AttributeType.DataType)
                    {
                        case AttributeDataTypes.adtDateTime:
                            if (DateTimeAttribute.HasValue == false) return "";
                            return DateTimeAttribute.Value.ToString();
                        case AttributeDataTypes.adtDouble:
                            if (this.DoubleAttribute.HasValue == false) return "";
                            return DoubleAttribute.Value.ToString();
                        case AttributeDataTypes.adtText:
                            if (TextAttribute == null) return "";
                            return TextAttribute;
                        case AttributeDataTypes.adtInteger:
                            if (IntAttribute.HasValue == false) return "";
                            // HasValue was checked above, so the nullable's ToString yields the
                            // number text; a boolean attribute shows here as "1" or "0".
                            return IntAttribute.ToString();
                    }
                }
                else
                {
                    if (this.DateTimeAttribute != null) return this.DateTimeAttribute.Value.ToString();
                    if (this.DoubleAttribute != null) return this.DoubleAttribute.Value.ToString();
                    if (this.TextAttribute != null) return this.TextAttribute;
                    if (this.IntAttribute != null) return this.IntAttribute.Value.ToString();
                }
                return "";
            }
        }
    }

    /// <summary>
    /// Holds no attributes itself; it only stores the parent entity and resolves each index through
    /// it.
    /// </summary>
    public class AttributeCollection
    {
        EntityBase _parent;

        public AttributeCollection(EntityBase parent)
        {
            _parent = parent;
        }

        public Attribute this[long id]
        {
            get { return _parent.GetAttribute(id); }
        }
    }
}
