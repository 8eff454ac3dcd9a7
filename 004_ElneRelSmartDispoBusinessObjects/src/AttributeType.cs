/*
 * Defines an attribute kind: its name, data type, the entity type it belongs to, a value format,
 * an optional key and an optional link to another AttributeType. AttributeTypeID is mirrored into
 * the base _entityID. The link is kept as an ID, which is what gets serialized, and as a cached
 * object loaded on first read through Common.DatabaseHelper; setting either side keeps the two
 * consistent.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class AttributeType : EntityBase
    {
        public AttributeType()
        {
            _inheritEntityType = EntityTypes.etAttributeType;
            _name = "";
            // Key starts as null rather than empty, unlike Name.
            _key = null;
        }

        private long _attributeTypeID;
        private string _name;
        private AttributeDataTypes _dataType;
        private EntityTypes _entityType;
        private long? _linkedAttributeTypeID;
        private AttributeType _linkedAttributeType;
        private AttributeValueFormats _valueFormat;
        private string _key;

        [DataMember]
        public long AttributeTypeID { get { return _attributeTypeID; } set { _attributeTypeID = value; _entityID = value; OnPropertyChanged("AttributeTypeID"); } }
        [DataMember]
        public string Name { get { return _name; } set { _name = value; OnPropertyChanged("Name"); } }
        [DataMember]
        public AttributeDataTypes DataType { get { return _dataType; } set { _dataType = value; OnPropertyChanged("DataType"); } }
        [DataMember]
        public EntityTypes EntityType { get { return _entityType; } set { _entityType = value; OnPropertyChanged("EntityType"); } }
        /// <summary>
        /// Dropping the cached object makes the next LinkedAttributeType read load the type for the
        /// new ID.
        /// </summary>
        [DataMember]
        public long? LinkedAttributeTypeID { get { return _linkedAttributeTypeID; } set { _linkedAttributeTypeID = value; _linkedAttributeType = null; OnPropertyChanged("LinkedAttributeTypeID"); OnPropertyChanged("LinkedAttributeType"); } }
        [DataMember]
        public AttributeValueFormats ValueFormat { get { return _valueFormat; } set { _valueFormat = value; OnPropertyChanged("ValueFormat"); } }
        [DataMember]
        public string Key { get { return _key; } set { _key = value; OnPropertyChanged("Key"); } }
        [IgnoreDataMember]
        public AttributeType LinkedAttributeType
        {
            // A null ID returns null without a database call; otherwise the loaded type is cached
            // and reused until the ID or the object is set again. Common.DatabaseHelper must be
            // assigned when a load happens.
            get
            {
                if (_linkedAttributeType == null)
                {
                    if (_linkedAttributeTypeID != null)
                    {
                        _linkedAttributeType = Common.DatabaseHelper.GetAttributeType((long)_linkedAttributeTypeID);
                    }
                }
                return _linkedAttributeType;
            }
            // Assigning null clears the ID as well; a non-null value copies its AttributeTypeID,
            // so the serialized ID follows the object.
            set
            {
                _linkedAttributeType = value;

                if (value == null)
                {
                    _linkedAttributeTypeID = null;
                }
                else
                {
                    _linkedAttributeTypeID = _linkedAttributeType.AttributeTypeID;
                }
                OnPropertyChanged("LinkedAttributeType");
                OnPropertyChanged("LinkedAttributeTypeID");
            }
        }

        /// <summary>
        /// Hash and equality use only AttributeTypeID, the same key that Attribute.AttributeTypeID
        /// and the group link rows refer to.
        /// </summary>
        public override int GetHashCode()
        {
            return _attributeTypeID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AttributeType)) return false;
            return Equals((AttributeType)obj);
        }

        public bool Equals(AttributeType other)
        {
            return _attributeTypeID == other._attributeTypeID;
        }
    }
}
